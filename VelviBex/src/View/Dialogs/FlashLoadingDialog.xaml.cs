/*
 * Loads a project from the board in five steps. The Start button runs step 1 on a new worker
 * thread. Each step's thread hands a StepExecutionStatus back to the UI thread through the
 * dispatcher. There the matching finished handler swaps the step's progress bar for an icon and
 * either starts the next step's thread or shows the error panel. The iWorkFinished flag is false
 * from Start until an error or success ends the run, and while it is false the window refuses to
 * close. Step 5 runs only when remote control is enabled and its checkbox is ticked.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Threading;
using System.Windows.Media;
using VelviBex.Model.BrinotiaFileSystem;
using System.Windows.Input;

namespace VelviBex.View.Dialogs
{
    /// <summary>
    /// Interaction logic for FlashLoadingDialog.xaml
    /// </summary>
    public partial class FlashLoadingDialog : Window
    {

        /// <summary>
        /// The class logger records exceptions caught in steps 2 and 4, while AppFlowLog is a
        /// separately named logger that here only records the start of a load.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly log4net.ILog AppFlowLog = log4net.LogManager.GetLogger("CurrentAppFlowLog");

        /// <summary>
        /// Result of one step, created on a worker thread and passed as the object argument of the
        /// dispatcher call. ErrorMessage is set only on failure and becomes the text of the status
        /// panel.
        /// </summary>
        private class StepExecutionStatus
        {
            public bool Success { get; set; }
            public string ErrorMessage { get; set; }
        }

        /// <summary>
        /// Pack URIs filled in by the Loaded handler: the 32-pixel icons go on step images and the
        /// 48-pixel icons on the status image, so no status can be shown before Loaded has run.
        /// </summary>
        private Uri iSuccessBitmapURI32;
        private Uri iErrorBitmapUR32;
        private Uri iSuccessBitmapURI48;
        private Uri iErrorBitmapURI48;

        /// <summary>
        /// Created only on the success path; its single tick closes the window.
        /// </summary>
        private DispatcherTimer iCloseWindowTimer;
        /// <summary>
        /// True whenever the window may close: set here and in the constructor, cleared by Start,
        /// set again by SetErrorStatus or SetSuccessStatusAndCloseWindow.
        /// </summary>
        private bool iWorkFinished;

        public FlashLoadingDialog(ViewModel.ApplicationMainViewModel amvm)
        {
            InitializeComponent();
            this.ViewModel = new ViewModel.Dialogs.FlashLoadingViewModel(amvm);
            this.DataContext = this.ViewModel;
            this.Loaded += new RoutedEventHandler(FlashLoadingDialog_Loaded);
            // Before Start is pressed no step runs, so the window can be closed freely.
            iWorkFinished = true;
        }

        public ViewModel.Dialogs.FlashLoadingViewModel ViewModel { get; set; }

        private void RibbonWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling here blocks every close, including the Cancel button, while a step thread
            // is running or its result is still queued.
            if (!iWorkFinished)
                e.Cancel = true;
        }

        private void FlashLoadingDialog_Loaded(object sender, RoutedEventArgs e)
        {
            iSuccessBitmapURI32 = new Uri("pack://application:,,,/Resources/Icons/32/OKIcon.png");
            iErrorBitmapUR32 = new Uri("pack://application:,,,/Resources/Icons/32/ErrorExclamationIcon.png");
            iSuccessBitmapURI48 = new Uri("pack://application:,,,/Resources/Icons/48/OKIcon.png");
            iErrorBitmapURI48 = new Uri("pack://application:,,,/Resources/Icons/48/ErrorExclamationIcon.png");
            // The click handler ignores its arguments, so calling it with nulls just brings the
            // step 5 text colour in line with the tick set here.
            checkBoxStep5.IsChecked = true;
            checkBoxStep5_Click( /*sender*/ null, /*e*/ null);
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void iCloseWindowTimer_Tick(object sender, EventArgs e)
        {
            // Stopping first keeps the timer from ticking again and closing a second time.
            iCloseWindowTimer.Stop();
            iCloseWindowTimer.IsEnabled = false;
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            // Hiding this panel keeps Start from being pressed again while a run is in flight.
            panelStartOrCancel.Visibility = Visibility.Hidden;

            imageStep1.Visibility = Visibility.Hidden;
            progressBarStep1.Visibility = Visibility.Visible;

            Mouse.OverrideCursor = Cursors.Wait;
            iWorkFinished = false;

            AppFlowLog.Debug("Loading project from PCB.");

            // Prepare completes on the UI thread before step 1's thread starts.
            this.ViewModel.Prepare();

            // Each step gets its own new thread; the chain continues from the finished handlers on
            // the UI thread.
            new Thread(Step1Thread).Start();
        }

        private void btnTryAgain_Click(object sender, RoutedEventArgs e)
        {
            panelStatus.Visibility = Visibility.Hidden;
            // Reruns the whole chain from step 1, not from the step that failed.
            btnStart_Click(/* sender */ this.btnStart, /* e */ new RoutedEventArgs());
        }

        private bool IsLoadAndCacheUserSettings
        {
            get
            {
                // An indeterminate (null) IsChecked counts as not ticked.
                if (this.checkBoxStep5.IsChecked.HasValue)
                    return this.checkBoxStep5.IsChecked.Value;
                return false;
            }
        }

        private void checkBoxStep5_Click(object sender, RoutedEventArgs e)
        {
            // Greys the step 5 text when loading of user settings is switched off.
            if (this.IsLoadAndCacheUserSettings)
            {
                this.textBlockStep5.Foreground = System.Windows.Media.Brushes.White;
            }
            else
            {
                this.textBlockStep5.Foreground = System.Windows.Media.Brushes.Gray;
            }
        }

        #region "Step 1"

        private void Step1Thread()
        {
            StepExecutionStatus ret = new StepExecutionStatus();
            try
            {
                // The pauses here and in the callback only lengthen the step on the worker thread;
                // the UI thread stays free.
                Thread.Sleep(1000);

                // Returns once the board's flash info has been checked; no usable answer, or a
                // failed check, throws with the text shown for the step.
                this.ViewModel.WaitForFlashInfo(
                    () =>
                        {
                            this.ViewModel.ProcessAndVerifyFlashInfo();
                            Thread.Sleep(1000);
                        });
                // Reached only if WaitForFlashInfo returned without throwing.
                ret.Success = true;
            }
            catch (Exception ex)
            {
                ret.Success = false;
                ret.ErrorMessage = ex.Message;
            }
            // BeginInvoke queues the result to the UI thread without waiting, and this thread then
            // ends.
            this.Dispatcher.BeginInvoke(new ParameterizedThreadStart(Step1ThreadFinished), ret);
        }

        private void Step1ThreadFinished(object stat)
        {
            progressBarStep1.Visibility = Visibility.Hidden;
            imageStep1.Visibility = Visibility.Visible;
            StepExecutionStatus stepStat = (StepExecutionStatus)stat;
            if (stepStat.Success)
            {
                SetStepSuccessStatus(imageStep1);
                // Step 2's progress bar is made visible by Step2SetProgressRange, not here.
                new Thread(StepThread2).Start();
            }
            else
            {
                SetErrorStatus(imageStep1, stepStat.ErrorMessage);
            }
        }

        #endregion

        #region "Step 2"

        private void StepThread2()
        {
            StepExecutionStatus ret = new StepExecutionStatus { Success = false };
            try
            {
                // Two partitions make one progress unit, so 10 partitions give a maximum of 5.
                // Invoke waits until the range is set, so no progress value can arrive before it.
                int partitions = this.ViewModel.CalcPartitionsCount();
                this.Dispatcher.Invoke(new ParameterizedThreadStart(Step2SetProgressRange), 
                    partitions / /*Two partitions are one*/ 2);

                this.ViewModel.ReadProject(
                    partition =>
                    {
                        // Only even partition numbers move the bar: with 10 partitions, partition
                        // 0 sets 1, partition 2 sets 2 and partition 8 sets 5, the maximum; odd
                        // ones are skipped.
                        if ((partition % /*Two partitions are one*/2) == 0)
                        {
                            this.Dispatcher.Invoke(new ParameterizedThreadStart(Step2SetProgressValue),
                                partition / /*Two partitions are one*/ 2);
                        }
                    });
                ret.Success = true;
            }
            catch (BrinotiaFileSystemOperationException hfe)
            {
                // The file system exception carries its own ErrorMessage text for the user and a
                // Result code that only goes to the log.
                ret.Success = false;
                ret.ErrorMessage = hfe.ErrorMessage;
                Log.Error("Error during loading flash. Code is " + hfe.Result, hfe);
            }
            catch (Exception ex)
            {
                ret.Success = false;
                ret.ErrorMessage = ex.Message;
                Log.Error("General error during loading flash.", ex);
            }
            // Sent whether or not reading succeeded, so the UI always leaves the progress state.
            this.Dispatcher.BeginInvoke(new ParameterizedThreadStart(Step2ThreadFinished), ret);
        }

        private void Step2ThreadFinished(object stat)
        {
            StepExecutionStatus stepStat = (StepExecutionStatus)stat;
            this.progressBarStep2.Visibility = Visibility.Collapsed;
            this.imageStep2.Visibility = Visibility.Visible;
            if (stepStat.Success)
            {
                SetStepSuccessStatus(this.imageStep2);
                // Step 3's progress bar is shown here, before its thread starts.
                this.imageStep3.Visibility = Visibility.Hidden;
                progressBarStep3.Visibility = Visibility.Visible;
                new Thread(StepThread3).Start();
            }
            else
            {
                SetErrorStatus(this.imageStep2, stepStat.ErrorMessage);
            }
        }
        #endregion

        #region "Step 3"

        private void StepThread3()
        {
            StepExecutionStatus ret = new StepExecutionStatus { Success = false };
            try
            {
                Thread.Sleep(300);
                // The view model work runs between two short pauses on the worker thread.
                this.ViewModel.DecompressILAndLoadToXml();
                Thread.Sleep(300);
                ret.Success = true;
            }
            catch (Exception ex)
            {
                ret.Success = false;
                ret.ErrorMessage = ex.Message;
            }
            this.Dispatcher.BeginInvoke(new ParameterizedThreadStart(Step3ThreadFinished), ret);
        }

        private void Step3ThreadFinished(object stat)
        {
            this.progressBarStep3.Visibility = Visibility.Hidden;
            this.imageStep3.Visibility = Visibility.Visible;
            StepExecutionStatus stepStat = (StepExecutionStatus)stat;
            if (stepStat.Success)
            {
                // The version check runs on the UI thread only after a successful step 3 and can
                // still fail it. NewerInPcb turns the step into an error with the invalid version
                // caption, while OlderInPcb and PcbHasNoProgram only show a box and let loading go
                // on.
                ViewModel.Dialogs.FlashLoadingViewModel.FlashAndVersionCheckResult verCheck = this.ViewModel.VerifyVersions();
                if (verCheck == VelviBex.ViewModel.Dialogs.FlashLoadingViewModel.FlashAndVersionCheckResult.NewerInPcb)
                {
                    string message = FlashLoadingDialog_Res.ProjectFromNewerVersionVelviBexCannotBeLoaded;
                    // The modal box holds this handler, so step 4 starts only after the user
                    // closes it.
                    MessageBox.Show(
                        message,
                        FlashLoadingDialog_Res.LoadingErrorMessage,
                        MessageBoxButton.OK, MessageBoxImage.Error, false);
                    stepStat.ErrorMessage = FlashLoadingDialog_Res.InvalidProjectVersionCaption;
                    stepStat.Success = false;
                }
                if (verCheck == VelviBex.ViewModel.Dialogs.FlashLoadingViewModel.FlashAndVersionCheckResult.OlderInPcb)
                {
                    string message = FlashLoadingDialog_Res.ProjectFromDifferentVersionVelviBexProjectWillBeConvertedToCurrentVersionRemoteControlWillBeDisabled;
                    MessageBox.Show(
               message,
               FlashLoadingDialog_Res.DifferentVersionMessage,
                       MessageBoxButton.OK, MessageBoxImage.Warning, false);
                }
                if (verCheck == VelviBex.ViewModel.Dialogs.FlashLoadingViewModel.FlashAndVersionCheckResult.PcbHasNoProgram)
                {
                    string message = FlashLoadingDialog_Res.PcbHasNoProgram_ErrorMessage;
                    MessageBox.Show(
                        message,
                        FlashLoadingDialog_Res.PcbHasNoProgram_ErrorCaption,
                        MessageBoxButton.OK, MessageBoxImage.Warning, false);
                }
            }

            // Success is read again because the version check may have cleared it.
            if (stepStat.Success)
            {
                SetStepSuccessStatus(this.imageStep3);
                this.imageStep4.Visibility = Visibility.Hidden;
                progressBarStep4.Visibility = Visibility.Visible;
                new Thread(StepThread4).Start();
            }
            else
            {
                SetErrorStatus(this.imageStep3, stepStat.ErrorMessage);
            }
        }
        #endregion

        #region "Step 4"

        private void StepThread4()
        {
            StepExecutionStatus ret = new StepExecutionStatus { Success = false };
            try
            {
                // Step 4 does no work on its thread; the project is loaded in Step4ThreadFinished
                // on the UI thread.
                Thread.Sleep(300);
                ret.Success = true;
            }
            catch (Exception ex)
            {
                ret.Success = false;
                ret.ErrorMessage = ex.Message;
            }
            this.Dispatcher.BeginInvoke(new ParameterizedThreadStart(Step4ThreadFinished), ret);
        }

        private void Step4ThreadFinished(object stat)
        {
            this.progressBarStep4.Visibility = Visibility.Hidden;
            this.imageStep4.Visibility = Visibility.Visible;
            StepExecutionStatus stepStat = (StepExecutionStatus)stat;
            if (stepStat.Success)
            {
                try
                {
                    // LoadProject gets the checkbox state; a throw fails step 4 and returns before
                    // the success icon is set.
                    this.ViewModel.LoadProject(this.IsLoadAndCacheUserSettings);
                }
                catch (Exception ex)
                {
                    Log.Error("General error during loading project.", ex);
                    SetErrorStatus(this.imageStep4, ex.Message);
                    return;
                }
                SetStepSuccessStatus(this.imageStep4);
                // Step 5 runs only when remote control is enabled and the checkbox is ticked;
                // otherwise the run ends successfully after step 4.
                if(this.ViewModel.EnableRC && this.IsLoadAndCacheUserSettings)
                {
                    new Thread(StepThread5).Start();
                }
                else
                {
                    SetSuccessStatusAndCloseWindow();
                }
            }
            else
            {
                SetErrorStatus(this.imageStep4, stepStat.ErrorMessage);
            }
        }
        #endregion

        #region "Step 5"

        private void StepThread5()
        {
            StepExecutionStatus ret = new StepExecutionStatus { Success = false };
            try
            {
                // Step 5's thread only pauses before reporting success.
                Thread.Sleep(300);
                ret.Success = true;
            }
            catch (Exception ex)
            {
                ret.Success = false;
                ret.ErrorMessage = ex.Message;
            }
            this.Dispatcher.BeginInvoke(new ParameterizedThreadStart(Step5ThreadFinished), ret);
        }

        private void Step5ThreadFinished(object stat)
        {
            StepExecutionStatus stepStat = (StepExecutionStatus)stat;
            if (stepStat.Success)
            {
                // Step 5 finishing is the other way, besides step 4, to reach the closing success
                // status.
                SetStepSuccessStatus(this.imageStep5);
                SetSuccessStatusAndCloseWindow();
            }
            else
            {
                SetErrorStatus(this.imageStep5, stepStat.ErrorMessage);
            }
        }

        #endregion

        private void SetErrorStatus(System.Windows.Controls.Image image, string errorMessage)
        {
            // Ends a run with a failure: the 32-pixel error icon goes on the failed step, the
            // 48-pixel one and the message go on the status panel, and iWorkFinished lets the user
            // close the window or try again.
            BitmapImage bi = new BitmapImage();
            bi.BeginInit();
            bi.UriSource = iErrorBitmapUR32;
            bi.EndInit();
            image.Source = bi;

            this.statusText.Text = errorMessage;
            bi = new BitmapImage();
            bi.BeginInit();
            bi.UriSource = iErrorBitmapURI48;
            bi.EndInit();
            this.imageStatus.Source = bi;
            panelStartOrCancel.Visibility = Visibility.Collapsed;
            panelStatus.Visibility = Visibility.Visible;
            iWorkFinished = true;
            Mouse.OverrideCursor = null;
            VelviBex.Utils.Media.PlayErrorSound();
        }

        private void SetStepSuccessStatus(System.Windows.Controls.Image image)
        {
            BitmapImage bi = new BitmapImage();
            bi.BeginInit();
            bi.UriSource = iSuccessBitmapURI32;
            bi.EndInit();
            image.Source = bi;
        }

        private void SetSuccessStatusAndCloseWindow()
        {
            this.statusText.Text = FlashLoadingDialog_Res.StatusText_Success_Text;
            this.statusText.FontSize = 18;
            // Hides both OK and Try again because the window closes itself on success.
            this.btnOk.Visibility = Visibility.Hidden;
            this.btnTryAgain.Visibility = Visibility.Hidden;
            BitmapImage bi = new BitmapImage();
            bi.BeginInit();
            bi.UriSource = iSuccessBitmapURI48;
            bi.EndInit();
            this.imageStatus.Source = bi;
            // Clearing the width limits lets the success text size itself to its content.
            this.statusText.ClearValue(FrameworkElement.WidthProperty);
            this.statusText.ClearValue(FrameworkElement.MaxWidthProperty);
            this.statusText.ClearValue(FrameworkElement.MinWidthProperty);
            this.panelStartOrCancel.Visibility = Visibility.Collapsed;
            this.panelStatus.Visibility = Visibility.Visible;
            // The one-second timer closes the window. iWorkFinished is set later in this same
            // handler, still before the first tick, since the tick is dispatched on this UI thread
            // and so cannot run before the handler returns.
            iCloseWindowTimer = new DispatcherTimer();
            iCloseWindowTimer.Interval = TimeSpan.FromSeconds(1);
            iCloseWindowTimer.Tick += new EventHandler(iCloseWindowTimer_Tick);
            iCloseWindowTimer.Start();
            VelviBex.Utils.Media.PlaySuccessSound();
            this.iWorkFinished = true;
            Mouse.OverrideCursor = null;
        }

        private void Step2SetProgressRange(object maxValue)
        {
            this.imageStep2.Visibility = Visibility.Hidden;
            this.progressBarStep2.Visibility = Visibility.Visible;
            // The unboxing cast needs an int, which StepThread2 passes.
            int max = (int)maxValue;
            this.progressBarStep2.Maximum = max;
            this.progressBarStep2.Value = 0;
        }

        private void Step2SetProgressValue(object progVal)
        {
            int val = (int)progVal;
            // Adds one so the first reported partition already shows progress; checked makes an
            // int overflow throw instead of wrapping.
            this.progressBarStep2.Value = checked(val + 1);
        }
    }
}
