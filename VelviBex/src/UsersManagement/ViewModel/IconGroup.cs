using System.ComponentModel;
using VelviBex.Annotations;
using VelviBex.UsersManagement.Model;
using WELLERO.Model;

namespace VelviBex.UsersManagement.ViewModel
{
	/// <summary>
	/// One group's access to one icon. Once Group and Ve are set, ticking FullControl or ReadOnly
	/// adds the icon to or removes it from that list of the group.
	/// </summary>
	public class IconGroup : INotifyPropertyChanged
	{
		private bool _fullControl;
		private bool _readOnly;

		public string GroupName { get; set; }

		public Group Group { get; set; }

		public VEInVDProperties Ve { get; set; }

		public bool FullControl
		{
			get => _fullControl;
			set
			{
				if (value == _fullControl) return;
				_fullControl = value;
				if (Group != null && Ve != null)
				{
					if (value) Group.AddToFullControl(Ve.ID);
					else Group.RemoveFromFullControl(Ve.ID);
				}
				OnPropertyChanged("FullControl");
			}
		}

		public bool ReadOnly
		{
			get => _readOnly;
			set
			{
				if (value == _readOnly) return;
				_readOnly = value;
				if (Group != null && Ve != null)
				{
					if (value) Group.AddToReadOnly(Ve.ID);
					else Group.RemoveFromReadOnly(Ve.ID);
				}
				OnPropertyChanged("ReadOnly");
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		[NotifyPropertyChangedInvocator]
		protected virtual void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
