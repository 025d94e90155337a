/*
 * Dialog code that programs the board's flash in up to four steps: enter programming mode, write
 * the tables, security data and project, leave programming mode, and optionally write cached user
 * settings. Each step runs on a new thread and returns a StepExecutionStatus to the UI thread
 * through Dispatcher.BeginInvoke. There its Finished handler marks the step icon, then either
 * starts the next thread or stops with an error panel that offers Try Again. The iWorkFinished
 * flag blocks closing mid-run, and final success closes the window after a one-second timer.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using VelviBex.Utils;
using VelviBex.ViewModel.Dialogs;
using System.Threading;
using System.Reflection;
using Microsoft.Win32;
using System.Net.NetworkInformation;

namespace VelviBex.View.Dialogs
{
    public partial class FlashProgrammingDialog : Window
    {
        /// <summary>
        /// Logger named after this class; step 2 writes its failures here.
        /// </summary>
        static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Separate named logger that records the start of each programming run.
        /// </summary>
        static readonly log4net.ILog AppFlowLog = log4net.LogManager.GetLogger("CurrentAppFlowLog");

        /// <summary>
        /// Scales down step 2 progress: the bar's maximum is the partition count divided by this
        /// value, and the UI is updated only on every fourth progress callback.
        /// </summary>
        const int PROGRESS_DIVIDER = 4;

        /// <summary>
        /// These URIs are set in the Loaded handler. The 32-pixel icons mark single steps, and the
        /// 48-pixel ones mark the overall status panel.
        /// </summary>
        Uri iSuccessBitmapURI32 = null;
        Uri iErrorBitmapUR32 = null;

        Uri iSuccessBitmapURI48 = null;
        Uri iErrorBitmapURI48 = null;

        System.Windows.Threading.DispatcherTimer iCloseWindowTimer = null;

        /// <summary>
        /// Set true in the constructor so the dialog can be closed before Start, and false while
        /// steps run. SetErrorStatus or SetSuccessStatusAndCloseWindow set it true again.
        /// RibbonWindow_Closing cancels any close while it is false.
        /// </summary>
        bool iWorkFinished = false;

        /// <summary>
        /// Counts step 2 progress callbacks across all six writes. It is reset to 0 on each Start,
        /// so Try Again restarts the count.
        /// </summary>
        int Progress = 0;

        public FlashProgrammingDialog(ViewModel.ApplicationMainViewModel amvm)
            : base()
        {
            InitializeComponent();
            ViewModel = new FlashProgrammingViewModel(amvm);

            DataContext = ViewModel;

            Loaded += new RoutedEventHandler(FlashProgrammingDialog_Loaded);

            iWorkFinished = true;
        }

        #region Properties
        FlashProgrammingViewModel ViewModel
        {
            get;
            set;
        }
        #endregion

        #region Event Handlers
        private void RibbonWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!iWorkFinished) e.Cancel = true;
        }

        private void FlashProgrammingDialog_Loaded(object sender, RoutedEventArgs e)
        {
            iSuccessBitmapURI32 = new Uri("pack://application:,,,/Resources/Icons/32/OKIcon.png");
            iErrorBitmapUR32 = new Uri("pack://application:,,,/Resources/Icons/32/ErrorExclamationIcon.png");

            iSuccessBitmapURI48 = new Uri("pack://application:,,,/Resources/Icons/48/OKIcon.png");
            iErrorBitmapURI48 = new Uri("pack://application:,,,/Resources/Icons/48/ErrorExclamationIcon.png");

            // Without cached settings, step 4 cannot be chosen and a red tooltip says why.
            // Otherwise step 4 is checked by default.
            if (!ViewModel.HasCachedUserSettings)
            {
                checkBoxStep4.IsEnabled = false;
                ToolTip tooltip = new ToolTip();
                TextBlock block = new TextBlock();
                block.Text = FlashProgrammingDialog_Res.UserSettingsCacheIsEmpty;
                block.Foreground = Brushes.Red;
                tooltip.Content = block;
                tooltip.Background = Brushes.Transparent;
                panelStep4.ToolTip = tooltip;
            }
            else
            {
                checkBoxStep4.IsChecked = true;
            }
            checkBoxStep4_Click(null, null);// Update color
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void iCloseWindowTimer_Tick(object sender, EventArgs e)
        {
            // Stopping first keeps the timer from firing again, so Close runs once.
            iCloseWindowTimer.Stop();
            iCloseWindowTimer.IsEnabled = false;
            Close();
        }

        /// <summary>
        /// Cancel and OK both just call Close, so during a run the Closing handler cancels them and
        /// the running steps carry on.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            // The UI switch and the start of step 1 happen only when PrepareData calls back.
            ViewModel.PrepareData(delegate(bool p)
            {
                panelStartOrCancel.Visibility = Visibility.Hidden;
                imageStep1.Visibility = Visibility.Hidden;
                progressBarStep1.Visibility = Visibility.Visible;

                Mouse.OverrideCursor = Cursors.Wait;
                iWorkFinished = false;

                AppFlowLog.Debug("Saving project to PCB.");

                // Resets the progress counter so each run, including Try Again, starts from zero.
                Progress = 0;

                new Thread(Step1Thread).Start();
            });
        }

        private void btnTryAgain_Click(object sender, RoutedEventArgs e)
        {
            // Try Again reruns the whole sequence from step 1, not just the step that failed.
            panelStatus.Visibility = Visibility.Hidden;

            // Restart the first step
            btnStart_Click(btnStart, null);
        }

        private void checkBoxStep4_Click(object sender, RoutedEventArgs e)
        {
            if (IsWriteCachedUserSettings)
            {
                textBlockStep4.Foreground = Brushes.White;
            }
            else
            {
                textBlockStep4.Foreground = Brushes.Gray;
            }
        }
        #endregion

        #region Step 1 Stuff - turn on programming mode at PCB
        /// <summary>
        /// Runs on a worker thread. Any exception becomes the step's error message, and the status
        /// is always posted back.
        /// </summary>
        private void Step1Thread()
        {
            StepExecutionStatus ret = new StepExecutionStatus();

            try
            {
                Thread.Sleep(1000);

                // Programming mode is entered only on the board's usable answer; without one this
                // throws with the text shown for the step.
                ViewModel.WaitForFlashInfo(delegate
                {
                    Thread.Sleep(300);
                    ViewModel.SendFlashProgrammingStart();

                    Thread.Sleep(300);
                });
                ret.Success = true;
            }
            catch (Exception e)
            {
                ret.Success = false;
                ret.ErrorMessage = e.Message;
            }

            // BeginInvoke returns at once. Step1ThreadFinished runs later on the UI thread, where
            // the controls may be touched.
            Dispatcher.BeginInvoke(new ParameterizedThreadStart(Step1ThreadFinished), ret);
        }

        private void Step1ThreadFinished(object stat)
        {
            progressBarStep1.Visibility = Visibility.Hidden;
            imageStep1.Visibility = Visibility.Visible;

            StepExecutionStatus ret = (StepExecutionStatus)stat;

            if (ret.Success)
            {
                SetStepSuccessStatus(imageStep1);
                // Step 2 shows its own progress bar in Step2SetProgressRange, so nothing is
                // switched here before it starts.
                new Thread(StepThread2).Start();
            }
            else
            {
                SetErrorStatus(imageStep1, ret.ErrorMessage);
            }
        }
        #endregion

        #region Step 2 Stuff - write data to flash
        private void StepThread2()
        {
            StepExecutionStatus ret = new StepExecutionStatus();
            ret.Success = false;

            try
            {
                int partitionCount = ViewModel.CalcPartitionsCount();
                // Invoke blocks until the bar's range is set, so no progress value arrives before
                // its maximum. For example, 20 partitions give a maximum of 5.
                Dispatcher.Invoke(new ParameterizedThreadStart(Step2SetProgressRange), partitionCount / PROGRESS_DIVIDER);

                // The six writes run in this fixed order and all report through ProcessProgress.
                // An exception skips the writes that remain.
                ViewModel.WriteRomIndexTable(ProcessProgress);

                ViewModel.WriteRamIndexTable(ProcessProgress);

                ViewModel.WriteRomVector(ProcessProgress);

                ViewModel.WriteRamVectorMaskTable(ProcessProgress);

                ViewModel.WriteSecurity(ProcessProgress, null);

                ViewModel.WriteProject(ProcessProgress);

                ret.Success = true;
            }
            catch (Model.BrinotiaFileSystem.BrinotiaFileSystemOperationException ex)
            {
                // This catch comes before the general one so that the file-system error text is
                // shown and its result code is logged.
                ret.Success = false;
                ret.ErrorMessage = ex.ErrorMessage;
                Log.Error("Error during programming flash. Code is " + ex.Result, ex);
            }
            catch (Exception e)
            {
                ret.Success = false;
                ret.ErrorMessage = e.Message;
                Log.Error("General error during programming flash.", e);
            }

            Dispatcher.BeginInvoke(new ParameterizedThreadStart(Step2ThreadFinished), ret);
        }

        private void Step2ThreadFinished(object stat)
        {
            StepExecutionStatus ret = (StepExecutionStatus)stat;

            progressBarStep2.Visibility = Visibility.Collapsed;
            imageStep2.Visibility = Visibility.Visible;
            if (ret.Success)
            {
                SetStepSuccessStatus(imageStep2);
                // Step 3 has no range to set, so its progress bar is shown here, before its thread
                // starts.
                imageStep3.Visibility = Visibility.Hidden;
                progressBarStep3.Visibility = Visibility.Visible;
                new Thread(StepThread3).Start();
            }
            else
            {
                SetErrorStatus(imageStep2, ret.ErrorMessage);
            }
        }
        #endregion

        #region Step3 Stuff - turn off programming mode
        private void StepThread3()
        {
            StepExecutionStatus ret = new StepExecutionStatus();
            ret.Success = false;

            try
            {
                Thread.Sleep(300);
                ViewModel.SendFlashProgrammingEnd();

                Thread.Sleep(300);
                ret.Success = true;
            }
            catch (Exception e)
            {
                ret.Success = false;
                ret.ErrorMessage = e.Message;
            }

            Dispatcher.BeginInvoke(new ParameterizedThreadStart(Step3ThreadFinished), ret);
        }

        void Step3ThreadFinished(object stat)
        {
            progressBarStep3.Visibility = Visibility.Hidden;
            imageStep3.Visibility = Visibility.Visible;

            StepExecutionStatus ret = (StepExecutionStatus)stat;

            // On success, RAM querying is started after either branch below. It therefore begins
            // while step 4 or the close timer is still pending.
            if (ret.Success)
            {
                // Runs on the UI thread, and only after programming mode has been left without
                // error.
                ViewModel.SynchronizeRomVectorToRemoteControl();

                SetStepSuccessStatus(imageStep3);

                if (IsWriteCachedUserSettings)
                {
                    // The cached settings are restored here, on the UI thread. StepThread4 only
                    // pauses 500 ms and reports success, so step 4's icon follows after that
                    // pause.
                    ViewModel.RestoreCachedUserSettings();
                    new Thread(StepThread4).Start();
                }
                else
                {
                    SetSuccessStatusAndCloseWindow();
                }

                // Start RAM querying
                ViewModel.StartRamQuerying();
            }
            else
            {
                SetErrorStatus(imageStep3, ret.ErrorMessage);
            }
        }
        #endregion

        #region Step 4 Stuff - write cached user settings
        private void StepThread4()
        {
            StepExecutionStatus ret = new StepExecutionStatus();
            ret.Success = false;

            try
            {
                Thread.Sleep(500);
                ret.Success = true;
            }
            catch (Exception e)
            {
                ret.Success = false;
                ret.ErrorMessage = e.Message;
            }

            Dispatcher.BeginInvoke(new ParameterizedThreadStart(Step4ThreadFinished), ret);
        }

        void Step4ThreadFinished(object stat)
        {
            StepExecutionStatus ret = (StepExecutionStatus)stat;

            if (ret.Success)
            {
                SetStepSuccessStatus(imageStep4);
                SetSuccessStatusAndCloseWindow();
            }
            else
            {
                SetErrorStatus(imageStep4, ret.ErrorMessage);
            }
        }

        /// <summary>
        /// An indeterminate (null) checkbox state counts as not writing the settings.
        /// </summary>
        bool IsWriteCachedUserSettings
        {
            get
            {
                if (checkBoxStep4.IsChecked.HasValue) return checkBoxStep4.IsChecked.Value;
                return false;
            }
        }
        #endregion

        #region Common and other methods
        /// <summary>
        /// Result passed from a worker thread to its Finished handler. Success defaults to false,
        /// and ErrorMessage stays null on success.
        /// </summary>
        class StepExecutionStatus
        {
            public bool Success { get; set; }
            public string ErrorMessage { get; set; }
        }

        /// <summary>
        /// Shows the 32-pixel error icon on the failed step, and the 48-pixel icon with the message
        /// in the status panel. It swaps the Start/Cancel panel for the status panel, then allows
        /// closing and restores the normal cursor.
        /// </summary>
        void SetErrorStatus(Image image, string errorMessage)
        {
            BitmapImage bi = new BitmapImage();

            bi.BeginInit();
            bi.UriSource = iErrorBitmapUR32;
            bi.EndInit();
            image.Source = bi;


            statusText.Text = errorMessage;

            bi = new BitmapImage();

            bi.BeginInit();
            bi.UriSource = iErrorBitmapURI48;
            bi.EndInit();
            imageStatus.Source = bi;

            panelStartOrCancel.Visibility = Visibility.Collapsed;
            panelStatus.Visibility = Visibility.Visible;

            iWorkFinished = true;

            Mouse.OverrideCursor = null;

            Utils.Media.PlayErrorSound();


        }

        /// <summary>
        /// Only swaps the step's icon. The status panel and close flag stay as they are, because
        /// more steps may follow.
        /// </summary>
        void SetStepSuccessStatus(Image image)
        {
            BitmapImage bi = new BitmapImage();

            bi.BeginInit();
            bi.UriSource = iSuccessBitmapURI32;
            bi.EndInit();
            image.Source = bi;
        }

        void SetSuccessStatusAndCloseWindow()
        {
            statusText.Text = FlashProgrammingDialog_Res.statusText_Success_Text;
            statusText.FontSize = 18;
            btnOk.Visibility = Visibility.Hidden;
            btnTryAgain.Visibility = Visibility.Hidden;

            BitmapImage bi = new BitmapImage();

            bi.BeginInit();
            bi.UriSource = iSuccessBitmapURI48;
            bi.EndInit();
            imageStatus.Source = bi;

            // Clears the width limits so the larger success text can size to its content.
            statusText.ClearValue(FrameworkElement.WidthProperty);
            statusText.ClearValue(FrameworkElement.MaxWidthProperty);
            statusText.ClearValue(FrameworkElement.MinWidthProperty);

            panelStartOrCancel.Visibility = Visibility.Collapsed;
            panelStatus.Visibility = Visibility.Visible;

            // A new timer is created for each success. iWorkFinished is set below, synchronously,
            // so it is already true when the tick's Close reaches RibbonWindow_Closing.
            iCloseWindowTimer = new System.Windows.Threading.DispatcherTimer();
            iCloseWindowTimer.Interval = TimeSpan.FromSeconds(1);
            iCloseWindowTimer.Tick += new EventHandler(iCloseWindowTimer_Tick);
            iCloseWindowTimer.Start();

            Utils.Media.PlaySuccessSound();

            iWorkFinished = true;

            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Runs on the step 2 worker. It marshals synchronously to the UI on calls 0, 4, 8 and so
        /// on, passing Progress / 4, so the worker waits for each shown update.
        /// </summary>
        void ProcessProgress(int progressValue)
        {
            if (Progress % PROGRESS_DIVIDER == 0)// Reduce updates from UI thread.
            {
                Dispatcher.Invoke(new ParameterizedThreadStart(Step2SetProgressValue), Progress / PROGRESS_DIVIDER);
            }

            Progress++;
        }

        void Step2SetProgressRange(object maxValue)
        {
            imageStep2.Visibility = Visibility.Hidden;
            progressBarStep2.Visibility = Visibility.Visible;
            int max = (int)maxValue;
            progressBarStep2.Maximum = max;
            progressBarStep2.Value = 0;
        }

        void Step2SetProgressValue(object progVal)
        {
            int progVal_ = (int)progVal;
            // Adds one so the bar reaches its end. With 20 partitions, calls 0 to 16 show values 1
            // to 5 against a maximum of 5.
            progressBarStep2.Value = (progVal_ + 1);
        }
        #endregion

    }
}
