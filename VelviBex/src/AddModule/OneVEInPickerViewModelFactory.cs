/*
 * Looks up picker view models in a dictionary that maps string keys to read-only collections of
 * them. Each lookup flattens every collection into one sequence and filters it by protocol, class,
 * or both. The dictionary keys are never used in the filters. Protocol IDs are turned into
 * protocols or protocol values through MemCellHelper before the comparison.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using VelviBex.Utils;
using VelviBex.ViewModel;
using WELLERO.Model;
using WELLERO.Helpers;

namespace VelviBex.AddModule
{
    /// <summary>
    /// Class holds view models of all vector elements that are available.
    /// </summary>
    public static class OneVEInPickerViewModelFactory
    {
        #region VE searching methods
        /// <summary>
        /// Compares each view model's protocol, converted to its numeric value, with protocolID.
        /// Returns every match across all collections, or an empty list when none match.
        /// </summary>
        internal static List<OneVEInPickerViewModel> GetVMListForProtocol(Dictionary<string, ReadOnlyCollection<OneVEInPickerViewModel>> dictionary, Int32 protocolID)
        {
            // SelectMany pairs each dictionary entry with each of its elements, but only the
            // element is kept afterwards.
            return dictionary
                                                .SelectMany(a => a.Value, (a, b) => new { a, b })
                                                .Where(a => MemCellHelper.GetProtocolValue(a.b.VEProperties.Protocol) == protocolID)
                                                .Select(a => a.b)
                                                .ToList<OneVEInPickerViewModel>();
        }

        /// <summary>
        /// Both protocol and class must match; returns the first hit in enumeration order, or null
        /// if there is none.
        /// </summary>
        internal static OneVEInPickerViewModel GetVMByProtocolAndClass(Dictionary<string, ReadOnlyCollection<OneVEInPickerViewModel>> dictionary, VEProtocol protocol, int classID)
        {
            return dictionary
                                                .SelectMany(a => a.Value, (a, b) => new { a, b })
                                                .Where(a => a.b.VEProperties.Protocol == protocol && a.b.VEProperties.Class == classID)
                                                .Select(a => a.b)
                                                .FirstOrDefault();
        }

        /// <summary>
        /// Protocols without a listed gateway yield 0, which callers then use as a class filter.
        /// </summary>
        internal static int GetGWClassByProtocol(VEProtocol protocol)
        {
            switch(protocol)
            {
                case VEProtocol.HC_p2_IR: return Consts.BRINOTIA_USB_GATEWAY_CLASS_ID;
                case VEProtocol.HC_p8_URC: return Consts.ZWIR_USB_GATEWAY_CLASS_ID;
                case VEProtocol.HC_p9_ESH: return Consts.ENOCEAN_USB_GATEWAY_CLASS_ID;
                default: return 0;
            }
        }

        /// <summary>
        /// Extension form that resolves protocolID to a protocol, then finds the view model whose
        /// class equals that protocol's gateway class from GetGWClassByProtocol.
        /// </summary>
        internal static OneVEInPickerViewModel GetVMGWByProtocol(this Dictionary<string, ReadOnlyCollection<OneVEInPickerViewModel>> dictionary, Int32 protocolID)
        {
            var protocol = MemCellHelper.GetProtocol(protocolID);
            return dictionary
                                                .SelectMany(a => a.Value, (a, b) => new { a, b })
                                                .Where(a => a.b.VEProperties.Protocol == protocol && a.b.VEProperties.Class == GetGWClassByProtocol(protocol))
                                                .Select(a => a.b)
                                                .FirstOrDefault();
        }

        /// <summary>
        /// The result follows the order of protocolsDataList, with at most one view model per item.
        /// Items with no matching protocol are skipped, and repeated IDs add the same view model
        /// again.
        /// </summary>
        public static List<OneVEInPickerViewModel> GetProtocolsVEs(Dictionary<string, ReadOnlyCollection<OneVEInPickerViewModel>> dictionary, List<ProtocolData> protocolsDataList)
        {
            List<OneVEInPickerViewModel> veList = new List<OneVEInPickerViewModel>();
            foreach(var item in protocolsDataList)
            {
                var protocol = MemCellHelper.GetProtocol(item.id);
                var vm = dictionary
                                .SelectMany(a => a.Value, (a, b) => new { a, b })
                                .Where(a => a.b.VEProperties.Protocol == protocol)
                                .Select(a => a.b)
                                .FirstOrDefault();
                if (vm != null)
                {
                    veList.Add(vm);
                }
            }

            return veList;

        }
        #endregion
    }        
}
