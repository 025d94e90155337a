/*
 * Allocates object IDs from Consts.RFMStartObjectId up to but not including 256. It passes its own
 * free and in-use collections, with its Name, to the shared GeneratorsCommon helpers. The
 * constructor calls Reset, so a new instance begins with the whole range free.
 */
namespace VelviBex.Model.ObjectIdGenerators
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using Utils;
    
    public class RFObjectIdGenerator : IObjectIdGenerator
    {
        /// <summary>
        /// The start is read from Consts when the instance is created. If that value is 256 or
        /// more, Reset throws ArgumentException, and so does the constructor.
        /// </summary>
        private readonly int GeneratorStartId = Consts.RFMStartObjectId;
        private const int GeneratorEndId = 256;

        public int GiveNextAvailableId()
        {
            return GeneratorsCommon.GiveNextAvailableId(fIdsInUse, fAvailableIds, AvailableFreeIdsCount, Name);
        }
        
        private readonly ObservableCollection<int> fAvailableIds = new ObservableCollection<int>();
        private ObservableCollection<int> AvailableIds { get { return fAvailableIds; } }
        public int AvailableFreeIdsCount { get { return AvailableIds.Count; } }

        private readonly ObservableCollection<int> fIdsInUse = new ObservableCollection<int>();
        private ObservableCollection<int> IdsInUse { get { return fIdsInUse; } }

        public RFObjectIdGenerator()
        {
            Reset();
        }

        public void Reset()
        {
            GeneratorsCommon.Reset(fIdsInUse, fAvailableIds, GeneratorStartId, GeneratorEndId);
        }

        public void Reset(IEnumerable<int> usedIdsPool)
        {
            // Rebuilds the range, then moves each listed ID to in-use. Any listed ID that is not
            // free at that point throws.
            GeneratorsCommon.Reset(fIdsInUse, fAvailableIds, usedIdsPool, Name, GeneratorStartId, GeneratorEndId);
        }

        public void RequestReservationForId(int idToReserve)
        {
            GeneratorsCommon.RequestReservationForId(fIdsInUse, fAvailableIds, idToReserve, Name);
        }

        public void RequestReturnIdToAvailablePool(int idToAvailablePool)
        {
            GeneratorsCommon.RequestReturnIdToAvailablePool(fIdsInUse, fAvailableIds, idToAvailablePool, Name);
        }

        /// <summary>
        /// Exposes the live collections, so CollectionChanged fires on every allocation,
        /// reservation and return.
        /// </summary>
        public ObservableCollection<int> AvailableIdsPool { get { return AvailableIds; } }

        public ObservableCollection<int> IdsInUsePool { get { return IdsInUse; } }

        public string Name { get { return "RFObjectIdGenerator"; } }
    }
}
