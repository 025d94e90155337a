using System.Windows;
using VelviBex.UsersManagement.ViewModel;
using VelviBex.View;
using VelviBex.View.Dialogs;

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
		/// Asks for the new group's name; the view model's add command reads it from GroupName
		/// once the name dialog has closed. A cancelled dialog leaves the name empty and adds
		/// nothing.
		/// </summary>
		private void AddGroupButton_OnClick(object sender, RoutedEventArgs e)
		{
			var viewModel = (GroupSettingsViewModel)DataContext;
			var dialog = new SetTextDialog(ApplicationMainView_Res.newUsersGroupsCaption, string.Empty, string.Empty, false) { Owner = this };
			dialog.Closed += (s, args) => viewModel.GroupName = dialog.Text;
			viewModel.OpenWindowCommand.Execute(dialog);
		}

		/// <summary>
		/// Only the Close button's Click is wired to this handler.
		/// </summary>
		private void Button_OnClick(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}
