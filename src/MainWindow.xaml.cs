/*
 * Runs a WPF window for managing SharePoint farm solutions in two sections. On load it reads the
 * local farm and fills the target list with every alternate access URL plus a "Deploy Globally"
 * entry. It also builds one checkbox row per farm solution, and the checked rows can be saved as
 * package files into a folder the user picks. Deploying copies the package path, target and
 * feature path into fields, then a BackgroundWorker runs DeployManager, which retracts, removes,
 * re-adds and redeploys the package by polling the farm's job state and can install a feature
 * folder afterwards. Text updates reach the results box through the Dispatcher, and the input
 * controls stay disabled until the worker completes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Threading;
using System.Threading;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint;
namespace ApplicationsCenter
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region "Private Global Declaration"
        /// <summary>
        /// Row under construction in Window_Loaded; each solution gets a fresh Grid assigned here
        /// just before it is appended to _items.
        /// </summary>
        Grid _solutionsGrid;
        /// <summary>
        /// Backing list for solutionsListBox.ItemsSource, so the list box items are these row
        /// grids, which is why CheckItem and GetItems can cast every item to Grid.
        /// </summary>
        List<Grid> _items;
        /// <summary>
        /// Initial IsChecked value given to every new row checkbox; nothing in this window sets it
        /// to true.
        /// </summary>
        bool _checked = false;
        /// <summary>
        /// Replaced by SPFarm.Local in Window_Loaded. Every farm call in export and deployment goes
        /// through this one object.
        /// </summary>
        SPFarm _farm;

        /// <summary>
        /// Mirrors featureCheckBox.IsChecked through its Checked and Unchecked handlers;
        /// DeployManager installs a feature only when this is exactly true, so null counts as off.
        /// </summary>
        Boolean? _featureFlag = false;
        /// <summary>
        /// _fileName, _url, _filePath and _featurePath are written by deployButton_Click before the
        /// worker starts and read by worker_DoWork on the worker thread.
        /// </summary>
        string _fileName = string.Empty;
        string _url = string.Empty;
        string _filePath = string.Empty;
        string _featurePath = string.Empty;
        Thread _uiThread = Thread.CurrentThread;
        /// <summary>
        /// True when the selected target contains "deploy globally"; it chooses the farm-wide
        /// branch of DeployManager and the wording of the start message.
        /// </summary>
        bool _globalFlag = false;

        /// <summary>
        /// One storyboard shared by both section buttons, so starting one fade first stops and
        /// empties whatever the other one started.
        /// </summary>
        Storyboard storyboard;
        #endregion

        #region "Constructor"
        public MainWindow()
        {
            InitializeComponent();
            _checked = false;
            _items = new List<Grid>();
            // Gives _farm a value before Window_Loaded assigns SPFarm.Local to it.
            _farm = new SPFarm();
            // The feature controls start hidden to match the unchecked featureCheckBox; its
            // Checked handler makes them visible.
            featureBrowseTextBox.Visibility = System.Windows.Visibility.Hidden;
            featureBrowserButton.Visibility = System.Windows.Visibility.Hidden;
            featureTextBlock.Visibility = System.Windows.Visibility.Hidden;
            storyboard = new Storyboard();
        } 
        #endregion


        /// <summary>
        /// Sets every CheckBox in every row to flag; the select-all and deselect-all buttons call
        /// it with true and false. The cast to Grid holds because the rows built in Window_Loaded
        /// are the only list items.
        /// </summary>
        private void CheckItem(Boolean flag)
        {
            foreach (Grid grid in solutionsListBox.Items)
            {
                foreach (Object child in grid.Children)
                {
                    if (child is CheckBox)
                        ((CheckBox)child).IsChecked = flag;
                }
            }
        }

        /// <summary>
        /// Collects the solution names of checked rows. Inside a row, a CheckBox sets flag to 1 and
        /// records its state; the next TextBlock is then read and flag drops to 0, so only the name
        /// column is taken and the status column after it is skipped. Example: children [checked
        /// box, "sample.wsp", "Deployed"] yield "sample.wsp", while the same row unchecked yields
        /// nothing. A name equal to "deployed" or "not deployed", ignoring case, is never returned.
        /// </summary>
        private List<string> GetItems()
        {
            List<string> items = new List<string>();
            int flag = 0;
            Boolean isChecked = false;
            string result = string.Empty;
            foreach (Grid grid in solutionsListBox.Items)
            {
                // Reset for each row so one row's checkbox state never carries into the next row.
                flag = 0;
                isChecked = false;
                result = string.Empty;
                foreach (Object child in grid.Children)
                {
                    if (child is CheckBox)
                    {
                        flag = 1;
                        isChecked = ((CheckBox)child).IsChecked.Value;
                    }

                    if (flag == 1)
                    {
                        if (child is TextBlock)
                        {
                            if (((TextBlock)child).Text.Length > 0)
                            {
                                result = ((TextBlock)child).Text;
                                if (isChecked)
                                {
                                    if (!(result.ToLower() == "deployed") && !(result.ToLower() == "not deployed"))
                                        items.Add(result);
                                }
                                    
                                
                            }
                            // Dropped after the first TextBlock whether or not its text was empty,
                            // so a row with an empty name contributes nothing.
                            flag = 0;
                        }
                    }

                }
            }
            return items;
        }
        #region "Window Controls Methods"
        /// <summary>
        /// Fills the help text, the deployment targets and the solution rows once the window has
        /// loaded.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            aboutTextBlock.Text = "In order for the application to work properly please make sure that : " + Environment.NewLine +
                                  "1- You're an administrator." + Environment.NewLine +
                                  "2- You're an administrator of the farm where you're deploying the solution." + Environment.NewLine +
                                  "3- You're a database administrator where the farm database exists." + Environment.NewLine +
                                  "4- The url you're using exists." + Environment.NewLine +
                                  "5- If you're deploying a solution as a feature make sure that your feature has the attribute AlwaysForceInstall='TRUE'." + Environment.NewLine +
                                  "\tEx: <Feature AlwaysForceInstall='TRUE'>" + Environment.NewLine + Environment.NewLine +
                                  "Go to local services and make sure these services are started: " + Environment.NewLine +
                                  "1- SharePoint 2010 Administration " + Environment.NewLine + "2- SharePoint 2010 Timer " + Environment.NewLine + "3- SQL Server " + Environment.NewLine + "4- SQL Server Agent " + Environment.NewLine + Environment.NewLine + Environment.NewLine +
                                  "*Tested on Sharepoint 2010*";
            // Everything below depends on this farm object; when it is null, the target list ends
            // up holding only the global entry and no solution rows are built.
            _farm = SPFarm.Local;

            if (_farm != null)
            {
                // Each alternate access URL becomes one target entry, stored as an absolute URI
                // string that DeployManager later opens with SPSite.
                foreach (SPAlternateUrlCollection alternateUrlCollection in _farm.AlternateUrlCollections)
                {
                    foreach (SPAlternateUrl url in alternateUrlCollection)
                    {
                        urlsComboBox.Items.Add(url.Uri.AbsoluteUri);
                    }
                }
            }
            // Added last and regardless of the farm; choosing it sets _globalFlag through
            // urlsComboBox_SelectionChanged, which matches on the lowercased text.
            urlsComboBox.Items.Add("Deploy Globally");
             try
            {
                if (_farm != null)
                {
                    SPSolutionCollection solutionCollection = _farm.Solutions;
                    if (solutionCollection.Count > 0)
                    {
                        foreach(SPSolution solution in solutionCollection)
                        {



                            // Builds one single-row, three-column grid per solution: checkbox,
                            // name and deployment status, added in that child order, which
                            // GetItems depends on.
                            CheckBox exportCheckbox = new CheckBox();
                            _solutionsGrid = new Grid();

                            TextBlock nameField = new TextBlock();
                            TextBlock deployField = new TextBlock();

                            ColumnDefinition col1 = new ColumnDefinition();
                            // Fixed widths of 23, 375 and 94 units for the checkbox, name and
                            // status columns.
                            col1.Width = new GridLength(23);
                            _solutionsGrid.ColumnDefinitions.Add(col1);

                            ColumnDefinition col2 = new ColumnDefinition();
                            col2.Width = new GridLength(375);
                            _solutionsGrid.ColumnDefinitions.Add(col2);

                            ColumnDefinition col3 = new ColumnDefinition();
                            col3.Width = new GridLength(94);
                            _solutionsGrid.ColumnDefinitions.Add(col3);

                            RowDefinition row1 = new RowDefinition();
                            row1.Height = GridLength.Auto;
                            _solutionsGrid.RowDefinitions.Add(row1);

                            // Every new row starts with the shared _checked state, so the list
                            // opens with all rows unchecked.
                            exportCheckbox.IsChecked = _checked;
                            exportCheckbox.IsEnabled = true;
                            exportCheckbox.HorizontalAlignment = this.HorizontalAlignment;
                            nameField.Text = solution.DisplayName;

                            exportCheckbox.Margin = new Thickness(0, 2, 10, 0);
                            deployField.Margin = new Thickness(0, 0, 0, 0);
                            nameField.Margin = new Thickness(0, 0, 0, 0);
 

                            _solutionsGrid.Children.Add(exportCheckbox);
                            Grid.SetColumn(exportCheckbox, 0);
                            Grid.SetRow(exportCheckbox, 0);

                            string deployedStr = string.Empty;
                            // The status text is "Deployed" or "Not Deployed" from
                            // SPSolution.Deployed, the two values that GetItems refuses to treat
                            // as names.
                            if (solution.Deployed)
                            {
                                deployedStr = "Deployed";
                            }
                            else
                            {
                                deployedStr = "Not Deployed";
                            }

                            deployField.Text = deployedStr;

                            // The DisplayName set above is overwritten here, so the row shows
                            // Name, the key that exportButton_Click passes back to the farm's
                            // Solutions indexer.
                            nameField.Text = solution.Name;
                            _solutionsGrid.Children.Add(nameField);
                            Grid.SetColumn(nameField, 1);
                            Grid.SetRow(nameField, 0);

                            _solutionsGrid.Children.Add(deployField);
                            Grid.SetColumn(deployField, 2);
                            Grid.SetRow(deployField, 0);

                            // ItemsSource is reassigned and refreshed after every row because
                            // appending to a plain List<Grid> sends the list box no change notice.
                            _items.Add(_solutionsGrid);
                            solutionsListBox.ItemsSource = _items;
                            solutionsListBox.Items.Refresh();
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // A failure while reading solutions stops row building at that point and is shown
                // in a dialog; rows already added stay in the list.
                System.Windows.Forms.MessageBox.Show(ex.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }

            
             
        }

        /// <summary>
        /// Saves the stored package of every checked solution into a folder the user picks, or
        /// explains in a dialog why nothing was saved.
        /// </summary>
        private void exportButton_Click(object sender, RoutedEventArgs e)
        {
            if (_farm != null)
            {
                // Read once only to decide whether to show the folder dialog; the loop below reads
                // the rows again.
                List<string> items = GetItems();
                if (items.Count > 0)
                {
                    System.Windows.Forms.FolderBrowserDialog folderDialog = new System.Windows.Forms.FolderBrowserDialog();
                    folderDialog.ShowDialog();

                    // A cancelled folder dialog leaves SelectedPath empty and lands in the error
                    // branch.
                    if (folderDialog.SelectedPath != null && folderDialog.SelectedPath.Length > 0)
                    {
                        foreach (string item in GetItems())
                        {
                            // The checked name is the Solutions key; SaveAs writes the package
                            // under the solution's Name, e.g. folder C:\Exports and name
                            // sample.wsp give C:\Exports\sample.wsp.
                            SPPersistedFile solutionFile = _farm.Solutions[item].SolutionFile;
                            DirectoryInfo directoryInfo = new DirectoryInfo(folderDialog.SelectedPath);
                            // Creates the chosen folder when it does not exist before any file is
                            // written into it.
                            if (!directoryInfo.Exists)
                            {
                                directoryInfo.Create();
                            }
                            solutionFile.SaveAs(folderDialog.SelectedPath + "\\" + _farm.Solutions[item].Name);
                        }
                        System.Windows.Forms.MessageBox.Show("Solutions exported successfully to " + folderDialog.SelectedPath, "Success", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show("Please choose a valid path", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    }
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("No solutions to export", "Warning", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                }
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("We couldn't find any farm. Please verify that you're logged as a local administrator, a farm administrator and that you're farm database administrator", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        private void selectAllButton_Click(object sender, RoutedEventArgs e)
        {
            CheckItem(true);
        }

        private void deSelectAllButton_Click(object sender, RoutedEventArgs e)
        {
            CheckItem(false);
        }
        #endregion


        /// <summary>
        /// Appends the reported state as a new line in the results box, marshalled onto the UI
        /// thread through the Dispatcher.
        /// </summary>
        private void worker_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            this.Dispatcher.Invoke(new Action(() => resultTextBox.Text = resultTextBox.Text + Environment.NewLine + e.UserState.ToString()));
        }

        /// <summary>
        /// Runs on the worker thread. It sets _globalFlag from the target text again, then calls
        /// DeployManager with the values deployButton_Click captured; DeployManager shows its own
        /// failures in dialogs.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        { 
            if (_url.ToLower().Contains("deploy globally"))
            {
                _globalFlag = true;
            }
            DeployManager(_fileName, _url, _filePath, _featurePath);
            
            
        }

        /// <summary>
        /// Re-enables the inputs that deployButton_Click disabled, whatever the outcome of the run.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            featureBrowseTextBox.IsEnabled = true;
            featureBrowserButton.IsEnabled = true;
            urlsComboBox.IsEnabled = true;
            fileBrowserButton.IsEnabled = true;
            fileBrowseTextBox.IsEnabled = true;
            featureCheckBox.IsEnabled = true;
            deployButton.IsEnabled = true;
        }

        /// <summary>
        /// Replaces and redeploys a package, farm-wide when _globalFlag is set, otherwise to the
        /// one web application behind the webApplication URL. Both branches keep the same order:
        /// retract, remove, wait three seconds, add filePath, wait three seconds, deploy once no
        /// job is pending, poll until the deployment is confirmed and then, if requested, install
        /// the feature. fileName must be the package file name because it keys the farm's Solutions
        /// collection at every step. Farm calls run on the calling thread; only the text updates go
        /// through the Dispatcher.
        /// </summary>
        public void DeployManager(string fileName, string webApplication, string filePath, string featurePath)
        {
            if (_globalFlag)
            {
                try
                {
                    bool deployed = false;
                    // A true result skips the whole redeploy. That happens when a job is already
                    // pending for the solution, so no retraction was tried, or the retraction failed.
                    if (!RetractSolution(fileName))
                    {
                        // RemoveSolution returns only once the farm no longer finds the name, so
                        // the Add below does not meet the old package.
                        RemoveSolution(fileName);
                        Thread.Sleep(3000);
                        // Adds the package from its full path; the lookups below then find it by
                        // fileName, the last segment of that same path.
                        _farm.Solutions.Add(filePath);
                        Thread.Sleep(3000);
                        this.Dispatcher.Invoke(new Action(() => resultTextBox.Text = resultTextBox.Text + Environment.NewLine + "Deploying solution"));
                        bool deployStarted = false;
                        // Checks once a second until no job is pending, then schedules the
                        // farm-wide deployment at the current time; the flag ends the loop after
                        // the single Deploy call.
                        while (!deployStarted)
                        {
                            System.Threading.Thread.Sleep(1000);
                            if (!_farm.Solutions[fileName].JobExists)
                            {
                                _farm.Solutions[fileName].Deploy(DateTime.Now, true, true);
                                deployStarted = true;
                            }

                        }
                        // Polls once a second. Deployed is only read while no job is pending for
                        // the solution. If the job has ended without deploying it, the run fails.
                        while (!deployed)
                        {
                            System.Threading.Thread.Sleep(1000);
                            if (!_farm.Solutions[fileName].JobExists)
                            {
                                deployed = _farm.Solutions[fileName].Deployed;
                                if (!deployed)
                                {
                                    throw new InvalidOperationException("Solution deployment failed");
                                }
                            }
                        }
                        this.Dispatcher.Invoke(new Action(() => resultTextBox.Text = resultTextBox.Text + Environment.NewLine + "Solution is deployed"));
                        if (_featureFlag == true)
                        {
                            if (featurePath.Length > 0)
                            {
                                try
                                {
                                    // featurePath points at a manifest inside its feature folder.
                                    // That whole folder is copied into the SharePoint 14 FEATURES
                                    // directory under the same folder name and then registered by
                                    // the relative path folder\file together with the new
                                    // solution's id. Example: D:\Src\MyFeature\Feature.xml copies
                                    // D:\Src\MyFeature to FEATURES\MyFeature and registers
                                    // MyFeature\Feature.xml.
                                    FileInfo fileInfo = new System.IO.FileInfo(featurePath);
                                    DirectoryInfo directoryInfo = new System.IO.DirectoryInfo(@"C:\Program Files\Common Files\Microsoft Shared\Web Server Extensions\14\TEMPLATE\FEATURES\" + fileInfo.Directory.Name);
                                    if (directoryInfo.Exists)
                                    {
                                        // A recursive delete, so the copy below starts without
                                        // files left over from an earlier copy of that folder.
                                        directoryInfo.Delete(true);
                                    }
                                    //CopyFile
                                    DirectorCopyClass.DirectoryCopy(fileInfo.DirectoryName, @"C:\Program Files\Common Files\Microsoft Shared\Web Server Extensions\14\TEMPLATE\FEATURES\" + fileInfo.Directory.Name, true);
                                    // Registers the definition at farm level, where the web
                                    // application branch registers it through the site.
                                    _farm.FeatureDefinitions.Add(fileInfo.Directory.Name + "\\" + fileInfo.Name, _farm.Solutions[fileName].SolutionId, true);
                                }
                                catch (Exception ex)
                                {
                                    // A feature failure is reported on its own and does not undo
                                    // the deployment that already succeeded.
                                    System.Windows.Forms.MessageBox.Show(ex.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Catches failures of the retraction check, removal, add and deploy steps,
                    // including the exception thrown by the polling loop above.
                    System.Windows.Forms.MessageBox.Show(ex.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                }

            }
            else
            {
                // Declared outside the try so the finally block can dispose whichever of the two
                // was opened.
                SPSite site = null;
                SPWeb web = null;
                try
                {
                    bool deployed = false;
                    string webAppName = string.Empty;
                    Collection<SPWebApplication> webApplicationCol = new Collection<SPWebApplication>();
                    // SPSite resolves the selected URL to its site collection, whose web
                    // application becomes the one entry in webApplicationCol, the only deployment
                    // target in this branch.
                    site = new SPSite(webApplication);
                    web = site.OpenWeb();
                    SPWebApplication spWebApplication = web.Site.WebApplication;
                    webApplicationCol.Add(spWebApplication);
                    // Same rule as the farm-wide branch, but the retraction is limited to this web
                    // application.
                    if (!RetractSolution(fileName, spWebApplication))
                    {
                        RemoveSolution(fileName);
                        Thread.Sleep(3000);
                        _farm.Solutions.Add(filePath);
                        Thread.Sleep(3000);
                        this.Dispatcher.Invoke(new Action(() => resultTextBox.Text = resultTextBox.Text + Environment.NewLine + "Deploying solution"));
                        bool deployStarted = false;
                        // Schedules the deployment to the collection holding only this web
                        // application as soon as no job is pending; the flag ends the loop after
                        // that one Deploy call.
                        while (!deployStarted)
                        {
                            if (!_farm.Solutions[fileName].JobExists)
                            {
                                _farm.Solutions[fileName].Deploy(DateTime.Now, true, webApplicationCol, true);
                                deployStarted = true;
                            }

                        }
                        while (!deployed)
                        {
                            System.Threading.Thread.Sleep(1000);
                            if (!_farm.Solutions[fileName].JobExists)
                            {
                                // Only this web application counts. If the job has ended
                                // without deploying it there, the run fails.
                                deployed = _farm.Solutions[fileName].DeployedWebApplications.Contains(spWebApplication);
                                if (!deployed)
                                {
                                    throw new InvalidOperationException("Solution deployment failed");
                                }
                            }
                        }
                        this.Dispatcher.Invoke(new Action(() => resultTextBox.Text = resultTextBox.Text + Environment.NewLine + "Solution is deployed"));
                        if (_featureFlag == true)
                        {
                            if (featurePath.Length > 0)
                            {
                                try
                                {
                                    FileInfo fileInfo = new System.IO.FileInfo(featurePath);
                                    DirectoryInfo directoryInfo = new System.IO.DirectoryInfo(@"C:\Program Files\Common Files\Microsoft Shared\Web Server Extensions\14\TEMPLATE\FEATURES\" + fileInfo.Directory.Name);
                                    if (directoryInfo.Exists)
                                    {
                                        directoryInfo.Delete(true);
                                    }
                                    //CopyFile
                                    DirectorCopyClass.DirectoryCopy(fileInfo.DirectoryName, @"C:\Program Files\Common Files\Microsoft Shared\Web Server Extensions\14\TEMPLATE\FEATURES\" + fileInfo.Directory.Name, true);
                                    // Registers the definition through the site rather than the
                                    // farm, with the same relative path and solution id as the
                                    // farm-wide branch.
                                    site.FeatureDefinitions.Add(fileInfo.Directory.Name + "\\" + fileInfo.Name, _farm.Solutions[fileName].SolutionId, true);
                                }
                                catch (Exception ex)
                                {
                                    System.Windows.Forms.MessageBox.Show(ex.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Covers the site lookup as well as every deployment step; the finally block
                    // below still runs after this dialog.
                    System.Windows.Forms.MessageBox.Show(ex.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                }
                finally
                {
                    // The web and the site hold unmanaged SharePoint resources.
                    if (web != null)
                        web.Dispose();
                    if (site != null)
                        site.Dispose();
                }

            }
        }

       /// <summary>
       /// Retracts the solution from one web application and waits until that application leaves
       /// DeployedWebApplications. It returns false when the solution is absent or the retraction
       /// finished. It returns true when a job was already pending or the retraction failed.
       /// </summary>
       private bool RetractSolution(string fileName, SPWebApplication spWebApplication)
        {
            // Starts as the current deployment state for this web application; it serves both as
            // the wait condition and as the return value.
            bool flag = false;
            Collection<SPWebApplication> webApplicationCol = new Collection<SPWebApplication>();
            webApplicationCol.Add(spWebApplication);
            if (SolutionExists(fileName))
            {
                try
                {
                    flag = _farm.Solutions[fileName].DeployedWebApplications.Contains(spWebApplication);
                    if (!_farm.Solutions[fileName].JobExists)
                    {
                        if (flag)
                        {
                            // Retracts only from this web application, scheduled at the current
                            // time.
                            _farm.Solutions[fileName].Retract(DateTime.Now, webApplicationCol);
                            this.Dispatcher.Invoke(new Action(() => resultTextBox.Text = resultTextBox.Text + Environment.NewLine + "Retracting existing solution"));

                        }
                        // Waits only while the solution was deployed to this web application.
                        // Polls once a second. If the job has ended with it still deployed
                        // there, the retraction failed.
                        while (flag)
                        {
                            System.Threading.Thread.Sleep(1000);
                            flag = _farm.Solutions[fileName].DeployedWebApplications.Contains(spWebApplication);
                            if (flag && !_farm.Solutions[fileName].JobExists)
                            {
                                throw new InvalidOperationException("Solution retraction failed");
                            }
                        }
                    }
                    else
                    {
                        // Set to true so that DeployManager skips the whole redeploy.
                        flag = true;
                        System.Windows.Forms.MessageBox.Show("Solution deployment is aborted because there's another job currently running", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                        this.Dispatcher.Invoke(new Action(() => resultTextBox.Text = resultTextBox.Text + Environment.NewLine + "Aborted..."));
                    }

                }
                catch(InvalidOperationException ex)
                {
                    // The retraction failure thrown above arrives here with flag still true, so
                    // the caller skips the redeploy as well.
                    System.Windows.Forms.MessageBox.Show(ex.Message, "Warning", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                }
                catch (Exception ex)
                {
                    // Other errors leave flag as it was, e.g. an error while reading the
                    // deployment state leaves it false, and the caller then goes on to remove the
                    // solution.
                    System.Windows.Forms.MessageBox.Show(ex.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                }
            }
            return flag;
        }

       /// <summary>
       /// Farm-wide counterpart of the overload above: it reads SPSolution.Deployed instead of one
       /// web application's membership and retracts everywhere, polling once a second. It returns
       /// false when the solution is absent, was not deployed or was retracted, and true when a job
       /// was pending or the retraction failed.
       /// </summary>
       private bool RetractSolution(string fileName)
       {
           bool flag = false;
           if (SolutionExists(fileName))
           {
               try
               {
                   flag = _farm.Solutions[fileName].Deployed;
                   if (!_farm.Solutions[fileName].JobExists)
                   {
                       if (flag)
                       {
                           // Retracts from every location at the current time; the loop below
                           // waits until Deployed turns false.
                           _farm.Solutions[fileName].Retract(DateTime.Now);
                           this.Dispatcher.Invoke(new Action(() => resultTextBox.Text = resultTextBox.Text + Environment.NewLine + "Retracting existing solution"));

                       }
                       while (flag)
                       {
                           System.Threading.Thread.Sleep(1000);
                           flag = _farm.Solutions[fileName].Deployed;
                           if (flag && !_farm.Solutions[fileName].JobExists)
                           {
                               throw new InvalidOperationException("Solution retraction failed");
                           }
                       }
                   }
                   else
                   {
                       flag = true;
                       System.Windows.Forms.MessageBox.Show("Solution deployment is aborted because there's another job currently running", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                       this.Dispatcher.Invoke(new Action(() => resultTextBox.Text = resultTextBox.Text + Environment.NewLine + "Aborted..."));
                   }

               }
               catch (InvalidOperationException ex)
               {
                   System.Windows.Forms.MessageBox.Show(ex.Message, "Warning", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
               }
               catch (Exception ex)
               {
                   System.Windows.Forms.MessageBox.Show(ex.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
               }
           }
           return flag;
       }

        /// <summary>
        /// Deletes the solution from the farm store and then waits until a lookup by name throws,
        /// taking the exception as proof that the removal is visible. Does nothing when
        /// SolutionExists returns false.
        /// </summary>
        private void RemoveSolution(string fileName)
        {
            string tempSolutionName = string.Empty;
            if (SolutionExists(fileName))
            {
                this.Dispatcher.Invoke(new Action(() => resultTextBox.Text = resultTextBox.Text + Environment.NewLine + "Removing solution"));
                _farm.Solutions[fileName].Delete();
                while (true)
                {
                    try
                    {
                        // The assignment only forces the lookup; the exception, not the value
                        // read, is what ends the loop.
                        tempSolutionName = _farm.Solutions[fileName].Name;
                    }
                    catch (Exception)
                    {
                        this.Dispatcher.Invoke(new Action(() => resultTextBox.Text = resultTextBox.Text + Environment.NewLine + "Solution is removed"));
                        break;
                    }
                    
                }//end of while

            }
        }

        /// <summary>
        /// True only when the farm returns a solution whose Name equals the lowercased fileName,
        /// e.g. Sample.WSP matches a stored name sample.wsp but not Sample.wsp. A lookup that
        /// throws counts as absent.
        /// </summary>
        private bool SolutionExists(string fileName)
        {
                try
                {
                    string solutionName = _farm.Solutions[fileName].Name;
                    if (solutionName == fileName.ToLower())
                    {

                        return true;


                    }
                }
                catch (Exception) { return false; }
                return false;
        }


        /// <summary>
        /// Puts the chosen path into the package text box, with .wsp files listed first. A
        /// cancelled dialog leaves FileName empty, which clears the box.
        /// </summary>
        private void fileBrowserButton_Click(object sender, RoutedEventArgs e)
        {
            
            System.Windows.Forms.OpenFileDialog fileDialog = new System.Windows.Forms.OpenFileDialog();
            fileDialog.Filter = "Sharepoint Project(.wsp)|*.wsp|All Files (*.*)|*.*";
            fileDialog.FilterIndex = 1;
            fileDialog.ShowDialog();
            fileBrowseTextBox.Text = fileDialog.FileName;
        }

        /// <summary>
        /// Same as the package picker but for feature manifests, offering .xml files first; the
        /// chosen path becomes the featurePath used by DeployManager.
        /// </summary>
        private void featureBrowserButton_Click(object sender, RoutedEventArgs e)
        {
           
            System.Windows.Forms.OpenFileDialog fileDialog = new System.Windows.Forms.OpenFileDialog();
            fileDialog.Filter = "Feature(.xml)|*.xml|All Files (*.*)|*.*";
            fileDialog.FilterIndex = 1;
            fileDialog.ShowDialog();
            featureBrowseTextBox.Text = fileDialog.FileName;
        }

        /// <summary>
        /// Checks the inputs, copies them into fields for worker_DoWork, writes the start message,
        /// starts a BackgroundWorker and disables the inputs until worker_RunWorkerCompleted. It
        /// needs a selected target, a non-blank package path containing a backslash and, when the
        /// feature checkbox is checked, a non-blank feature path.
        /// </summary>
        private void deployButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (urlsComboBox.SelectedValue != null)
                {
                    if (fileBrowseTextBox.Text.Trim().Length > 0)
                    {

                        // Only paths with a backslash go on; a path without one starts nothing and
                        // shows no message.
                        if (fileBrowseTextBox.Text.Contains('\\'))
                        {
                            BackgroundWorker worker = new BackgroundWorker();
                            string[] fileNames = fileBrowseTextBox.Text.Split('\\');
                            // The last path segment becomes the solution key, e.g.
                            // C:\Packages\Sample.wsp gives Sample.wsp.
                            _fileName = fileNames[fileNames.Length - 1];
                            _url = urlsComboBox.SelectedValue.ToString();
                            _filePath = fileBrowseTextBox.Text;
                            _featurePath = featureBrowseTextBox.Text;
                            if (featureCheckBox.IsChecked == true)
                            {
                                if (featureBrowseTextBox.Text.Trim().Length > 0)
                                {
                                    // _globalFlag already reflects the chosen target, set by
                                    // urlsComboBox_SelectionChanged.
                                    if (_globalFlag)
                                    {
                                        resultTextBox.Text = "Attempting to deploy " + _fileName + " Globally " + Environment.NewLine;
                                    }
                                    else
                                    {
                                        resultTextBox.Text = "Attempting to deploy " + _fileName + " to web application " + urlsComboBox.SelectedValue.ToString() + Environment.NewLine;
                                    }
                                    worker.DoWork += new DoWorkEventHandler(worker_DoWork);
                                    worker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
                                    worker.WorkerReportsProgress = true;
                                    worker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(worker_ProgressChanged);
                                    // The fields above are written before this call, so the worker
                                    // reads the current inputs; the controls are disabled straight
                                    // after it.
                                    worker.RunWorkerAsync();

                                    featureBrowseTextBox.IsEnabled = false;
                                    featureBrowserButton.IsEnabled = false;
                                    urlsComboBox.IsEnabled = false;
                                    fileBrowserButton.IsEnabled = false;
                                    fileBrowseTextBox.IsEnabled = false;
                                    featureCheckBox.IsEnabled = false;
                                    deployButton.IsEnabled = false;
                                }
                                else
                                {
                                    MessageBox.Show("Please enter a valid feature path");
                                }
                            }
                            else
                            {
                                // Without a feature the worker starts the same way, and
                                // DeployManager skips the feature step because _featureFlag is not
                                // true.
                                if (_globalFlag)
                                {
                                    resultTextBox.Text = "Attempting to deploy " + _fileName + " Globally " + Environment.NewLine;
                                }
                                else
                                {
                                    resultTextBox.Text = "Attempting to deploy " + _fileName + " to web application " + urlsComboBox.SelectedValue.ToString() + Environment.NewLine;
                                }
                                worker.DoWork += new DoWorkEventHandler(worker_DoWork);
                                worker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
                                worker.WorkerReportsProgress = true;
                                worker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(worker_ProgressChanged);
                                worker.RunWorkerAsync();

                                featureBrowseTextBox.IsEnabled = false;
                                featureBrowserButton.IsEnabled = false;
                                urlsComboBox.IsEnabled = false;
                                fileBrowserButton.IsEnabled = false;
                                fileBrowseTextBox.IsEnabled = false;
                                featureCheckBox.IsEnabled = false;
                                deployButton.IsEnabled = false;
                            }
                        }
                    }
                    else
                    {
                       MessageBox.Show("Please enter a valid file path");
                    }
                }
                else
                {
                    System.Windows.MessageBox.Show("Please choose your web application");
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
            
        }

        /// <summary>
        /// Keeps _featureFlag in step with the checkbox and shows the feature path controls.
        /// </summary>
        private void featureCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            _featureFlag = featureCheckBox.IsChecked;
            featureBrowseTextBox.Visibility = System.Windows.Visibility.Visible;
            featureBrowserButton.Visibility = System.Windows.Visibility.Visible;
            featureTextBlock.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Clears _featureFlag through the checkbox state and hides the feature path controls
        /// again.
        /// </summary>
        private void featureCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            _featureFlag = featureCheckBox.IsChecked;
            featureBrowseTextBox.Visibility = System.Windows.Visibility.Hidden;
            featureBrowserButton.Visibility = System.Windows.Visibility.Hidden;
            featureTextBlock.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Any target whose text contains "deploy globally", in any letter case, switches
        /// deployments to the farm-wide branch; every other choice resets the flag.
        /// </summary>
        private void urlsComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (urlsComboBox.SelectedValue.ToString().ToLower().Contains("deploy globally"))
            {
                _globalFlag = true;
            }
            else
            {
                _globalFlag = false;
            }
        }



        /// <summary>
        /// Shows the deployment section, hides the importing one and fades the deployment border
        /// from opacity 0 to 1 over two seconds.
        /// </summary>
        private void deploymentSectionButton_Click(object sender, RoutedEventArgs e)
        {


            aboutTextBlock.Visibility = Visibility.Hidden;
            // Stops and clears the running fade on the shared storyboard before another one starts.
            storyboard.Stop(this);
            storyboard.Children.Clear();
            TimeSpan duration = new TimeSpan(0, 0, 2);
            DoubleAnimation Animation = new DoubleAnimation();
            Animation.From = 0.0;
            Animation.To = 1.0;
            Animation.Duration = new Duration(duration);

            deploymentToolGrid.Visibility = Visibility.Visible;
            importingToolGrid.Visibility = Visibility.Hidden;
            deploymentOuterBorder.Visibility = Visibility.Visible;
            importingOuterBorder.Visibility = Visibility.Hidden;

            titleTextBlock.Text = "Deployment Tool";
            titleShadowTextBlock.Text = "Deployment Tool";

            // The animation targets the border by name, resolved in this window's name scope
            // because Begin is given this.
            Storyboard.SetTargetName(Animation, deploymentOuterBorder.Name);
            Storyboard.SetTargetProperty(Animation, new PropertyPath(Border.OpacityProperty));
            
            storyboard.Children.Add(Animation);
            Animation.AutoReverse = false;
            storyboard.AutoReverse = false;
            storyboard.Begin(this);
        }

        /// <summary>
        /// Mirror of the deployment button: shows the importing section and fades its border in
        /// over the same two seconds on the shared storyboard.
        /// </summary>
        private void importingSectionButton_Click(object sender, RoutedEventArgs e)
        {
            aboutTextBlock.Visibility = Visibility.Hidden;
            storyboard.Stop(this);
            storyboard.Children.Clear();
            TimeSpan duration = new TimeSpan(0, 0, 2);
            DoubleAnimation Animation = new DoubleAnimation();
            Animation.From = 0.0;
            Animation.To = 1.0;
            Animation.Duration = new Duration(duration);

            deploymentToolGrid.Visibility = Visibility.Hidden;
            importingToolGrid.Visibility = Visibility.Visible;
            deploymentOuterBorder.Visibility = Visibility.Hidden;
            importingOuterBorder.Visibility = Visibility.Visible;

            titleTextBlock.Text = "Importing Solution Tool";
            titleShadowTextBlock.Text = "Importing Solution Tool";

            Storyboard.SetTargetName(Animation, importingOuterBorder.Name);
            Storyboard.SetTargetProperty(Animation, new PropertyPath(Border.OpacityProperty));
            storyboard.Children.Add(Animation);
            storyboard.AutoReverse = false;
            storyboard.Begin(this);
        }

        /// <summary>
        /// Shows a hand cursor while the pointer is over the section button; OverrideCursor applies
        /// to the whole application until MouseLeave restores the arrow.
        /// </summary>
        private void deploymentSectionButton_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            e.MouseDevice.OverrideCursor = System.Windows.Input.Cursors.Hand;
        }

        private void deploymentSectionButton_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            e.MouseDevice.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Opens the About window modally, so this window waits until it is closed.
        /// </summary>
        private void aboutButton_Click(object sender, RoutedEventArgs e)
        {
            About about = new About();
            about.ShowDialog();
        }

    }
}
