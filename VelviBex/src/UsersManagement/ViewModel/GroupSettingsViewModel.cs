/*
 * Lets a user edit security groups and choose which display objects each group has full-control or
 * read-only access to. LoadIcons builds a text label for each object. Those labels are the strings
 * shown in three bound lists: Available, FullControl and ReadOnly. Each move between lists is
 * mapped back to an object id and written into the current group. Changing SelectedGroupIndex
 * fires the view model's own PropertyChanged handler, which loads that group and rebuilds the
 * three lists through LoadSelectedIcons. Adding, renaming and deleting groups go through dialog or
 * relay commands, and each reloads Groups from Security in the same order so indexes stay aligned.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using VelviBex.Annotations;
using VelviBex.Command;
using VelviBex.Model;
using WELLERO.Model;
using VelviBex.UsersManagement.Model;
using VelviBex.UsersManagement.View;
using WindowCommands;

namespace VelviBex.UsersManagement.ViewModel
{
	internal class GroupSettingsViewModel : INotifyPropertyChanged
	{
		public GroupSettingsViewModel(CorrelationsManager manager, Security security, Group securityGroup)
		{
		    // The three lists are created before FillAvailableIcons runs, because it writes
		    // straight into the backing field of Available.
		    Available = new ObservableCollection<string>();
		    FullControl = new ObservableCollection<string>(); 
            ReadOnly = new ObservableCollection<string>(); 

			_manager = manager;
			_security = security;
			_icons = LoadIcons(manager);
			FillAvailableIcons();
		    Groups = new ObservableCollection<Group>();
            LoadGroups();
		    // _group has to be set before LoadSelectedIcons, which does nothing while it is null.
		    if (securityGroup != null)
            {
                _group = securityGroup;
            }
            LoadSelectedIcons();
            // The handler is attached only after the first load, so nothing above triggers a group
            // reload. The index assignment below does go through it.
            PropertyChanged += GroupSettingsViewModel_OnPropertyChanged;
			AddAllFcCommand = new RelayCommand(AddAllToFc);
			AddSelectedToFcCommand = new RelayCommand<object>(AddSelectedToFc);
			RemoveSelectedFromFcCommand = new RelayCommand<object>(RemoveSelectedFromFc);
			RemoveAllFromFcCommand = new RelayCommand(RemoveAllFromFc);

			AddAllRoCommand = new RelayCommand(AddAllToRo);
			AddSelectedToRoCommand = new RelayCommand<object>(AddSelectedToRo);
			RemoveSelectedFromRoCommand = new RelayCommand<object>(RemoveSelectedFromRo);
			RemoveAllFromRoCommand = new RelayCommand(RemoveAllFromRo);

            OpenWindowCommand = new ShowDialogCommand(AddGroupExecute, AddGroupSetupExecute, this);
            ModifyGroup = new ShowDialogCommand(ModifyGroupExecute, ModifyGroupSetupExecute, this);
            DeleteGroup = new RelayCommand(DeleteGroupExecute);
		    if(securityGroup != null)
		    {
		        // IndexOf gives -1 if the group isn't in the reloaded list, and the change handler
		        // ignores -1. Index 0 equals the field's default, so assigning it raises no change
		        // for the first group, and GroupName is therefore set directly on the next line.
		        SelectedGroupIndex = Groups.IndexOf(securityGroup);
                GroupName = securityGroup.Name;
            }
		    else SelectedGroupIndex = -1;
		    CanSelectGroup = true;
		}

	    private void DeleteGroupSetupExecute()
	    {

	    }

	    private void DeleteGroupExecute()
	    {
	        // Application.Current.MainWindow is required as the owner, or
	        // InvalidOperationException is thrown before the prompt appears.
	        var result = MessageBox.Show(Application.Current.MainWindow ?? throw new InvalidOperationException(), GroupSettingsView_Res.RemovingGroupCaution, GroupSettingsView_Res.RemovingGroupCautionCaption, MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.Yes);
	        if (result != MessageBoxResult.Yes || _group == null) return;
            _security.DeleteGroup(_group.Id);
            _group = null;
            // The index goes to -1 before the list is cleared, so it never points into an empty
            // list. The later set to 0 then always counts as a change and loads the first group,
            // even when the deleted group was at index 0.
            SelectedGroupIndex = -1;
            Groups.Clear();
            LoadGroups();
            if (Groups.Count > 0) SelectedGroupIndex = 0;
		}

	    public ICommand ModifyGroup { get; set; }

	    private void ModifyGroupSetupExecute()
	    {
	       // The dialog opens prefilled with the current group's name, or blank when groups can't
	       // be selected.
	       GroupName = CanSelectGroup ? _group.Name : string.Empty;
	    }

	    private void ModifyGroupExecute(bool? obj)
	    {
	        // Only a dialog result of true renames the group; false or null leaves it as is. The
	        // list is rebuilt so the new name shows.
	        if (!obj.HasValue || !obj.Value) return;
	        _group.Name = GroupName;
            Groups.Clear();
	        LoadGroups();
	    }

	    private void AddGroupSetupExecute()
	    {
	        GroupName = string.Empty;
	    }

	    private void AddGroupExecute(bool? obj)
	    {
	        if (!obj.HasValue || !obj.Value) return;
            // Blank or whitespace-only names, and names a group already has, are ignored and no
            // group is created.
            if(string.IsNullOrEmpty(GroupName) || string.IsNullOrWhiteSpace(GroupName) || !ExistsValidationBool) return;
	        var group = _security.GetNewGroup(GroupName);
	        _security.AddGroup(group);
            Groups.Clear();
	        LoadGroups();
	        // The new group is found by reference. If the reloaded list doesn't hold this
	        // instance, the index becomes -1 and no group is loaded.
	        SelectedGroupIndex = Groups.IndexOf(group);
	    }

	    /// <summary>
	    /// When a group is selected and within range, it is renamed in place (except at index 0)
	    /// and editing stays on. Otherwise a new group is created that copies the current group's
	    /// full-control and read-only lists. Both paths reset the selection to -1 and rebuild the
	    /// group and icon lists.
	    /// </summary>
	    private void SetGroupDataExecute()
	    {
	        if (SelectedGroupIndex == -1 && CanSelectGroup) return;
	        if (CanSelectGroup && _security.Groups.Length > SelectedGroupIndex)
	        {
	            if (SelectedGroupIndex != 0)
	            {
	                _security.Groups[SelectedGroupIndex].Name = GroupName;
	            }
	            EditGroup = true;
	            CanSelectGroup = true;
	        }
	        else
	        {
	            var newGroup = _security.GetNewGroup(GroupName);
	            newGroup.FullControl = _group.FullControl;
	            newGroup.ReadOnly = _group.ReadOnly;
	            _security.AddGroup(newGroup);
	            EditGroup = false;
	            CanSelectGroup = true;
	        }
	        Groups.Clear();
	        SelectedGroupIndex = -1;
	        LoadGroups();
	        LoadSelectedIcons();

	    }

	    private void GroupSettingsViewModel_OnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
	    {
	        // These string names must match the names passed to OnPropertyChanged in the setters
	        // below.
	        if (propertyChangedEventArgs.PropertyName.Equals("SelectedGroupIndex")) HandleSelectedGroupChange();
            if (propertyChangedEventArgs.PropertyName.Equals("GroupName")) HandleGroupNameChange();
	    }

	    private void HandleGroupNameChange()
	    {
	        // GetNewGroup is used as a check here. A non-null result hides the warning and makes
	        // ExistsValidationBool true, which AddGroupExecute requires. This runs on every name
	        // change, including names set when a group is selected.
	        var group = _security.GetNewGroup(GroupName);
	        if (group != null)
	        {
	            ExistsValidation = Visibility.Hidden;
	        }
	        else
	        {
                ExistsValidation = Visibility.Visible;
            }
	    }

        private void HandleSelectedGroupChange()
	    {
	        if (SelectedGroupIndex == -1) return;
	        CanSelectGroup = true;
	        EditGroup = true;
	        // The group at index 0 is never editable, and CanDeleteGroup also reports false for
	        // it.
	        if (SelectedGroupIndex == 0)
	        {
	            EditGroup = false;
	        }
	        // This indexes _security.Groups directly, relying on LoadGroups having copied that
	        // array into Groups in the same order.
	        _group = _security.Groups[SelectedGroupIndex];
	        GroupName = _group.Name;
	        LoadSelectedIcons();
	    }

	    public bool EditGroup
		{
			get => _editGroup;
	        set
            {
                _editGroup = value;
                OnPropertyChanged("EditGroup");
            }
		}

		public bool CanSelectGroup
		{
			get => _canSelectGroup;
	        set
	        {
	            if (value == _canSelectGroup) return;
	            _canSelectGroup = value;
	            OnPropertyChanged("CanSelectGroup");
	        }
		}

	    /// <summary>
	    /// Appends without clearing; callers clear Groups first to avoid duplicates.
	    /// </summary>
	    private void LoadGroups()
	    {
	        foreach (var group in _security.Groups)
	        {
	            Groups.Add(group);
	        }
	    }

		public ICommand AddAllFcCommand { get; set; }
		public ICommand AddSelectedToFcCommand { get; set; }
		public ICommand RemoveSelectedFromFcCommand { get; set; }
		public ICommand RemoveAllFromFcCommand { get; set; }
		public ICommand AddAllRoCommand { get; set; }
		public ICommand AddSelectedToRoCommand { get; set; }
		public ICommand RemoveSelectedFromRoCommand { get; set; }
		public ICommand RemoveAllFromRoCommand { get; set; }
		public ICommand SetGroupData { get; set; }
	    public ICommand OpenWindowCommand { get; set; }
	    public ICommand DeleteGroup { get; set; }
	    /// <summary>
	    /// The value is derived from the selection, and assignments are ignored. The
	    /// SelectedGroupIndex setter raises its change notification.
	    /// </summary>
	    public bool CanDeleteGroup
	    {
	        get => SelectedGroupIndex != 0;
	        set
	        {
	        }
	    }

		public int SelectedGroupIndex
		{
			get => _selectedGroupIndex;
		    set
		    {
		        if (value == _selectedGroupIndex) return;
		        _selectedGroupIndex = value;
		        OnPropertyChanged("SelectedGroupIndex");
		        OnPropertyChanged("CanDeleteGroup");
		    }
		}

		public string GroupName
		{
			get => _groupName;
		    set
		    {
		        if (value == _groupName) return;
		        _groupName = value;
		        OnPropertyChanged("GroupName");
		    }
		}

	    public ObservableCollection<Group> Groups
		{
			get => _groups; 
		    // Replacing the collection raises no change notification, so callers refill the
		    // existing one instead.
		    set => _groups = value;
		}

        public ObservableCollection<string> Available
        {
            get => _available;
	        set
	        {
	            if (Equals(value, _available)) return;
	            _available = value;
	            OnPropertyChanged("Available");
	        }
        }

	    public ObservableCollection<string> FullControl
		{
			get => _fullControl;
	        set
	        {
	            if (Equals(value, _fullControl)) return;
	            _fullControl = value;
	            OnPropertyChanged("FullControl");
	        }
		}

		public ObservableCollection<string> ReadOnly
		{
			get => _readOnly;
	        set
	        {
	            if (Equals(value, _readOnly)) return;
	            _readOnly = value;
	            OnPropertyChanged("ReadOnly");
	        }
		}

	    public Visibility ExistsValidation
	    {
	        get => existsValidation;
	        set
	        {
	            if (value == existsValidation) return;
	            existsValidation = value;
	            OnPropertyChanged("ExistsValidation");
	            // ExistsValidationBool is derived from this value, so its change is raised here
	            // too.
	            OnPropertyChanged("ExistsValidationBool");
	        }
	    }

	    public bool ExistsValidationBool => ExistsValidation == Visibility.Hidden;

    private Group _group;
		private readonly Dictionary<IRomObject, string> _icons;
		private readonly CorrelationsManager _manager;
		private readonly Security _security;
		private ObservableCollection<string> _available;
		private ObservableCollection<string> _fullControl;
		private ObservableCollection<string> _readOnly;
	    private ObservableCollection<Group> _groups;
	    private int _selectedGroupIndex;
	    private bool _editGroup;
	    private bool _canSelectGroup;
	    private string _groupName;
	    private Visibility existsValidation;

        public event PropertyChangedEventHandler PropertyChanged;

		#region FullControll commands creation

		private void RemoveAllFromFc()
		{

			foreach (var selected in _fullControl)
			{
				// Labels are mapped back to objects by value. SingleOrDefault yields null for a
				// label with no object, which is skipped below, and throws if two objects share a
				// label.
				var reference = _icons.Where(p => p.Value == selected).Select(p => p.Key).SingleOrDefault();
				if (reference == null) continue;
				_group.RemoveFromFullControl(reference.StandardROMObjectProperties.ObjectId);
				_available.Add(selected);
			}
		    // The list is cleared after the loop rather than inside it, because the loop is
		    // enumerating it. LoadSelectedIcons then rebuilds all three lists from the group.
		    _fullControl.Clear();
		    LoadSelectedIcons();
		}

		private void RemoveSelectedFromFc(object sels)
		{
			var sel = (System.Collections.IList) sels;
			// The loop works on a copy of the selection, so moving items between lists during the
			// loop doesn't change what is iterated. Non-string items make Cast throw.
			var selected = sel.Cast<string>().ToList();

			foreach (var select in selected)
			{
				var reference = _icons.Where(p => p.Value == select).Select(p => p.Key).SingleOrDefault();
				if (reference == null) continue;
				_group.RemoveFromFullControl(reference.StandardROMObjectProperties.ObjectId);
				_fullControl.Remove(_icons[reference]);
				_available.Add(select);
			}
		}

		private void AddSelectedToFc(object sels)
		{
			var sel = (System.Collections.IList)sels;
			var selected = sel.Cast<string>().ToList();

			foreach (var select in selected)
			{
				var reference = _icons.Where(p => p.Value == select).Select(p => p.Key).SingleOrDefault();
				if (reference == null) continue;
				_group.AddToFullControl(reference.StandardROMObjectProperties.ObjectId);
				_fullControl.Add(_icons[reference]);
				_available.Remove(select);
			}
		}

		private void AddAllToFc()
		{
			// Every available object is added to the group, then the lists are rebuilt from the
			// group, so objects that already had full control keep it.
			_fullControl.Clear();
			foreach (var selected in _available)
			{
				var reference = _icons.Where(p => p.Value == selected).Select(p => p.Key).SingleOrDefault();
				if (reference == null) continue;
				_group.AddToFullControl(reference.StandardROMObjectProperties.ObjectId);
			}
			Available.Clear();
			LoadSelectedIcons();
			OnPropertyChanged("Available");
			OnPropertyChanged("FullControl");
		}
		#endregion

		#region ReadOnly

		/// <summary>
		/// Mirrors the full-control commands above, but reads and writes the group's read-only
		/// list.
		/// </summary>
		private void RemoveAllFromRo()
		{
			foreach (var selected in _readOnly)
			{
				var reference = _icons.Where(p => p.Value == selected).Select(p => p.Key).SingleOrDefault();
				if (reference == null) continue;
				_group.RemoveFromReadOnly(reference.StandardROMObjectProperties.ObjectId);
				Available.Add(selected);
			}
			ReadOnly.Clear();
			LoadSelectedIcons();
		}

		private void RemoveSelectedFromRo(object sels) 
		{
			var sel = (System.Collections.IList)sels;
			var selected = sel.Cast<string>().ToList();

			foreach (var select in selected)
			{
				var reference = _icons.Where(p => p.Value == select).Select(p => p.Key).SingleOrDefault();
				if (reference == null) continue;
				_group.RemoveFromReadOnly(reference.StandardROMObjectProperties.ObjectId);
				ReadOnly.Remove(_icons[reference]);
				Available.Add(select);
			}
		}

		private void AddSelectedToRo(object sels)
		{
			var sel = (System.Collections.IList)sels;
			var selected = sel.Cast<string>().ToList();

			foreach (var select in selected)
			{
				
				var reference = _icons.Where(p => p.Value == select).Select(p => p.Key).SingleOrDefault();
				if (reference == null) continue;
				_group.AddToReadOnly(reference.StandardROMObjectProperties.ObjectId);
				ReadOnly.Add(_icons[reference]);
				Available.Remove(select);
				
			}
		}

		private void AddAllToRo()
		{
			ReadOnly.Clear();
			foreach (var selected in _available)
			{
				var reference = _icons.Where(p => p.Value == selected).Select(p => p.Key).SingleOrDefault();
				if (reference == null) continue;
				_group.AddToReadOnly(reference.StandardROMObjectProperties.ObjectId);
			}
			Available.Clear();
			LoadSelectedIcons();
		}

		#endregion
		#region icons manipulation

		/// <summary>
		/// Adds every label in the icon map; callers clear Available first when rebuilding.
		/// </summary>
		private void FillAvailableIcons()
		{
			foreach (var pair in _icons)
				_available.Add(pair.Value);
			OnPropertyChanged("Available");
		}

		private void LoadSelectedIcons()
		{
			// With no current group, the lists are left as they are.
			if (_group == null) return;
			_fullControl.Clear();
			_readOnly.Clear();
			Available.Clear();
			FillAvailableIcons();

			foreach (var id in _group.FullControl)
			{
				// Ids whose object can't be found, or whose object has no label in the icon map,
				// are dropped from the group as they are met. The group therefore keeps only
				// objects this view can show.
				var ve = _manager.TryToGetObjectWithId(id);
                if(ve == null || !_icons.ContainsKey(ve)) 
                {
                    _group.RemoveFromFullControl(id);
                    continue;
                }
				_fullControl.Add(_icons[ve]);
				// An object listed in both access lists appears in both lists and is removed from
				// Available once.
				_available.Remove(_icons[ve]);
			}

			foreach (var id in _group.ReadOnly)
			{
				var ve = _manager.TryToGetObjectWithId(id);
                if(ve == null || !_icons.ContainsKey(ve)) 
                {
                    _group.RemoveFromReadOnly(id);
                    continue;
                }
				_readOnly.Add(_icons[ve]);
				_available.Remove(_icons[ve]);
			}

			OnPropertyChanged("Available");
			OnPropertyChanged("FullControl");
			OnPropertyChanged("ReadOnly");
		}

		/// <summary>
		/// Builds a label for every front-end or remote-control object on the AHLcoP protocol. A
		/// first pass indexes mobile displays by object id, so the second pass can look up each
		/// object's parent display.
		/// </summary>
		public static Dictionary<IRomObject, string> LoadIcons(CorrelationsManager manager)
		{
			var result = new Dictionary<IRomObject, string>();
			var md = new Dictionary<int, MobileDisplayProperties>();

			foreach (var reference in manager.IdsToReferences)
			{
				if (reference.Value.StandardROMObjectProperties.Protocol != VEProtocol.AHLcoP.ToString()) continue;

				if (reference.Value is MobileDisplayProperties properties)
				{
					md.Add(properties.StandardROMObjectProperties.ObjectId, properties);
				}
			}

			foreach (var reference in manager.IdsToReferences)
			{
				if (reference.Value.StandardROMObjectProperties.Protocol != VEProtocol.AHLcoP.ToString()) continue;

				var veMd = reference.Value as MobileDisplayProperties;
				if (veMd == null)
				{
					// Every other entry of that protocol is cast to VEInVDProperties; an entry of
					// a different type makes this cast throw.
					var ve = (VEInVDProperties) reference.Value;
					if (ve.VE.StructuralCategory != VEStructuralCategory.FrontEnd &&
						ve.VE.StructuralCategory != VEStructuralCategory.RemoteControl) continue;

					var desc = string.Empty;
					var displayDesc = string.Empty;

					if (md.ContainsKey(ve.StandardROMObjectProperties.ParentId))
					{
						// Scans the parent display's cells for the one holding this object, then
						// takes that cell's description plus the display's own description.
						for (int i = 0; i < md[ve.StandardROMObjectProperties.ParentId].CellCount; i++)
						{
							var mD = md[ve.StandardROMObjectProperties.ParentId];
							if (mD.IsCellEmpty(i)) continue;
							if (mD.AttachedVeProperties[i].ID != ve.ID) continue;
							desc = mD.GetCellDescription(i);
							displayDesc = " " + mD.Description;
							break;
						}
					}
					if (desc.Equals(string.Empty))
						desc = ve.GetIconName();
					// For ID 12 in a cell described as Light on a display described as Hall, the
					// label is (12) Hall: Light. With no matching cell it is (12): followed by the
					// icon name.
					result.Add(ve, "(" + ve.ID + ")" + displayDesc + ": " + desc);
				}
			}
			return result;
		}
		#endregion


		[NotifyPropertyChangedInvocator]
		private void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
