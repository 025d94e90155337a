using System.Windows;

namespace VelviBex.UsersManagement.View {
	/// <summary>
	/// Interaction logic for GroupSettingsView.xaml
	/// </summary>
	public partial class GroupSettingsView : Window {
		#region Constructor
		public GroupSettingsView() {
			InitializeComponent();
		}
		#endregion
		/// <summary>
		/// Only the Close button's Click is wired to this handler.
		/// </summary>
		private void Button_OnClick(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}
