namespace VelviBex.Model.ObjectIdGenerators
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    /// <summary>
    /// A pool of object IDs: every ID of the generator's range is either free or in use.
    /// </summary>
    public interface IObjectIdGenerator
    {
        /// <summary>
        /// Moves the first free ID to the in-use pool and returns it.
        /// </summary>
        int GiveNextAvailableId();

        int AvailableFreeIdsCount { get; }

        /// <summary>
        /// Makes every ID of the range free.
        /// </summary>
        void Reset();

        /// <summary>
        /// Makes every ID of the range free, then marks the given IDs as used.
        /// </summary>
        void Reset(IEnumerable<int> usedIdsPool);

        void RequestReservationForId(int idToReserve);

        void RequestReturnIdToAvailablePool(int idToAvailablePool);

        ObservableCollection<int> AvailableIdsPool { get; }

        ObservableCollection<int> IdsInUsePool { get; }

        string Name { get; }
    }
}
