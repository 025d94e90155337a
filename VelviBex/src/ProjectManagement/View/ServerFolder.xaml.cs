/*
 * Provides a modal dialog that asks whether a project should be saved into a new named folder or
 * not saved, and reports the choice through Result. Each edit to the name is copied to
 * projectModel.PcbModel.FolderName and then checked. A blank name, a name with invalid file-name
 * characters, or a folder that ProjectLoader reports as existing disables OK and shows a warning.
 * The two radio handlers only restyle the controls and swap the OK caption. okButton_Click maps
 * the checked option to save or skip.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Interop;
using VelviBex.ProjectManagement.Model;


namespace VelviBex.ProjectManagement.View
{
  /// <summary>
  /// Interaction logic for ServerFolder.xaml
  /// </summary>
  public partial class ServerFolder : Window
  {
    #region Data members

    public enum ServerFolderResult
    {
      cancel,
      save,
      skip
    }

    /// <summary>
    /// Starts as cancel, so closing by the title bar also reports cancel.
    /// </summary>
    ServerFolderResult result = ServerFolderResult.cancel;
    public ServerFolderResult Result { get { return result; } set { result = value; } }
    ProjectModel projectModel;

    #endregion//Data members

    #region Constructor
    public ServerFolder(ProjectModel p)
    {
      projectModel = p;
      InitializeComponent();
      Loaded += ServerFolder_Loaded;
    }

    void ServerFolder_Loaded(object sender, RoutedEventArgs e)
    {
      folderName.Text = projectModel.PcbModel.ConnectionData.Name;
      Title = ServerFolder_Res.title + projectModel.PcbModel.ConnectionData.Name;
      create.IsChecked = true;
    }
    #endregion//Constructor
    #region Event Handlers

    private void RibbonWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
    }

    private void RibbonWindow_StateChanged(object sender, EventArgs e)
    {
      if (this.WindowState == WindowState.Minimized) this.Owner.WindowState = WindowState.Minimized;
    }

    #endregion
    private void doNotSave_Checked(object sender, RoutedEventArgs e)
    {
      // The name box is disabled, but okButton.IsEnabled keeps the value set by the last name
      // check.
      create.Foreground = Brushes.Gray;
      folderName.IsEnabled = false;
      doNotSave.Foreground = Brushes.White;
      warningText.Foreground = Brushes.White;
      okButton.Content = ServerFolder_Res.notOkButton; 
    }

    private void create_Checked(object sender, RoutedEventArgs e)
    {
      create.Foreground = Brushes.White;
      folderName.IsEnabled = true;
      doNotSave.Foreground = Brushes.Gray;
      warningText.Foreground = Brushes.Gray;
      okButton.Content = ServerFolder_Res.okButton;

    }

    private void cancelButton_Click(object sender, RoutedEventArgs e)
    {
      Result = ServerFolderResult.cancel;
      Close();
    }

    private void okButton_Click(object sender, RoutedEventArgs e)
    {
      // IsChecked is nullable; only true gives save, while false or null gives skip.
      if (create.IsChecked == true)
      {
        Result = ServerFolderResult.save;
      }
      else
      {
        Result = ServerFolderResult.skip;
      }
      DialogResult = true;
      Close();
    }

    private void folderName_TextChanged(object sender, TextChangedEventArgs e)
    {
      // The model receives the text even when it is rejected below, so FolderName can hold a name
      // for which OK is disabled.
      projectModel.PcbModel.FolderName = folderName.Text;
      // For example, "   " fails the blank test and "a/b" contains an invalid file-name character;
      // both disable OK.
      if(String.IsNullOrWhiteSpace(folderName.Text) || folderName.Text.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
      {
        this.fileExistWarning.Text = ServerFolder_Res.folderWrongName;
        okButton.IsEnabled = false;
      }
      else
      {
        // Only a well-formed name reaches the existence check in ProjectLoader.
        if (ProjectManagement.ViewModel.ProjectLoader.Instance.DirectoryExist(folderName.Text))
        {
          this.fileExistWarning.Text = ServerFolder_Res.folderExist;
          okButton.IsEnabled = false;
        }
        else
        {
          fileExistWarning.Text = "";
          okButton.IsEnabled = true;
        }
      }
    }
  }
}
