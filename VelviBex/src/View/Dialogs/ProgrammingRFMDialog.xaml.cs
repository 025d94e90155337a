/*
 * Runs a three-step device registration sequence in a dialog, with each step's work on its own
 * background thread. Each worker packs its outcome into a StepExecutionStatus and posts it to the
 * UI thread through Dispatcher.BeginInvoke. The matching finished handler updates the step icons
 * and then either starts the next step or shows the error. Step 1 requests a wait time from the
 * PCB, step 2 waits for the PCB's confirmation while a countdown ticks, and step 3 reports success
 * and schedules the window to close. The break flag is shared across threads and polled by the
 * workers, and closing is refused until the work has finished.
 */
#region Using Directives

using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using WELLERO.Model;
using VelviBex.ViewModel;
using VelviBex.Utils;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using System.Threading;

#endregion Using Directives

namespace VelviBex.View.Dialogs
{
    public partial class ProgrammingRFMDialog : Window
    {
        /// <summary>
        /// Built from the constructor argument; all sending to and waiting on the device goes
        /// through it.
        /// </summary>
        public ProgrammingRFMViewModel ViewModel { get; set; }

        /// <summary>
        /// Carries a worker thread's result to the UI thread; on any failure Success is false and
        /// ErrorMessage holds the text to show.
        /// </summary>
        private class StepExecutionStatus
        {
            public bool Success { get; set; }
            public string ErrorMessage { get; set; }
        }

        /// <summary>
        /// Pack URIs are assigned in the Loaded handler, so they are null until the window has
        /// loaded; the finished handlers and error display build bitmaps from them.
        /// </summary>
        private Uri iSuccessBitmapURI32;
        private Uri iErrorBitmapUR32;
        private Uri iSuccessBitmapURI48;
        private Uri iErrorBitmapURI48;
        private Uri iStopBitmapURI32;

        /// <summary>
        /// The countdown timer is created when step 1 succeeds and stopped in the step 2 handler;
        /// the close timer is created only when step 3 succeeds.
        /// </summary>
        private DispatcherTimer iCloseWindowTimer;
        private DispatcherTimer iCountDownTimer;

        /// <summary>
        /// iDoBreak is written on the UI thread by the Break button and read by the workers, which
        /// also pass it by ref into the wait calls. iWorkFinished decides whether the window may
        /// close.
        /// </summary>
        private bool iDoBreak = false;
        private bool iWorkFinished = false;

        /// <summary>
        /// Seconds to wait, taken from the second byte of the step 1 reply; it is 1 to 255 because
        /// zero is rejected.
        /// </summary>
        private int iPCBWaitTime;

        /// <summary>
        /// Set only in the step 3 handler and handed to the view model when the window closes.
        /// </summary>
        private bool iRegisteringSuccessful = false;

        public ProgrammingRFMDialog(VEInVDProperties ve)
        {
            InitializeComponent();
            ViewModel = new ProgrammingRFMViewModel(ve);
            DataContext = ViewModel;
            // Subscribing here starts the sequence once the window is shown, not while it is being
            // constructed.
            this.Loaded += new RoutedEventHandler(FlashLoadingDialog_Loaded);
        }

        private void RibbonWindow_Closing(object sender, CancelEventArgs e)
        {
            // Cancelling while a step runs stops the Exit button and the window's close box from
            // ending the sequence midway. Once finished, the close reports the registration
            // result.
            if (!iWorkFinished)
                e.Cancel = true;
            else
            {
                UpdateVE();
            }
        }

        /// <summary>
        /// Puts the dialog into the "step 1 running" state and starts the first worker thread.
        /// </summary>
        private void FlashLoadingDialog_Loaded(object sender, RoutedEventArgs e)
        {
            iSuccessBitmapURI32 = new Uri("pack://application:,,,/Resources/Icons/32/OKIcon.png");
            iErrorBitmapUR32 = new Uri("pack://application:,,,/Resources/Icons/32/ErrorExclamationIcon.png");
            iSuccessBitmapURI48 = new Uri("pack://application:,,,/Resources/Icons/48/OKIcon.png");
            iErrorBitmapURI48 = new Uri("pack://application:,,,/Resources/Icons/48/ErrorExclamationIcon.png");
            iStopBitmapURI32 = new Uri("pack://application:,,,/Resources/Icons/32/StopIcon.png");

            imageStep1.Visibility = Visibility.Hidden;
            progressBarStep1.Visibility = Visibility.Visible;

            btnExit.IsEnabled = false;
            btnBreakTryAgain.Content = ProgrammingRFMDialog_Res.btnBreakTryAgain_Break_Content;

            // The wait cursor overrides the whole application; it is cleared only by
            // SetErrorStatus or by step 3 success.
            Mouse.OverrideCursor = Cursors.Wait;

            iDoBreak = false;
            new Thread(new ThreadStart(Step1Thread)).Start();
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The same button is Break while a sequence runs and Try Again after an error; its role is
        /// read back from its current content text.
        /// </summary>
        private void btnBreakTryAgain_Click(object sender, RoutedEventArgs e)
        {
            if (btnBreakTryAgain.Content.ToString().Equals(ProgrammingRFMDialog_Res.btnBreakTryAgain_TryAgain_Content))
            {
                panelStatusMessageAndIcon.Visibility = Visibility.Hidden;

                imageStep1.Visibility = Visibility.Hidden;
                progressBarStep1.Visibility = Visibility.Visible;

                // Resets all three step icons so results from the failed run do not linger.
                LoadStopIconForAllImages();

                btnExit.IsEnabled = false;
                btnBreakTryAgain.Content = ProgrammingRFMDialog_Res.btnBreakTryAgain_Break_Content;

                Mouse.OverrideCursor = Cursors.Wait;

                // iWorkFinished must go back to false so that closing is blocked again during the
                // new run.
                iWorkFinished = false;
                iDoBreak = false;
                new Thread(new ThreadStart(Step1Thread)).Start();
            }
            else if (btnBreakTryAgain.Content.ToString().Equals(ProgrammingRFMDialog_Res.btnBreakTryAgain_Break_Content))
            {
                // Only raises the flag; the running worker notices it at its next check, throws,
                // and ends up in the error display.
                iDoBreak = true;
            }
        }

        #region COUNT DOWN TIMER
        private void iCloseWindowTimer_Tick(object sender, EventArgs e)
        {
            iCloseWindowTimer.Stop();
            iCloseWindowTimer.IsEnabled = false;

            Close();
        }

        /// <summary>
        /// Counts down from the displayed text and never goes below zero. Example: a wait time of 5
        /// shows 4 first, and after four ticks it shows 0 in red.
        /// </summary>
        private void iCountDownTimer_Tick(object sender, EventArgs e)
        {
            int i = int.Parse(counterStep2.Text);
            if (i > 0)
                i--;

            counterStep2.Text = i.ToString();

            if (i == 0)
            {
                counterStep2.Foreground = Brushes.Red;
            }
        }
        #endregion COUNT DOWN TIMER

        #region HELPERS

        private void UpdateVE()
        {
            ViewModel.UpdateRFMRegisteredStateInVE(iRegisteringSuccessful);
        }

        #region STEP EXECUTION
        /// <summary>
        /// Sleeps, sends, sleeps, then waits for the reply, checking the break flag between each
        /// step. The reply must be exactly two bytes, with [0] equal to 1 and [1] nonzero. Example:
        /// {1, 30} stores 30 seconds, while {1, 0} gives the invalid-wait-time error.
        /// </summary>
        private void Step1Thread()
        {
            StepExecutionStatus status = new StepExecutionStatus();
            try
            {
                Thread.Sleep(1000);

                if (iDoBreak) DoBreak();
                ViewModel.SendSetNetDevice();
                if (iDoBreak) DoBreak();
                Thread.Sleep(1000);
                if (iDoBreak) DoBreak();
                byte[] data;
                // The wait is given iDoBreak by ref so it can see a break raised during the wait;
                // data is read only when it returns true.
                bool res = ViewModel.WaitForSetNetDeviceReturn(out data, ref iDoBreak);
                if (iDoBreak) DoBreak();

                status.Success = res;

                if (!res)
                    status.ErrorMessage = ProgrammingRFMDialog_Res.ErrorMessage_TimeoutDuringDataPreparation;
                else
                {
                    if (data.Length != 2)
                    {
                        status.Success = false;
                        status.ErrorMessage = ProgrammingRFMDialog_Res.ErrorMessage_PCBReturnedInvalidDataStructure;
                    }
                    else if (data[0] != 1)
                    {
                        status.Success = false;
                        status.ErrorMessage = ProgrammingRFMDialog_Res.ErrorMessage_PCBReturneIinvalidWaitState;
                    }
                    else if (data[1] == 0)
                    {
                        status.Success = false;
                        status.ErrorMessage = ProgrammingRFMDialog_Res.ErrorMessage_PCBReturneIinvalidWaitTime;
                    }
                    else
                    {
                        // [1] - Time in seconds to wait for the confirmation.

                        iPCBWaitTime = data[1];
                    }
                }
            }
            catch (Exception ex)
            {
                status.Success = false;
                status.ErrorMessage = ex.Message;
            }

            // WPF controls may only be touched on the UI thread, so the result is marshalled there
            // instead of being handled on this thread.
            Dispatcher.BeginInvoke(new ParameterizedThreadStart(Step1ThreadFinished), status);
        }

        private void Step1ThreadFinished(object stat)
        {
            progressBarStep1.Visibility = Visibility.Hidden;
            imageStep1.Visibility = Visibility.Visible;

            StepExecutionStatus status = (StepExecutionStatus)stat;
            if (status.Success)
            {
                BitmapImage bi = new BitmapImage();
                bi.BeginInit();
                bi.UriSource = iSuccessBitmapURI32;
                bi.EndInit();

                imageStep1.Source = bi;

                imageStep2.Visibility = Visibility.Hidden;
                progressBarStep2.Visibility = Visibility.Visible;
                counterStep2.Visibility = Visibility.Visible;
                // The counter starts one below the wait time, so a wait of 30 shows 29.
                counterStep2.Text = (iPCBWaitTime - 1).ToString();

                iCountDownTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
                iCountDownTimer.Tick += new EventHandler(iCountDownTimer_Tick);
                iCountDownTimer.Start();

                // The countdown runs on the dispatcher while the confirmation wait runs on this
                // new thread.
                new Thread(new ThreadStart(StepThread2)).Start();
            }
            else
            {
                SetErrorStatus(imageStep1, status.ErrorMessage);
            }
        }

        /// <summary>
        /// Waits up to the PCB's wait time plus 10 seconds. The reply may be one or two bytes, and
        /// only [0] matters: 2 means success, 3 and 4 have their own messages, and any other value
        /// is invalid. Example: {2} succeeds and {5, 0} gives the invalid-status error.
        /// </summary>
        private void StepThread2()
        {
            StepExecutionStatus status = new StepExecutionStatus();
            try
            {
                if (iDoBreak) DoBreak();
                Thread.Sleep(100);
                if (iDoBreak) DoBreak();

                byte[] data;
                bool res = ViewModel.WaitForSetNetDeviceReturn(out data, TimeSpan.FromSeconds(iPCBWaitTime + 10), ref iDoBreak);
                if (iDoBreak) DoBreak();

                // When the wait returns true and [0] is 2, none of the branches below run, so this
                // true stands as the result.
                status.Success = res;

                if (!res)
                    status.ErrorMessage = ProgrammingRFMDialog_Res.ErrorMessage_TimeoutDuringWaitingForPCBConfirmation;
                else
                {
                    if (data.Length != 1 && data.Length != 2)
                    {
                        status.Success = false;
                        status.ErrorMessage = ProgrammingRFMDialog_Res.ErrorMessage_PCBReturnedInvalidDataStructure;
                    }
                    else if (data[0] == 3)
                    {
                        status.Success = false;
                        status.ErrorMessage = ProgrammingRFMDialog_Res.ErrorMessage_DeviceWasNotProgrammedInSpecifiedTime;
                    }
                    else if (data[0] == 4)
                    {
                        status.Success = false;
                        status.ErrorMessage = ProgrammingRFMDialog_Res.ErrorMessage_DeviceTypeDoesNotMatchProgrammedElementType;
                    }
                    else if (data[0] != 2)
                    {
                        status.Success = false;
                        status.ErrorMessage = ProgrammingRFMDialog_Res.ErrorMessage_PCBReturnedInvalidStatusCode;
                    }
                }
            }
            catch (Exception ex)
            {
                status.Success = false;
                status.ErrorMessage = ex.Message;
            }

            Dispatcher.BeginInvoke(new ParameterizedThreadStart(Step2ThreadFinished), status);
        }

        private void Step2ThreadFinished(object stat)
        {
            StepExecutionStatus status = (StepExecutionStatus)stat;

            // The countdown is stopped on both success and failure, so it never keeps ticking
            // after step 2 ends.
            progressBarStep2.Visibility = Visibility.Collapsed;
            imageStep2.Visibility = Visibility.Visible;
            counterStep2.Visibility = Visibility.Hidden;
            iCountDownTimer.Stop();
            iCountDownTimer.IsEnabled = false;

            if (status.Success)
            {
                BitmapImage bi = new BitmapImage();
                bi.BeginInit();
                bi.UriSource = iSuccessBitmapURI32;
                bi.EndInit();

                imageStep2.Source = bi;

                imageStep3.Visibility = Visibility.Hidden;
                progressBarStep3.Visibility = Visibility.Visible;
                new Thread(new ThreadStart(StepThread3)).Start();
            }
            else
            {
                SetErrorStatus(imageStep2, status.ErrorMessage);
            }
        }

        /// <summary>
        /// Does no device work; it reports success after a 200 ms pause unless an exception is
        /// caught.
        /// </summary>
        private void StepThread3()
        {
            StepExecutionStatus status = new StepExecutionStatus { Success = false };
            try
            {
                Thread.Sleep(200);

                status.Success = true;
            }
            catch (Exception ex)
            {
                status.Success = false;
                status.ErrorMessage = ex.Message;
            }

            Dispatcher.BeginInvoke(new ParameterizedThreadStart(Step3ThreadFinished), status);
        }

        private void Step3ThreadFinished(object stat)
        {
            progressBarStep3.Visibility = Visibility.Hidden;
            imageStep3.Visibility = Visibility.Visible;

            StepExecutionStatus status = (StepExecutionStatus)stat;

            // Cleared first, so any path other than success leaves the reported result false.
            iRegisteringSuccessful = false;

            if (status.Success)
            {
                iRegisteringSuccessful = true;
                BitmapImage bi = new BitmapImage();
                bi.BeginInit();
                bi.UriSource = iSuccessBitmapURI32;
                bi.EndInit();

                imageStep3.Source = bi;

                statusText.Text = ProgrammingRFMDialog_Res.statusText_Status_Text; ;
                statusText.FontSize = 18;

                // Both buttons are hidden, so after success the window can only be closed by the
                // timer below.
                btnExit.Visibility = Visibility.Hidden;
                btnBreakTryAgain.Visibility = Visibility.Hidden;

                bi = new BitmapImage();
                bi.BeginInit();
                bi.UriSource = iSuccessBitmapURI48;
                bi.EndInit();
                imageStatus.Source = bi;

                panelStatusMessageAndIcon.Visibility = Visibility.Visible;

                // Closes the window one second later; the tick handler stops the timer before
                // calling Close. iWorkFinished is set further down in this same handler, so it is
                // already true when the tick lets the close through.
                iCloseWindowTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
                iCloseWindowTimer.Tick += new EventHandler(iCloseWindowTimer_Tick);
                iCloseWindowTimer.Start();

                Media.PlaySuccessSound();

                iWorkFinished = true;

                Mouse.OverrideCursor = null;
            }
            else
            {
                SetErrorStatus(imageStep3, status.ErrorMessage);
            }
        }

        /// <summary>
        /// Shared failure display: marks the failing step's image, enables Exit, and turns the
        /// button into Try Again. It also sets iWorkFinished so the window may close, which then
        /// reports the current iRegisteringSuccessful.
        /// </summary>
        private void SetErrorStatus(Image imgToError, string errorMessage)
        {
            btnExit.IsEnabled = true;
            btnBreakTryAgain.Content = ProgrammingRFMDialog_Res.btnBreakTryAgain_TryAgain_Content;

            BitmapImage bi = new BitmapImage();
            bi.BeginInit();
            bi.UriSource = iErrorBitmapUR32;
            bi.EndInit();
            imgToError.Source = bi;

            bi = new BitmapImage();
            bi.BeginInit();
            bi.UriSource = iErrorBitmapURI48;
            bi.EndInit();
            statusText.Text = errorMessage;
            imageStatus.Source = bi;

            panelStatusMessageAndIcon.Visibility = Visibility.Visible;

            iWorkFinished = true;

            Mouse.OverrideCursor = null;

            Media.PlayErrorSound();
        }

        #endregion STEP EXECUTION

        /// <summary>
        /// Throwing unwinds the worker into its catch block, where this resource message becomes
        /// the shown error.
        /// </summary>
        private void DoBreak()
        {
            throw new Exception(ProgrammingRFMDialog_Res.ExceptionMessage_BreakByUser);
        }
        /// <summary>
        /// One BitmapImage instance is shared by all three step images.
        /// </summary>
        private void LoadStopIconForAllImages()
        {
            BitmapImage bi = new BitmapImage();
            bi.BeginInit();
            bi.UriSource = iStopBitmapURI32;
            bi.EndInit();

            imageStep1.Source = bi;
            imageStep2.Source = bi;
            imageStep3.Source = bi;
        }

        #endregion HELPERS
    }
}
