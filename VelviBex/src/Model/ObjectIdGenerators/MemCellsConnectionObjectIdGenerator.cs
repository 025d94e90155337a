/*
 * Allocates object IDs from 11141120 up to but not including 11400192, which is 259072 IDs. It
 * keeps its own free and in-use collections and passes them, with its Name, to the shared
 * GeneratorsCommon helpers. The constructor calls Reset, so a new instance starts with every ID
 * free and none in use.
 */
namespace VelviBex.Model.ObjectIdGenerators
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    public class MemCellsConnectionObjectIdGenerator : IObjectIdGenerator
    {
        const int GeneratorStartId = 11141120;
        private const int GeneratorEndId = 11400192;

        public int GiveNextAvailableId()
        {
            return GeneratorsCommon.GiveNextAvailableId(fIdsInUse, fAvailableIds, AvailableFreeIdsCount, Name);
        }

        /// <summary>
        /// The free list, filled in ascending order by Reset. Both collections are readonly
        /// references that the helpers change in place.
        /// </summary>
        private readonly ObservableCollection<int> fAvailableIds = new ObservableCollection<int>();
        private ObservableCollection<int> AvailableIds { get { return fAvailableIds; } }
        public int AvailableFreeIdsCount { get { return AvailableIds.Count; } }

        private readonly ObservableCollection<int> fIdsInUse = new ObservableCollection<int>();
        private ObservableCollection<int> IdsInUse { get { return fIdsInUse; } }

        public MemCellsConnectionObjectIdGenerator()
        {
            Reset();
        }

        public void Reset()
        {
            GeneratorsCommon.Reset(fIdsInUse, fAvailableIds, GeneratorStartId, GeneratorEndId);
        }

        public void Reset(IEnumerable<int> usedIdsPool)
        {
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
        /// Returns the live collections, not copies, so observers see each allocation as a change
        /// notification. Any edit made through them skips the helper checks.
        /// </summary>
        public ObservableCollection<int> AvailableIdsPool { get { return AvailableIds; } }

        public ObservableCollection<int> IdsInUsePool { get { return IdsInUse; } }

        public string Name { get { return "MemCellsConnectionObjectIdGenerator"; } }
    }
}
