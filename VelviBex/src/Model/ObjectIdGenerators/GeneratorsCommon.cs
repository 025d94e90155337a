/*
 * Keeps a generator's IDs in two caller-owned collections, a free list and an in-use list, and
 * moves IDs between them. Reset fills the free list in ascending order and empties the in-use
 * list. The other methods move single IDs after checking both lists, and throw on a mismatch.
 */
namespace VelviBex.Model.ObjectIdGenerators
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using System.Collections.ObjectModel;

    public static class GeneratorsCommon
    {
        /// <summary>
        /// Takes the head of the free list, so after Reset IDs come out lowest first. A returned ID
        /// is appended at the end and is reused only after every ID ahead of it. The generators
        /// pass availableIds.Count as availableIdsCount.
        /// </summary>
        public static int GiveNextAvailableId(
            ObservableCollection<int> idsInUse,
            ObservableCollection<int> availableIds,
            int availableIdsCount,
            string generatorName)
        {
            if(availableIdsCount <= 0)
                throw new NoFreeIdException(GeneratorsCommon_Res.Exception_GeneratorHasNoFreeIds){GeneratorName = generatorName};
            
            var result = availableIds[0];
            availableIds.RemoveAt(0);
            if (idsInUse.Contains(result))
                throw new Exception(string.Format(GeneratorsCommon_Res.Exception_IdIsAlreadyInUse, result, generatorName));
            idsInUse.Add(result);
            
            return result;
        }

        /// <summary>
        /// The range excludes higherBound: 256 and 2048 give 1792 IDs, 256 through 2047. Equal
        /// bounds are rejected as well as reversed ones.
        /// </summary>
        public static void Reset(ObservableCollection<int> idsInUse, ObservableCollection<int> availableIds, int lowerBound, int higherBound)
        {
            if(higherBound <= lowerBound)
                throw new ArgumentException(GeneratorsCommon_Res.Exception_HigherBoundConnotBeLess);
            
            availableIds.Clear();
            for (var i = lowerBound; i < higherBound; i++)
            {
                availableIds.Add(i);
            }
            idsInUse.Clear();
        }
        /// <summary>
        /// An ID in usedIdsPool that lies outside the range, or is listed twice, is no longer in
        /// the free list when checked, so it throws.
        /// </summary>
        public static void Reset(ObservableCollection<int> idsInUse, ObservableCollection<int> availableIds, IEnumerable<int> usedIdsPool, string generatorName, int lowerBound, int higherBound)
        {
            Reset(idsInUse, availableIds, lowerBound, higherBound);
            foreach (var id in usedIdsPool)
            {
                idsInUse.Add(id);
                if (!availableIds.Contains(id))
                    throw new Exception(string.Format(GeneratorsCommon_Res.Exception_IdIsNotAvailablePool, id, generatorName));
                availableIds.Remove(id);
            }
        }

        /// <summary>
        /// Reserves any free ID, not just the head. An ID that is not free raises
        /// IdNotAvailableException carrying the ID and the generator name.
        /// </summary>
        public static void RequestReservationForId(
            ObservableCollection<int> idsInUse,
            ObservableCollection<int> availableIds,
            int idToReserve,
            string generatorName)
        {
            if(!availableIds.Contains(idToReserve))
                throw new IdNotAvailableException(string.Format(GeneratorsCommon_Res.Exception_IdIsAlreadyInUse, idToReserve, generatorName)){ RequestedId = idToReserve, GeneratorName = generatorName };

            if (idsInUse.Contains(idToReserve))
                throw new Exception(string.Format(GeneratorsCommon_Res.Exception_ReserveIdIsAlreadyPresentInIds, idToReserve));

            idsInUse.Add(idToReserve);
            availableIds.Remove(idToReserve);
        }

        /// <summary>
        /// Appends the ID at the end of the free list. An ID not in use raises IdNotUsedException,
        /// and neither list changes on either failure.
        /// </summary>
        public static void RequestReturnIdToAvailablePool(
            ObservableCollection<int> idsInUse,
            ObservableCollection<int> availableIds,
            int idToReturn,
            string generatorName)
        {
            if (!idsInUse.Contains(idToReturn))
                throw new IdNotUsedException(string.Format(GeneratorsCommon_Res.Exception_IdIsNotInUseInGenerator, idToReturn, generatorName)){ RequestedId = idToReturn, GeneratorName = generatorName };

            if (availableIds.Contains(idToReturn))
                throw new Exception(string.Format(GeneratorsCommon_Res.Exception_IDIsAreadyPresentInAvailablePool, idToReturn));

            availableIds.Add(idToReturn);
            idsInUse.Remove(idToReturn);
        }
    }
}
