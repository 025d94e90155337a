/*
 * Provides a modal dialog that fills its captions from WorkingFolder_Res when it loads and reports
 * OK or cancel through DialogResult. The window holds the project passed to its constructor and
 * the ProjectLocation singleton. Setting DialogResult on a modal WPF window closes it, and Close
 * follows.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Interop;
using VelviBex.ProjectManagement.Model;

namespace VelviBex.ProjectManagement.View
{
  /// <summary>
  /// Interaction logic for WorkingFolder.xaml
  /// </summary>
  public partial class WorkingFolder : Window
  {
    #region Data Members
    ProjectLocation workspace = ProjectLocation.Instance;//data source
    ProjectModel _projectModel;

    #endregion//Private Data Members
    #region Constructor

    public WorkingFolder(ProjectModel p)
    {
      _projectModel = p;
      InitializeComponent();
      Loaded += LoadedWindow;
    }

    /// <summary>
    /// Captions are read from resources at load time, so they follow the culture active when the
    /// window loads.
    /// </summary>
    private void LoadedWindow(Object sender, EventArgs e)
    {
      Title = WorkingFolder_Res.title;
      label.Text = WorkingFolder_Res.label;
      copySamples.Text = WorkingFolder_Res.copySamples;
      infoLabel.Text = WorkingFolder_Res.infoLabel;
      directoryLabel.Text = WorkingFolder_Res.directoryLabel;
      okButton.Content = WorkingFolder_Res.okButton;
      closeButton.Content = WorkingFolder_Res.closeButton;
    }
    #endregion//Constructor

    #region Event Handlers
    private void RibbonWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
    }

    private void RibbonWindow_StateChanged(object sender, EventArgs e)
    {
      // Minimizing this dialog also minimizes its owner.
      if (this.WindowState == WindowState.Minimized) Owner.WindowState = WindowState.Minimized;
    }

    #endregion
    private void okBtn_Click(object sender, RoutedEventArgs e)
    {
      DialogResult = true;
      this.Close();
    }
    private void cancelBtn_Click(object sender, RoutedEventArgs e)
    {
      DialogResult = false;
      this.Close();
    }
  }
}
