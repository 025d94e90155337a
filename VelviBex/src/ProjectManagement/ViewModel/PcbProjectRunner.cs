/*
 * Programs a project onto the board in three steps. StartFlashProgramming prepares the data,
 * fetches flash info and sends the start command. WriteRamRom then writes the index tables,
 * vectors, security, cloud data and project, and EndFlashProgramming sends the end command, syncs
 * the ROM vector and starts RAM querying. The start step finishes through callbacks; the other two
 * are synchronous and run inside its callback, each firing its own status event, while progress
 * goes out through PrepareProcessProgress and WriteProcessProgress.
 */
using System;

using System.Windows;
using System.Windows.Controls;

using VelviBex.Model;
using VelviBex.ProjectManagement.Model;
using VelviBex.ViewModel;
using VelviBex.ProjectManagement.View;
using VelviBex.ViewModel.Dialogs;

namespace VelviBex.ProjectManagement.ViewModel
{
    class PcbProjectRunner
    {
        public delegate void UpdateStatus(StepExecutionStatus s);
        public event UpdateStatus StartFlashProgrammingStatus;
        public event UpdateStatus WriteRamRomStatus;
        public event UpdateStatus EndFlashProgrammingStatus;
        public Action<int> WriteProcessProgress;
        public Action<double> PrepareProcessProgress;

        private ApplicationMainViewModel applicationMainViewModel;
        private RunProject rp;
        private PcbProjectLoader pcbProjectLoader;
        private FlashProgrammingViewModel flashProgrammingViewModel;

        /// <summary>
        /// Only MemVectorSizeOverflowException becomes a failed status with its message; any other
        /// exception propagates, and on success Message stays null.
        /// </summary>
        public StepExecutionStatus CheckRamRomSize()
        {
            StepExecutionStatus ret = new StepExecutionStatus() { Success = true };

            try
            {
                flashProgrammingViewModel.CheckRamRomSize();

            }
            catch (VelviBex.Model.MemVectorSizeOverflowException e)
            {
                ret.Success = false;
                ret.Message = e.Message;
            }

            return ret;
        }

        public PcbProjectRunner(VelviBex.ViewModel.ApplicationMainViewModel a, RunProject runProject)
        {
            applicationMainViewModel = a;
            pcbProjectLoader = new PcbProjectLoader(a);
            flashProgrammingViewModel = new VelviBex.ViewModel.Dialogs.FlashProgrammingViewModel(a);
            rp = runProject;
        }

        public void RunProject(ProjectModel pm, Action<StepExecutionStatus> callback)
        {
            // The write and end steps run only if starting succeeded, and each stops the chain on
            // failure. A failed start is reported through StartFlashProgrammingStatus.
            StartFlashProgramming(pm, ret =>
                {

                    if (ret.Success)
                    {
                        ret = WriteRamRom(pm);

                        if (ret.Success)
                            ret = EndFlashProgramming();
                    }
                    else if (StartFlashProgrammingStatus != null)
                        StartFlashProgrammingStatus(ret);
                    callback(ret);
                });
        }

        /// <summary>
        /// A null progress callback is skipped.
        /// </summary>
        private void ProcessProgress(double v, Action<double> progressCallback)
        {
            if (progressCallback != null)
                progressCallback(v);
        }

        private void StartFlashProgramming(ProjectModel pm, Action<StepExecutionStatus> callback)
        {
            var ret = new StepExecutionStatus() { Success = true };
            // Counts preparation progress ticks: 1 before PrepareData, 3 after data is ready, 5
            // after flash info, 6 after the start command, and 7 if a listener is attached.
            double prepare = 0;
            try
            {
                ProcessProgress(++prepare, PrepareProcessProgress);




                // PrepareData gets the same progress callback and answers with a bool; false gives
                // a status with no message, which RunProject passes to
                // StartFlashProgrammingStatus.
                flashProgrammingViewModel.PrepareData(PrepareProcessProgress, pm, q =>
                {
                    if (q)
                    {
                        // putuj s prepare++ da mogu u flashprogromvieuweru implementirati prepare progres
                        ProcessProgress(++prepare, PrepareProcessProgress);

                        System.Threading.Thread.Sleep(100);
                        ProcessProgress(++prepare, PrepareProcessProgress);

                        flashProgrammingViewModel.GetFlashInfo(p =>
                        {
                            // Without the board's flash info the board is not put into programming.
                            if (!p)
                            {
                                callback(new StepExecutionStatus { Success = false, Message = FlashOperationsBaseViewModel_Res.ErrorMessage_PCBDidNotAnswerFlashInfo });
                                return;
                            }
                            ProcessProgress(++prepare, PrepareProcessProgress);
                            System.Threading.Thread.Sleep(100);
                            ProcessProgress(++prepare, PrepareProcessProgress);
                            // The start command goes out only after the board has answered with
                            // flash info.
                            flashProgrammingViewModel.SendFlashProgrammingStart();
                            ProcessProgress(++prepare, PrepareProcessProgress);
                            System.Threading.Thread.Sleep(100);
                            //koliki je po svemu max
                            ret.ProgressMax = flashProgrammingViewModel.CalcPartitionsCount() + (int)prepare;
                            if (StartFlashProgrammingStatus != null)
                            {
                                // The last tick, and the event itself, happen only when
                                // StartFlashProgrammingStatus has a listener.
                                ProcessProgress(++prepare, PrepareProcessProgress);
                                StartFlashProgrammingStatus(ret);
                            }
                            callback(ret);
                        });
                    }
                    else
                        callback(new StepExecutionStatus { Success = q });
                });





            }
            catch (Exception e)
            {
                // An exception thrown while PrepareData is being called fails the step; RunProject
                // then reports it through StartFlashProgrammingStatus.
                ret.Success = false;
                ret.Message = e.Message;
                callback(ret);
            }
        }



        /// <summary>
        /// Writes run in this fixed order; the first exception skips the remaining writes, and a
        /// BrinotiaFileSystemOperationException contributes its ErrorMessage.
        /// </summary>
        private StepExecutionStatus WriteRamRom(ProjectModel pm)
        {
            var ret = new StepExecutionStatus() { Success = true };
            try
            {
                int c = flashProgrammingViewModel.CalcPartitionsCount();
                flashProgrammingViewModel.WriteRomIndexTable(WriteProcessProgress);
                flashProgrammingViewModel.WriteRamIndexTable(WriteProcessProgress);
                flashProgrammingViewModel.WriteRomVector(WriteProcessProgress);
                flashProgrammingViewModel.WriteRamVectorMaskTable(WriteProcessProgress);
                flashProgrammingViewModel.WriteSecurity(WriteProcessProgress, pm);
                flashProgrammingViewModel.WriteCloud(WriteProcessProgress, pm);
                flashProgrammingViewModel.WriteProject(WriteProcessProgress);

            }
            catch (VelviBex.Model.BrinotiaFileSystem.BrinotiaFileSystemOperationException e)
            {
                ret.Success = false;
                ret.Message = e.ErrorMessage;
            }
            catch (Exception e)
            {
                ret.Success = false;
                ret.Message = e.Message;
            }

            if (WriteRamRomStatus != null)
                WriteRamRomStatus(ret);

            return ret;
        }

        /// <summary>
        /// Sends the end command, syncs the ROM vector and starts RAM querying with 100 ms pauses
        /// between them; an exception skips whatever follows.
        /// </summary>
        private StepExecutionStatus EndFlashProgramming()
        {
            var ret = new StepExecutionStatus() { Success = true };
            try
            {
                System.Threading.Thread.Sleep(100);
                flashProgrammingViewModel.SendFlashProgrammingEnd();
                System.Threading.Thread.Sleep(100);
                flashProgrammingViewModel.SynchronizeRomVectorToRemoteControl();
                System.Threading.Thread.Sleep(100);
                flashProgrammingViewModel.StartRamQuerying();
            }
            catch (Exception e)
            {
                ret.Success = false;
                ret.Message = e.Message;
            }

            if (EndFlashProgrammingStatus != null)
                EndFlashProgrammingStatus(ret);

            return ret;
        }


        /// <summary>
        /// Besides reading the settings, this stops RAM querying and disables remote control on the
        /// main view model.
        /// </summary>
        public VelviBex.IL.UserSettingsDTO GetUserSettingsDTO()
        {
            VelviBex.IL.UserSettingsDTO ret = applicationMainViewModel.GetUserSettingsDTO();
            applicationMainViewModel.RemoteControlViewModel.StopRamQuerying();
            applicationMainViewModel.RemoteControlViewModel.IsRemoteControlEnabled = false;
            return ret;


        }

        public void RestoreUserSettingsOnRemote(VelviBex.IL.UserSettingsDTO userSettings)
        {
            applicationMainViewModel.RestoreUserSettingsOnRemote(userSettings);
            
        }

        public void PopulateUserSettingsOnProject(VelviBex.IL.UserSettingsDTO userSettings)
        {
            applicationMainViewModel.PopulateUserSettingsOnProject(userSettings);
        }
    }
}
