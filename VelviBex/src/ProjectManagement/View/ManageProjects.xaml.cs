/*
 * A WPF window where the user picks which project to open: a discovered installation, a recent
 * connection, a project or template on disk, a typed IP address, or a file chosen by path. Each
 * pick is copied into the shared ProjectModel, and its Status is set to the source it came from,
 * except an IP pick, whose Status is left as it comes. SetButtonRun then relabels the run button
 * from that Status. The lists are filled from ProjectLoader.Instance when the window loads, and a
 * UPnP search can be rerun on a worker thread whose result comes back through the UPnPcompleted
 * event. Every way out of the window leaves its result in ProjectModel.Status; a plain close is
 * routed through CloseAtUserRequest unless the closeUnconditionally flag was set first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using VelviBex.ProjectManagement.Model;
using VelviBex.ProjectManagement.ViewModel;
using VelviBex.Utils;
using VelviBex.ViewModel;
using MenuItem = System.Windows.Controls.MenuItem;

namespace VelviBex.ProjectManagement.View
{
    /// <summary>
    /// Logique d'interaction pour ManageProjects.xaml
    /// </summary>
    public partial class ManageProjects : Window
    {
        /// <summary>
        /// Starts as ProjectModel.DefaultPcbSolution; selection handlers overwrite its contents
        /// with Copy, while directoryBtn_Click replaces the reference itself.
        /// </summary>
        public ProjectModel ProjectModel { get; set; }

        /// <summary>
        /// Kept as properties so the bound collections can be rebuilt and rebound after a refresh
        /// or a new search.
        /// </summary>
        public Projects FoundInstallationsList { get; set; }
        public Projects LastConnectionsList { get; set; }
        public Projects ProjectsOnDiskList { get; set; }
        public Projects TemplatesOnDiskList { get; set; }
        
        public ManageProjects(int tabNumber = 0)
        {
            ProjectModel = ProjectModel.DefaultPcbSolution;
            InitializeComponent();
            Loaded += ManageProjects_Loaded;
            // The modulo keeps any non-negative tabNumber on a real tab: with 3 tabs, 4 selects
            // index 1.
            mainTab.SelectedIndex = tabNumber%mainTab.Items.Count;  // force default, on-line tab
            // Unsubscribed in RibbonWindow_Closing, and only once the close is accepted.
            ProjectLoader.Instance.UPnPcompleted += Instance_uPnPcompleted;
            new IPTextBoxFilters(textBoxIPA, textBoxIPB, textBoxIPC, textBoxIPD);
        }

        private void Instance_uPnPcompleted(int count)
        {
            // The event can come from the search thread, so the list update is queued onto the UI
            // thread; the count is forwarded as the object argument.
            Dispatcher.BeginInvoke(new System.Threading.ParameterizedThreadStart(internaluPnpCompleted), count);
        }

        private void internaluPnpCompleted(object oCount)
        {
            // Removes the "Searching" placeholder added by searchAgain_Click; WPF refuses to set
            // ItemsSource while Items holds direct content.
            installationsListView.Items.Clear();
            FoundInstallationsList = ProjectLoader.Instance.FoundInstallationsList();
            installationsListView.ItemsSource = FoundInstallationsList;
            // Re-enables the controls that searchAgain_Click disabled for the length of the
            // search.
            installationsListView.IsEnabled = true;
            searchAgain.IsEnabled = true;
        }


        /// <summary>
        /// Rebuilds both on-disk lists: the first entry for which IsTemplate is true is taken out
        /// and its ProjectsList becomes the template list, and the remaining projects are sorted by
        /// Name.
        /// </summary>
        private void RefreshProjectOnDiskList()
        {
            Projects projects = ProjectLoader.Instance.ProjectsOnDiskList();
            ProjectModel projectModelTemplate = null;
            foreach (ProjectModel p in projects)
            {
                if (p.IsTemplate())
                {
                    projectModelTemplate = p;
                    // The break right after Remove stops the foreach from enumerating the
                    // collection it just changed.
                    projects.Remove(p);
                    break; // only one Project template
                }
            }

            // New collections are created on each refresh, so each call rebinds both controls to
            // them.
            TemplatesOnDiskList = new Projects();
            ProjectsOnDiskList = new Projects();
            foreach (ProjectModel item in projects.OrderBy(p => p.Name))
            {
                ProjectsOnDiskList.Add(item);
            }
            if (projectModelTemplate != null)
            {
                foreach (ProjectModel item in projectModelTemplate.ProjectsList)
                {
                    TemplatesOnDiskList.Add(item);
                }
            }
            projectsOnDiskTreeView.ItemsSource = ProjectsOnDiskList;
            onDiskDrafts.ItemsSource = TemplatesOnDiskList;
            // Focus to provide scrolling capability using the keyboard
            onDiskDrafts.Focus();
        }


        /// <summary>
        /// Each list is loaded in its own try block, so a failure in one still lets the others
        /// fill; errors are only traced.
        /// </summary>
        private void ManageProjects_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                FoundInstallationsList = ProjectLoader.Instance.FoundInstallationsList();
                installationsListView.ItemsSource = FoundInstallationsList;
            }
            catch (Exception ex) 
            {
                Trace.Write("ManageProjects_Loaded:Instalations: " + ex.Message);
            }

            try
            {
                LastConnectionsList = new Projects();
                Projects lastConnections = ProjectLoader.Instance.LastConnectionsList();
                // Keeps one entry per ListDisplay, the one with the latest DateTime: two
                // connections with the same display text at 10:00 and 11:00 leave only the 11:00
                // one. Groups are never empty, so ElementAtOrDefault(0) always finds an element.
                IEnumerable<ProjectModel> res = lastConnections.GroupBy(lc => lc.ListDisplay)
                    .Select(g => new { Key = g.Key, Elements = g.OrderByDescending(p2 => p2.DateTime) })
                    .Select(model => model.Elements.ElementAtOrDefault(0));
                foreach (ProjectModel p in res)
                {
                    LastConnectionsList.Add(p);
                }
                // Only the first 30 entries are shown, while LastConnectionsList keeps them all.
                lastConnectionsListView.ItemsSource = LastConnectionsList.Take(30);
            }
            catch (Exception ex) 
            {
                Trace.Write("ManageProjects_Loaded:LastConnections: " + ex.Message);
            }

            try
            {
                RefreshProjectOnDiskList();
            }
            catch (Exception ex) 
            {
                Trace.Write("ManageProjects_Loaded:ProjectsOnDisk: " + ex.Message);
            }
        }

        private void RibbonWindow_Closing(object sender, CancelEventArgs e)
        {
            if (!CloseAtUserRequest())
            {
                // Cancelling the close keeps the window open and the UPnP subscription in place.
                e.Cancel = true;
            }
            else
            {
                ProjectLoader.Instance.UPnPcompleted -= Instance_uPnPcompleted;
            }
        }


        private void dockPanelIPValues_Error(object sender, ValidationErrorEventArgs e)
        {
        }

        private void anyTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // With a null sender none of gotFocus's branches match.
            gotFocus(null, e);
            if (sender is TextBox)
            {
                TextBox textBox = (TextBox)sender;
                textBox.SelectAll();
            }
            else if (sender is PasswordBox)
            {
                PasswordBox passwordBox = (PasswordBox)sender;
                passwordBox.SelectAll();
            }
            // Runs the IP check again with null event args, so focusing any text box recomputes
            // the run button from the current IP fields.
            textBoxIP_TextChanged(sender, null);
        }

        private void RibbonWindow_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Closing is all it takes to load; what happens next depends on the Status left by the
        /// last selection.
        /// </summary>
        private void Load()
        {
            CloseUnconditionally();
        }

        private void runBtn_Click(object sender, RoutedEventArgs e)
        {
            Load();
        }

        bool closeUnconditionally;
        /// <summary>
        /// If a project is already loaded, Status becomes close without asking; otherwise the exit
        /// confirmation decides, and declining returns false and keeps the window open.
        /// </summary>
        private bool CloseAtUserRequest()
        {
            if (closeUnconditionally == true)
            {
                return true;
            }

            bool closed = false;
            if (ProjectLoader.Instance.ProjectLoaded == true)
            {
                ProjectModel.Status = ProjectModel.EStatus.close;
                closed = true;
            }
            else
            {
                YesNo yesNo = new YesNo(YesNo.DialogMode.exit) { Owner = this };
                if (yesNo.ShowDialog() == true)
                {
                    ProjectModel.Status = ProjectModel.EStatus.exit;
                    closed = true;
                }
            }
            return closed;
        }

        private void CloseUnconditionally()
        {
            // The flag is set before Close so that the Closing handler's call to
            // CloseAtUserRequest returns true at once instead of asking again.
            closeUnconditionally = true;
            Close();
        }

        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            // Because CloseUnconditionally sets the flag, the user is asked at most once even
            // though Closing runs this check too.
            if (CloseAtUserRequest())
            {
                CloseUnconditionally();
            }
        }
        private void returnBtn_Click(object sender, RoutedEventArgs e)
        {
            ProjectModel.Status = ProjectModel.EStatus.search;
            CloseUnconditionally();
        }

        private void CreateNewProject()
        {
            // The dialog receives the shared ProjectModel; Status becomes create only when it
            // returns true.
            NewProject w = new NewProject(ProjectModel) { Owner = this };
            if (w.ShowDialog() == true)
            {
                ProjectModel.Status = ProjectModel.EStatus.create;
                CloseUnconditionally();
            }
        }

        private void installationsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ProjectModel p = installationsListView.SelectedItem as ProjectModel;
            if (p != null)
            {
                ProjectModel.Copy(p);
                ProjectModel.Status = ProjectModel.EStatus.loadFromInstallation;
                SetButtonRun(ProjectModel);
            }
        }

        private void lastConnectionsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ProjectModel p = lastConnectionsListView.SelectedItem as ProjectModel;
            if (p != null)
            {
                ProjectModel.Copy(p);
                ProjectModel.Status = ProjectModel.EStatus.loadFromLastConnections;
                SetButtonRun(ProjectModel);
            }
        }

        /// <summary>
        /// Null disables the button with the notChosen text. Otherwise the label is built from
        /// Status: connection sources show DisplayDir, disk sources Display, and a path source the
        /// file name, so C:\a\demo.hcp shows the load text plus "demo.hcp". Any other Status leaves
        /// the content null while the button stays enabled.
        /// </summary>
        private void SetButtonRun(ProjectModel p)
        {
            if (p == null)
            {
                runBtn.Content = ManageProjects_Res.notChosen;
                runBtn.IsEnabled = false;
            }
            else
            {
                // The delete-draft button is enabled only when the selection is a template.
                delDraftBtn.IsEnabled = p.IsTemplate();
                runBtn.IsEnabled = true;
                string s = null;
                switch (p.Status)
                {
                    case ProjectModel.EStatus.loadFromInstallation:
                    case ProjectModel.EStatus.loadFromLastConnections:
                    case ProjectModel.EStatus.loadFromIp:
                        s = ManageProjects_Res.connect + " " + p.DisplayDir;
                        break;
                    case ProjectModel.EStatus.loadFromDisc:
                    case ProjectModel.EStatus.loadFromDiscAlone:
                        s = ManageProjects_Res.load + " " + p.Display;
                        break;
                    case ProjectModel.EStatus.loadFromPath:
                        s = ManageProjects_Res.load + " " + Path.GetFileName(p.ImportPath);
                        break;
                }
                runBtn.Content = s;
               }
        }

        private void lostFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Whichever source gets focus clears the selections in the other lists, so only one source
        /// looks selected at a time.
        /// </summary>
        private void gotFocus(object sender, RoutedEventArgs e)
        {
            if (projectsOnDiskTreeView.Equals(sender))
            {
                onDiskDrafts.UnselectAll();
                installationsListView.UnselectAll();
                lastConnectionsListView.UnselectAll();
            }
            else if (installationsListView.Equals(sender))
            {
                onDiskDrafts.UnselectAll();
                projectsOnDiskTreeView.UnselectAll();
                lastConnectionsListView.UnselectAll();
            }
            else if (lastConnectionsListView.Equals(sender))
            {
                onDiskDrafts.UnselectAll();
                projectsOnDiskTreeView.UnselectAll();
                installationsListView.UnselectAll();
            }
            else if (onDiskDrafts.Equals(sender))
            {
                projectsOnDiskTreeView.UnselectAll();
                lastConnectionsListView.UnselectAll();
                installationsListView.UnselectAll();
            }
            else if (dockPanelIPValues.Equals(sender))
            {
                onDiskDrafts.UnselectAll();
                projectsOnDiskTreeView.UnselectAll();
                lastConnectionsListView.UnselectAll();
                installationsListView.UnselectAll();
            }
        }


        private void textBoxIP_TextChanged(object sender, TextChangedEventArgs e)
        {
            // A pick is valid only when all four boxes are non-empty, parse as integers and lie in
            // 0..255. "192","168","1","300" fails the range check and ends in SetButtonRun(null).
            if (textBoxIPA.Text != string.Empty && textBoxIPB.Text != string.Empty && textBoxIPC.Text != string.Empty && textBoxIPD.Text != string.Empty)
            {
                int ipA = 0, ipB = 0, ipC= 0, ipD = 0;
                if (int.TryParse(textBoxIPA.Text, out ipA) && int.TryParse(textBoxIPB.Text, out ipB) && int.TryParse(textBoxIPC.Text, out ipC) && int.TryParse(textBoxIPD.Text, out ipD))
                {
                    if (ipA >= 0 && ipA <= 255 && ipB >= 0 && ipB <= 255 && ipC >= 0 && ipC <= 255 && ipD >= 0 && ipD <= 255)
                    {
                        // The new model is built from the four text values and copied into the
                        // shared model.
                        ProjectModel.Copy(new ProjectModel(textBoxIPA.Text, textBoxIPB.Text, textBoxIPC.Text, textBoxIPD.Text));
                        SetButtonRun(ProjectModel);
                        return;
                    }
                }
            }
            SetButtonRun(null);
        }

        private void projectsOnDiskList_SelectionChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // A tree selection counts as a disk load.
            ProjectModel p = projectsOnDiskTreeView.SelectedValue as ProjectModel;
            if (p != null)
            {
                ProjectModel.Copy(p);
                ProjectModel.Status = ProjectModel.EStatus.loadFromDiscAlone;
                SetButtonRun(ProjectModel);
            }
        }

        private void projectsOnDiskTreeView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Load();
        }

        private void OnItemSelected(object sender, RoutedEventArgs e)
        {
            // Stores the element where the selection event started in the tree's Tag.
            projectsOnDiskTreeView.Tag = e.OriginalSource;
        }
        /// <summary>
        /// Reads the ProjectModel stored in the Tag of the MenuItem that started the event.
        /// </summary>
        private ProjectModel GetSelected(RoutedEventArgs e)
        {
            MenuItem menuItem = e.OriginalSource as MenuItem;
            return menuItem.Tag as ProjectModel;
        }
        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            ProjectModel p = GetSelected(e);
        }

        private void Open_Click(object sender, RoutedEventArgs e)
        {
            // Sets the same state as a tree selection, then closes at once to load.
            ProjectModel p = GetSelected(e);
            ProjectModel.Copy(p);
            ProjectModel.Status = ProjectModel.EStatus.loadFromDiscAlone;
            SetButtonRun(ProjectModel);
            Load();
        }

        private void NewTemplate_Click(object sender, RoutedEventArgs e)
        {
            ProjectModel p = GetSelected(e);
            CreateNewProject();
        }

        private void Rename_Click(object sender, RoutedEventArgs e)
        {
            ProjectModel p = GetSelected(e);
        }

        private void RibbonWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Half of the height above MinHeight is shared among the lists: with MinHeight 600 and
            // Height 800, interMiddle is 100, so each list gets 150+100=250 and the tree
            // 380+200=580.
            var interMiddle = (this.Height-this.MinHeight)/2;
            lastConnectionsListView.MaxHeight = this.MinHeight / 4 + interMiddle;
            installationsListView.MaxHeight = this.MinHeight / 4 + interMiddle;
            projectsOnDiskTreeView.MaxHeight = 380 + 2 * interMiddle;
        }

        private void RibbonWindow_StateChanged(object sender, EventArgs e)
        {
            // minimise the root window
            if (this.WindowState == WindowState.Minimized)
            {
                // Minimizing this window minimizes its owner as well.
                this.Owner.WindowState = WindowState.Minimized;
            }

        }

        /// <summary>
        /// Handles ListBox sources such as the drafts list; a pick there is treated as a disk load,
        /// like a tree selection.
        /// </summary>
        private void ProjectSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox listBox = (ListBox)sender;
            ProjectModel p = listBox.SelectedValue as ProjectModel;
            if (p != null)
            {
                ProjectModel.Copy(p);
                ProjectModel.Status = ProjectModel.EStatus.loadFromDiscAlone;
                SetButtonRun(ProjectModel);
            }
        }

        private void newDraftBtn_Click(object sender, RoutedEventArgs e)
        {
            CreateNewProject();
        }

        private void delDraftBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The file under the working directory is deleted only when the current model is a
                // template; any exception is swallowed, and the list is then not refreshed.
                if (ProjectModel.IsTemplate())
                {
                    File.Delete(Path.Combine(Properties.Settings.Default.WorkingDirectory, ProjectModel.Path));
                }
                RefreshProjectOnDiskList();
            }
            catch (Exception)
            {
            }
        }

        private void samplesBtn_Click(object sender, RoutedEventArgs e)
        {
            BrowseSamples w = new BrowseSamples() { Owner = this };
            // GetValueOrDefault(true) refreshes when the dialog returns true or null; only an
            // explicit false skips the refresh.
            if (w.ShowDialog().GetValueOrDefault(true)) // refresh list if new template imported
                RefreshProjectOnDiskList();
        }

        private void delServerBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Unlike delDraftBtn_Click, this deletes without an IsTemplate check.
                File.Delete(Path.Combine(Properties.Settings.Default.WorkingDirectory, ProjectModel.Path));
                RefreshProjectOnDiskList();
            }
            catch (Exception)
            {
            }
        }

        private void serverProjectsOnDisk_GotFocus(object sender, RoutedEventArgs e)
        {
            // Focus on the server-project list clears the selections in the other lists.
            onDiskDrafts.UnselectAll();
            lastConnectionsListView.UnselectAll();
            installationsListView.UnselectAll();
        }

        private void serverProjectsOnDisk_LostFocus(object sender, RoutedEventArgs e)
        {
            ((ListBox)sender).UnselectAll();
        }
        private void directoryBtn_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = ApplicationMainViewModel_Res.FilterVelviBexProjectFIles + " (*.hcp)|*.hcp|" + ApplicationMainViewModel_Res.FilterAllFiles + "|*.*";
            openFileDialog.DefaultExt = "hcp";
            openFileDialog.RestoreDirectory = true;
            if (openFileDialog.ShowDialog() == true)
            {
                // Replaces the shared model with one built from the chosen file, then marks it as
                // a path load.
                ProjectModel = ProjectLoader.CreateProjectModelFromPath(openFileDialog.FileName,true);
                // Shows the path root and file name, e.g. "C:\...\demo.hcp".
                selectedPath.Text = string.Format("{0}\\...\\{1}", Path.GetPathRoot(openFileDialog.FileName), Path.GetFileName(openFileDialog.FileName));
                ProjectModel.ImportPath = openFileDialog.FileName;
                ProjectModel.Status = ProjectModel.EStatus.loadFromPath;
                SetButtonRun(ProjectModel);
            }
        }

        private void searchAgain_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // ItemsSource is cleared first because Items cannot be edited while a source is
                // bound.
                installationsListView.ItemsSource = null;
                installationsListView.Items.Add(ManageProjects_Res.Searching);
                installationsListView.IsEnabled = false;
                searchAgain.IsEnabled = false;
                // The search runs off the UI thread; its result comes back through UPnPcompleted
                // to internaluPnpCompleted, which re-enables these controls.
                Thread t = new Thread(new ThreadStart(StartUPnPSearch));
                t.Start();
            }
            catch (Exception ex)
            {
                Trace.Write("ManageProjects_search again click: " + ex.Message);
            }
        }
        private void StartUPnPSearch()
        {
            // Runs on the worker thread started by searchAgain_Click.
            ProjectLoader.Instance.StartUpnPSearch();
        }

        /// <summary>
        /// Gives keyboard focus to the list under the mouse.
        /// </summary>
        private void ListView_MouseEnter(object sender, MouseEventArgs e)
        {
            ((UIElement)sender).Focus();
        }
    }
}
