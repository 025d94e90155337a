/*
 * Builds the grouped element lists that the element picker binds to. CreateVEs wraps every known
 * type number in a picker item, groups the items by structural category and files each group in
 * one of three dictionaries, keyed by the localized category name. ProtocolsVEs stays empty until
 * UpdateProtocolsVEs fills it. The constructor and FireVEManagerReinitialized both rebuild
 * everything, but only FireVEManagerReinitialized notifies listeners.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using VelviBex.Mediator;
using VelviBex.Model;
using WELLERO.Model;
using LEL;
using LEL.Localization;
using VelviBex.Utils;
using System.Windows;
using Utils.Localisation;

namespace VelviBex.ViewModel
{
	/// <summary>
	/// ViewModel used for binding VE Picker elements to the UI. 
	/// </summary>
	public class VEPickerViewModel : ViewModelBase
	{
		#region Constructors

		public VEPickerViewModel()
			: base()
		{
			CreateVEs();
		}

		#endregion

		#region Presentation properties

		/// <summary>
		/// These dictionaries are replaced as a whole, not edited, and their setters raise no
		/// PropertyChanged, so views learn of a rebuild only through VEManagerReinitialized.
		/// </summary>
		public Dictionary<string, ReadOnlyCollection<OneVEInPickerViewModel>> VEs { get; private set; }
		public Dictionary<string, ReadOnlyCollection<OneVEInPickerViewModel>> AddModuleVEs { get; private set; }
		public Dictionary<string, ReadOnlyCollection<OneVEInPickerViewModel>> ProtocolsVEs { get; private set; }
		public Dictionary<string, ReadOnlyCollection<OneVEInPickerViewModel>> AllProtocolsVEs { get; private set; }
		#endregion

		#region Private methods

		/// <summary>
		/// Initializes the grouping of the VE Pickers.
		/// </summary>
		private void CreateVEs()
		{
			// All four dictionaries are replaced, ProtocolsVEs included, so a rebuild drops any
			// protocol groups set earlier until UpdateProtocolsVEs runs again.
			VEs = new Dictionary<string, ReadOnlyCollection<OneVEInPickerViewModel>>();
			AddModuleVEs = new Dictionary<string, ReadOnlyCollection<OneVEInPickerViewModel>>();
			ProtocolsVEs = new Dictionary<string, ReadOnlyCollection<OneVEInPickerViewModel>>();
			AllProtocolsVEs = new Dictionary<string, ReadOnlyCollection<OneVEInPickerViewModel>>();

			List<OneVEInPickerViewModel> allVEProperties = new List<OneVEInPickerViewModel>();
			foreach (VectorElementsManager.Key typeNumber in VectorElementsManager.AllVETypeNumbers)
			{
				VEProperties properties = VectorElementsManager.GetVEPropertiesCloneForTypeNumber(typeNumber);
				string tooltip = null;
				// An empty tooltip stays null; otherwise each '|' in the phrase becomes a line
				// break, so a phrase such as 'Input|Output' shows on two lines.
				if (!properties.ToolTip.IsNullOrEmpty())
				{
					tooltip = properties.ToolTip.Phrase;
					tooltip = tooltip.Replace("|", Environment.NewLine);							
				}
								
				allVEProperties.Add(new OneVEInPickerViewModel(properties, VectorElementsManager.GetResourceDescriptorForTypeNumber(typeNumber).Path, tooltip));
			}

			// OrderBy on the enum sorts categories by their underlying values, not by localized
			// name, so the groups are visited in enum value order.
			var distinctStructuralCategories = (from veProperty in allVEProperties select veProperty.VEProperties.StructuralCategory).Distinct().OrderBy(a => a);
			foreach (var distinctStructuralCategory in distinctStructuralCategories)
			{
				// FindAll keeps the AllVETypeNumbers order within each group.
				var veInGroup = allVEProperties.FindAll(veProperty => veProperty.VEProperties.StructuralCategory.Equals(distinctStructuralCategory));

                // The All category goes to AllProtocolsVEs, the six categories listed below go to
                // AddModuleVEs and every other category goes to VEs. Dictionary.Add throws on a
                // repeated key, so each category must localize to a distinct name within its
                // dictionary.
                if (distinctStructuralCategory == VEStructuralCategory.All) //All
                {
                    // Bind the collection to the dictionary for the UI
                    AllProtocolsVEs.Add(EnumLocalization.GetLocalizedString(distinctStructuralCategory), new ReadOnlyCollection<OneVEInPickerViewModel>(veInGroup));    
                }
                else if (VEStructuralCategory.Procon == distinctStructuralCategory || VEStructuralCategory.TOH == distinctStructuralCategory
                    || VEStructuralCategory.Beeper == distinctStructuralCategory || VEStructuralCategory.ChangingTable == distinctStructuralCategory
                    || VEStructuralCategory.WSN == distinctStructuralCategory || VEStructuralCategory.Special == distinctStructuralCategory)
				{
					// Bind the collection to the dictionary for the UI
					AddModuleVEs.Add(EnumLocalization.GetLocalizedString(distinctStructuralCategory), new ReadOnlyCollection<OneVEInPickerViewModel>(veInGroup));
				}
				else
				{
					// Bind the collection to the dictionary for the UI
					VEs.Add(EnumLocalization.GetLocalizedString(distinctStructuralCategory), new ReadOnlyCollection<OneVEInPickerViewModel>(veInGroup));

				}
			}
		}

		#endregion

		#region events
		public event EventHandler VEManagerReinitialized;
		public void FireVEManagerReinitialized()
		{
			CreateVEs();
			// The rebuild runs before the event is raised, so handlers read the new dictionaries.
			if (VEManagerReinitialized != null) VEManagerReinitialized(this, EventArgs.Empty);
		}
		#endregion

		/// <summary>
		/// An empty list leaves ProtocolsVEs empty. Every group is added under the same Protocols
		/// key, so the list must hold a single structural category, since a second one would make
		/// Dictionary.Add throw.
		/// </summary>
		public void UpdateProtocolsVEs(List<OneVEInPickerViewModel> protocolsVEs)
		{
			// Replaces the whole dictionary; no PropertyChanged is raised for ProtocolsVEs. The
			// entries (all of the All category) are filed under the Protocols caption, which the
			// palette's protocols group reads.
			ProtocolsVEs = new Dictionary<string, ReadOnlyCollection<OneVEInPickerViewModel>>();
			var distinctStructuralCategories = (from veProperty in protocolsVEs select veProperty.VEProperties.StructuralCategory).Distinct().OrderBy(a => a);
			foreach (var distinctStructuralCategory in distinctStructuralCategories)
			{
				var veInGroup = protocolsVEs.FindAll(veProperty => veProperty.VEProperties.StructuralCategory.Equals(distinctStructuralCategory));				
				ProtocolsVEs.Add(EnumLocalization.GetLocalizedString(VEStructuralCategory.Protocols), new ReadOnlyCollection<OneVEInPickerViewModel>(veInGroup));
			}
		}
	}
}
