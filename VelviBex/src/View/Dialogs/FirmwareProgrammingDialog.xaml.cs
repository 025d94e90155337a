/*
 * Runs a two-step firmware update of the board from a dialog, moving between the UI thread and
 * worker threads. The Start click sizes the progress bar to the total MAIN plus COM block count,
 * sets iWorkFinished to false and starts Step1Thread. Step1Thread writes every MAIN block and then
 * every COM block, waiting for a confirmation each time, and sends progress back through
 * Dispatcher.Invoke. It ends by posting a StepExecutionStatus to Step1ThreadFinished, which on
 * success starts StepThread2 to close the connection. Step2ThreadFinished shows the final result.
 * The shared iWorkFinished flag lets RibbonWindow_Closing cancel close requests while either step
 * is running.
 */
using System;
using System.CodeDom;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using VelviBex.Utils;
using VelviBex.View.Dialogs;
using VelviBex.ViewModel.Dialogs;
using log4net;

namespace VelviBex.View.Dialogs
{
    /// <summary>
    /// Interaction logic for FirmwareProgrammingDialog.xaml
    /// </summary>
    public partial class FirmwareProgrammingDialog : Window
    {
        private static readonly ILog AppFlowLog = LogManager.GetLogger("CurrentAppFlowLog");

        /// <summary>
        /// The four icon URIs are set in the Loaded handler, and every finished handler reads them
        /// to build its step and status images.
        /// </summary>
        private Uri iSuccessBitmapURI32;
        private Uri iErrorBitmapUR32;
        private Uri iSuccessBitmapURI48;
        private Uri iErrorBitmapURI48;
        /// <summary>
        /// Created only on the success path of Step2ThreadFinished, so it stays null after a failed
        /// run.
        /// </summary>
        private DispatcherTimer iCloseWindowTimer;
        /// <summary>
        /// False only from a Start click until a finished handler gives up the dialog, either
        /// through an error or at the end of step 2.
        /// </summary>
        private bool iWorkFinished;

        #region Constructor

        public FirmwareProgrammingDialog(FirmwareProgrammingViewModel fpvm)
        {
            this.InitializeComponent();
            this.ViewModel = fpvm;
            this.DataContext = this.ViewModel;
            this.Loaded += this.FlashProgrammingDialog_Loaded;
            // Starts as true so Cancel can close the dialog before any programming has begun.
            this.iWorkFinished = true;
        }

        #endregion

        private FirmwareProgrammingViewModel ViewModel { get; set; }

        /// <summary>
        /// Cancels the close request while iWorkFinished is false, so a Close call made during
        /// programming leaves the window open.
        /// </summary>
        private void RibbonWindow_Closing(object sender, CancelEventArgs e)
        {
            if (!this.iWorkFinished)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// The 32-pixel icons go into the per-step images and the 48-pixel icons go into the status
        /// panel image.
        /// </summary>
        private void FlashProgrammingDialog_Loaded(object sender, RoutedEventArgs e)
        {
            this.iSuccessBitmapURI32 = new Uri("pack://application:,,,/Resources/Icons/32/OKIcon.png");
            this.iErrorBitmapUR32 = new Uri("pack://application:,,,/Resources/Icons/32/ErrorExclamationIcon.png");
            this.iSuccessBitmapURI48 = new Uri("pack://application:,,,/Resources/Icons/48/OKIcon.png");
            this.iErrorBitmapURI48 = new Uri("pack://application:,,,/Resources/Icons/48/ErrorExclamationIcon.png");
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Stopping the timer first makes the delayed close happen once, not on every interval.
        /// </summary>
        private void iCloseWindowTimer_Tick(object sender, EventArgs e)
        {
            this.iCloseWindowTimer.Stop();
            this.iCloseWindowTimer.IsEnabled = false;
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            // GetUpperBound(0)+1 counts the first dimension of each image; upper bounds of 99 and
            // 49 give 100 and 50 blocks, so Maximum becomes 150. An empty array gives -1+1=0, and
            // the worker then rejects the run.
            int mainBlockCount = Model.BrinotiaFirmware.FlashMAIN.GetUpperBound(0) + 1;
            int comBlockCount = Model.BrinotiaFirmware.FlashCOM.GetUpperBound(0) + 1;
            this.progressBarStep1.Minimum = 0;
            this.progressBarStep1.Maximum = mainBlockCount + comBlockCount;
            this.progressBarStep1.Value = 0;
            // Cleared here so it is true only after a run that reaches the success branch of step
            // 2.
            this.ViewModel.SuccessfullyProgrammed = false;
            this.panelStartOrCancel.Visibility = Visibility.Hidden;
            this.imageStep1.Visibility = Visibility.Hidden;
            this.progressBarStep1.Visibility = Visibility.Visible;
            // The wait cursor is set for the whole application and stays until a finished handler
            // resets it to null.
            Mouse.OverrideCursor = Cursors.Wait;
            // Set before the thread starts, so a close request is already refused when the worker
            // begins.
            this.iWorkFinished = false;
            AppFlowLog.Debug(FirmwareProgrammingDialog_Res.Debug_ProgrammingFirmwareToPCB);
            // The sleeps and five-second waits run off the UI thread, so the dialog keeps painting
            // while they run; results come back only through the dispatcher.
            new Thread(this.Step1Thread).Start();
        }

        private void btnTryAgain_Click(object sender, RoutedEventArgs e)
        {
            this.panelStatus.Visibility = Visibility.Hidden;
            // Hides the old error panel and runs the full Start sequence again, beginning with the
            // MAIN bootloader handshake.
            this.btnStart_Click(this.btnStart, new RoutedEventArgs(null));
        }

        private void Step1Thread()
        {
            // Success starts as false, so the empty-image return below reports a failure with its
            // own message and no exception is needed.
            StepExecutionStatus status = new StepExecutionStatus();
            try
            {
                // A processor image without blocks has nothing to write, so the board is not
                // touched at all.
                if (Model.BrinotiaFirmware.FlashMAIN.GetUpperBound(0) < 0 || Model.BrinotiaFirmware.FlashCOM.GetUpperBound(0) < 0)
                {
                    status.ErrorMessage = FirmwareProgrammingDialog_Res.ErrorMessage_FirmwareImageHasNoBlocks;
                    return;
                }

                int programmedBlocks = 0;
                Thread.Sleep(300);
                this.ViewModel.MainToBl();
                Thread.Sleep(300);
                // Waits up to five seconds; a false result aborts before any programming command
                // is sent.
                bool ok = this.ViewModel.WaitForMainInBlConfirmation(TimeSpan.FromSeconds(5));
                status.Success = ok;
                if (!ok)
                {
                    status.ErrorMessage = FirmwareProgrammingDialog_Res.ErrorMessage_PCBDidNotRespondWithCorrectStatusData;
                    return;
                }

                this.ViewModel.StartMainFirmwareProgramming();
                // The same wait method is used for both the MAIN and the COM start confirmation.
                ok = this.ViewModel.WaitForFirmwareProgrammingStarted(TimeSpan.FromSeconds(5));
                status.Success = ok;
                if (!ok)
                {
                    status.ErrorMessage = FirmwareProgrammingDialog_Res.ErrorMessage_TimeoutDuringWaitingForFirmwareProgrammingStart;
                    return;
                }

                Thread.Sleep(300);
                // Counts the blocks by the array's first dimension: an upper bound of 99 gives 100
                // blocks.
                int mainBlockCount = Model.BrinotiaFirmware.FlashMAIN.GetUpperBound(0) + 1;
                for (int block = 0; block < mainBlockCount; block++)
                {
                    // Blocks are sent by index in order, and each one must be confirmed within
                    // five seconds before the next is sent; a single timeout stops the whole run.
                    this.ViewModel.ProgramMainFirmwareBlock(block);
                    ok = this.ViewModel.WaitForFirmwareBlockProgrammed(TimeSpan.FromSeconds(5));
                    status.Success = ok;
                    if (!ok)
                    {
                        status.ErrorMessage = FirmwareProgrammingDialog_Res.ErrorMessage_TimeoutDuringWaitingForBlockWriteConfirmation;
                        return;
                    }

                    programmedBlocks++;
                    // Invoke is synchronous, so the worker waits until the bar shows the count.
                    // programmedBlocks carries on into the COM loop: with 100 MAIN blocks, the
                    // first COM block sets the value to 101.
                    this.Dispatcher.Invoke(new ParameterizedThreadStart(this.Step1SetProgressValue), programmedBlocks);
                }

                // The MAIN programming is closed before the COM processor is sent to its
                // bootloader.
                this.ViewModel.FinishMainFirmwareProgramming();
                Thread.Sleep(300);
                this.ViewModel.ComToBl();
                Thread.Sleep(300);
                ok = this.ViewModel.WaitForComInBlConfirmation(TimeSpan.FromSeconds(5));
                status.Success = ok;
                if (!ok)
                {
                    status.ErrorMessage = FirmwareProgrammingDialog_Res.ErrorMessage_PCBDidNotRespondWithCorrectStatusData;
                    return;
                }

                this.ViewModel.StartComFirmwareProgramming();
                ok = this.ViewModel.WaitForFirmwareProgrammingStarted(TimeSpan.FromSeconds(5));
                status.Success = ok;
                if (!ok)
                {
                    status.ErrorMessage = FirmwareProgrammingDialog_Res.ErrorMessage_TimeoutDuringWaitingForFirmwareProgrammingStart;
                    return;
                }

                Thread.Sleep(300);
                // The empty-image guard above ensures this count is at least one, so the loop
                // always sets status.Success itself.
                int comBlockCount = Model.BrinotiaFirmware.FlashCOM.GetUpperBound(0) + 1;
                for (int block = 0; block < comBlockCount; block++)
                {
                    this.ViewModel.ProgramComFirmwareBlock(block);
                    ok = this.ViewModel.WaitForFirmwareBlockProgrammed(TimeSpan.FromSeconds(5));
                    status.Success = ok;
                    if (!ok)
                    {
                        status.ErrorMessage = FirmwareProgrammingDialog_Res.ErrorMessage_TimeoutDuringWaitingForBlockWriteConfirmation;
                        return;
                    }

                    programmedBlocks++;
                    this.Dispatcher.Invoke(new ParameterizedThreadStart(this.Step1SetProgressValue), programmedBlocks);
                }

                this.ViewModel.FinishComFirmwareProgramming();
                Thread.Sleep(200);
                // Both processors are reset only after the COM programming is finished; an
                // exception here still turns the run into a failure through the catch.
                this.ViewModel.MainReset();
                this.ViewModel.ComReset();
            }
            catch (Exception ex)
            {
                status.Success = false;
                // Any exception from the view model calls ends up as a failed status carrying its
                // message, rather than ending the thread.
                status.ErrorMessage = ex.Message;
            }
            finally
            {
                // Runs on every exit, including the early returns, so the UI always gets a status.
                // BeginInvoke lets the worker thread end without waiting for the UI update.
                this.Dispatcher.BeginInvoke(new ParameterizedThreadStart(this.Step1ThreadFinished), status);
            }
        }

        private void Step1SetProgressValue(object progVal)
        {
            // Unboxes the count that the worker passes through Dispatcher.Invoke.
            int value = (int)progVal;
            this.progressBarStep1.Value = value;
        }

        /// <summary>
        /// Runs on the UI thread. On success it goes straight to step 2 and leaves iWorkFinished
        /// false and the wait cursor in place; on failure it shows the error, lets the dialog close
        /// again and plays the error sound.
        /// </summary>
        private void Step1ThreadFinished(object stat)
        {
            this.progressBarStep1.Visibility = Visibility.Hidden;
            this.imageStep1.Visibility = Visibility.Visible;
            StepExecutionStatus status = (StepExecutionStatus)stat;
            if (status.Success)
            {
                BitmapImage successImage = new BitmapImage();
                successImage.BeginInit();
                successImage.UriSource = this.iSuccessBitmapURI32;
                successImage.EndInit();
                this.imageStep1.Source = successImage;
                new Thread(this.StepThread2).Start();
            }
            else
            {
                BitmapImage errorImage = new BitmapImage();
                errorImage.BeginInit();
                errorImage.UriSource = this.iErrorBitmapUR32;
                errorImage.EndInit();
                this.imageStep1.Source = errorImage;
                errorImage = new BitmapImage();
                errorImage.BeginInit();
                errorImage.UriSource = this.iErrorBitmapURI48;
                errorImage.EndInit();
                this.statusText.Text = status.ErrorMessage;
                this.imageStatus.Source = errorImage;
                this.panelStartOrCancel.Visibility = Visibility.Collapsed;
                this.panelStatus.Visibility = Visibility.Visible;
                this.iWorkFinished = true;
                Mouse.OverrideCursor = null;
                Media.PlayErrorSound();
            }
        }

        /// <summary>
        /// Closes the connection singleton between two 500 ms pauses. Success becomes true only if
        /// Close returns without throwing.
        /// </summary>
        private void StepThread2()
        {
            StepExecutionStatus status = new StepExecutionStatus { Success = false };
            try
            {
                Thread.Sleep(500);
                Model.ConToPcb.Singleton.Close();
                Thread.Sleep(500);
                status.Success = true;
            }
            catch (Exception ex)
            {
                status.Success = false;
                status.ErrorMessage = ex.Message;
            }
            finally
            {
                this.Dispatcher.BeginInvoke(new ParameterizedThreadStart(this.Step2ThreadFinished), status);
            }
        }

        /// <summary>
        /// Runs on the UI thread. On success it shows the success text, hides OK and Try again, and
        /// schedules an automatic close after two seconds. On failure it shows the error message
        /// and icon.
        /// </summary>
        private void Step2ThreadFinished(object stat)
        {
            this.progressBarStep2.Visibility = Visibility.Hidden;
            this.imageStep2.Visibility = Visibility.Visible;
            StepExecutionStatus status = (StepExecutionStatus)stat;
            if (status.Success)
            {
                BitmapImage successImage = new BitmapImage();
                successImage.BeginInit();
                successImage.UriSource = this.iSuccessBitmapURI32;
                successImage.EndInit();
                this.imageStep2.Source = successImage;
                this.statusText.Text = FirmwareProgrammingDialog_Res.statusText_Success_Text;
                this.statusText.FontSize = 18;
                this.btnOk.Visibility = Visibility.Hidden;
                this.btnTryAgain.Visibility = Visibility.Hidden;
                successImage = new BitmapImage();
                successImage.BeginInit();
                successImage.UriSource = this.iSuccessBitmapURI48;
                successImage.EndInit();
                this.imageStatus.Source = successImage;
                // Clearing the local width values lets the text block fall back to its non-local
                // width settings for the success text.
                this.statusText.ClearValue(FrameworkElement.WidthProperty);
                this.statusText.ClearValue(FrameworkElement.MaxWidthProperty);
                this.statusText.ClearValue(FrameworkElement.MinWidthProperty);
                this.panelStartOrCancel.Visibility = Visibility.Collapsed;
                this.panelStatus.Visibility = Visibility.Visible;
                this.iCloseWindowTimer = new DispatcherTimer();
                this.iCloseWindowTimer.Interval = TimeSpan.FromSeconds(2);
                this.iCloseWindowTimer.Tick += this.iCloseWindowTimer_Tick;
                this.iCloseWindowTimer.Start();
                Media.PlaySuccessSound();
                // Set last in the success branch, so it is true only when both steps succeeded.
                this.ViewModel.SuccessfullyProgrammed = true;
            }
            else
            {
                BitmapImage errorImage = new BitmapImage();
                errorImage.BeginInit();
                errorImage.UriSource = this.iErrorBitmapUR32;
                errorImage.EndInit();
                this.imageStep2.Source = errorImage;
                this.statusText.Text = status.ErrorMessage;
                errorImage = new BitmapImage();
                errorImage.BeginInit();
                errorImage.UriSource = this.iErrorBitmapURI48;
                errorImage.EndInit();
                this.imageStatus.Source = errorImage;
                this.panelStartOrCancel.Visibility = Visibility.Collapsed;
                this.panelStatus.Visibility = Visibility.Visible;
                Media.PlayErrorSound();
            }

            // Both branches end here, so the dialog can close after step 2 whatever the outcome.
            this.iWorkFinished = true;
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Carries a step's outcome from its worker thread to the matching finished handler. A new
        /// instance is made for each step.
        /// </summary>
        private class StepExecutionStatus
        {
            public bool Success { get; set; }

            public string ErrorMessage { get; set; }
        }
    }
}
