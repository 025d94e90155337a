using VelviBex.Model;
using WELLERO.Model;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using WELLERO.PropertiesOfVisuals;
using System;
using log4net;

namespace VelviBex.ViewModel
{
    /// <summary>
    /// Checks every element type in the library and collects one message per broken binding.
    /// </summary>
    public class LibraryValidationViewModel : ViewModelBase
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public string ValidateCurrentLibrary()
        {
            StringBuilder anyErrors = new StringBuilder();
            foreach (VectorElementsManager.Key key in VectorElementsManager.AllVETypeNumbers)
            {
                VEProperties properties = VectorElementsManager.GetDirectVEPropertiesReferenceForTypeNumber(key);
                CheckSetters(properties, anyErrors);
            }
            // Null means no errors were found; otherwise all messages are joined, each followed by
            // a blank line.
            return anyErrors.Length == 0 ? null : anyErrors.ToString();
        }

        private void CheckSetters(VEProperties ve, StringBuilder anyErrors)
        {
            foreach (Setter bindingModel in ve.Bindings)
            {
                CheckSetter(ve, bindingModel, anyErrors);
            }
        }

        /// <summary>
        /// Checks run in order: sub-element, then memory cell, then target visual; the first
        /// failure reports and stops, so one setter gives at most one message.
        /// </summary>
        private void CheckSetter(VEProperties ve, Setter setter, StringBuilder anyErrors)
        {
            string targetVSEName = setter.TargetVSEName;
            VSEInVEProperties vseInVE =
                ve.VectorSubElements.Where(vseRV => targetVSEName.Equals(vseRV.Name)).SingleOrDefault();
            if (vseInVE == null)
            {
                string error = string.Format(ViewModel_Res.LibraryValidtationError1, ve.VectorElementName.DefaultPhrase,
                    targetVSEName);
                anyErrors.AppendLine(error).AppendLine("");
                return;
            }
            var ramCell = default(MEMCellData);
            // A missing memory cell is signalled by ArgumentException and turned into a report
            // instead of ending validation.
            try
            {
                ramCell = ve.GetRAMCell(setter.RAMCellId);
            }
            catch (ArgumentException)
            {
                string error = string.Format(ViewModel_Res.LibraryValidtationError2, ve.VectorElementName.DefaultPhrase,
                    setter.RAMCellId);
                anyErrors.AppendLine(error).AppendLine("");
                return;
            }

            // Setter targets other than Visual and VisualSet get no visual check.
            switch (setter.SetterTarget)
            {
                case SetterTarget.Visual:
                    try
                    {
                        vseInVE.VSE.GetNamedVisual(setter.TargetName);
                    }
                    catch (InvalidOperationException)
                    {
                        string error = string.Format(ViewModel_Res.LibraryValidtationError3,
                            ve.VectorElementName.DefaultPhrase, targetVSEName, setter.TargetName);
                        anyErrors.AppendLine(error).AppendLine("");
                    }
                    return;
                case SetterTarget.VisualSet:
                    List<PropertiesOfVisual> visualsInGroup = vseInVE.VSE.GetVisualsInGroup(setter.TargetName);
                    // A missing group (null) and an empty group both count as errors.
                    if (visualsInGroup == null || visualsInGroup.Count == 0)
                    {
                        string error = string.Format(ViewModel_Res.LibraryValidtationError4,
                            ve.VectorElementName.DefaultPhrase, targetVSEName, setter.TargetName);
                        anyErrors.AppendLine(error).AppendLine("");
                    }
                    return;
            }
        }
    }
}
