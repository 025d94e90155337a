/*
 * Shows one icon's access in every security group as a pair of flags per group, and writes the
 * edited flags back on save. The constructor builds one IconGroup per group, based on whether that
 * group's full-control and read-only lists hold the icon's ID. Execute, bound to SaveCommand,
 * finds each group by name and replaces its membership with the flags.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using VelviBex.Annotations;
using VelviBex.Command;
using WELLERO.Model;
using VelviBex.UsersManagement.Model;

namespace VelviBex.UsersManagement.ViewModel
{
	public class IconGroupsViewModel : INotifyPropertyChanged
	{
		public ObservableCollection<IconGroup> IconGroups { get; set; }


		private string _iconDesc;
		private string _iconName;
		private readonly Security _security;
		private readonly VEInVDProperties _ve;

		public IconGroupsViewModel(Security security, VEInVDProperties ve)
		{
			_security = security;
			_ve = ve;
			IconGroups = new ObservableCollection<IconGroup>();
			foreach (var group in security.Groups)
				IconGroups.Add(new IconGroup
				{
					GroupName = group.Name, 
					FullControl = group.FullControl.Contains(ve.ID),
					ReadOnly = group.ReadOnly.Contains(ve.ID)
				});

			SaveCommand = new RelayCommand(Execute);
			IconName = ve.GetIconName();
			IconDesc = ve.GetDisplayName(); 
			
		}

	    /// <summary>
	    /// Leaves IconGroups, SaveCommand and the security data unset.
	    /// </summary>
	    public IconGroupsViewModel()
	    {
	    }


	    public string IconName
		{
			get => _iconName;
	        set
	        {
	            if (value == _iconName) return;
	            _iconName = value;
	            OnPropertyChanged("IconName");
	        }
		}
		public string IconDesc
		{
			get => _iconDesc;
	        set
	        {
	            if (value == _iconDesc) return;
	            _iconDesc = value;
	            OnPropertyChanged("IconDesc");
	        }
		}

		public ICommand SaveCommand { get; set; }

		public event PropertyChangedEventHandler PropertyChanged;

		public void Execute()
		{
			foreach (var ig in IconGroups)
			{
				// Groups are matched by name, so First throws if no group has that name and picks
				// the first one when names repeat.
				var group = _security.Groups.First(group1 => group1.Name == ig.GroupName);
				// Removing before adding makes each flag decide the outcome on its own: an
				// unchecked flag leaves the icon out of that list.
				group.RemoveFromFullControl(_ve.ID);
				group.RemoveFromReadOnly(_ve.ID);

				if (ig.FullControl) group.AddToFullControl(_ve.ID);
				if (ig.ReadOnly) group.AddToReadOnly(_ve.ID);
			}
		}

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
