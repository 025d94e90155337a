using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using VelviBex.ServerManagement.Classes.ServerCommands;

namespace VelviBex.ServerManagement.Classes.ServerCommands
{
    /// <summary>
    /// Runs a queue of commands one at a time on a dispatcher. Each command is queued up front at
    /// Inactive priority and is released only after the previous one finished without throwing.
    /// </summary>
    class CommandRunner
    {
        /// <summary>
        /// Indicates whether all operations were finished without any erros
        /// </summary>
        public bool Success { get; protected set; }
        /// <summary>
        /// Gets message of last exception if success is false
        /// </summary>
        public string ErrorMessage { get; protected set; }
        /// <summary>
        /// Event raised before each step
        /// </summary>
        public event StepExecutionStartHandler StepExecutionStart;
        public delegate void StepExecutionStartHandler();
        /// <summary>
        /// Event raised after each step finished even by exception ore by succesfull execution
        /// </summary>
        public event StepExecutionFinishedHandler StepExecutionFinished;
        public delegate void StepExecutionFinishedHandler();
        /// <summary>
        /// Event raised when exception occured
        /// </summary>
        public event StepExecutionExceptionHandler StepExecutionException;
        public delegate void StepExecutionExceptionHandler(CommandInfo command, Exception x);
        /// <summary>
        /// List of BasicCommands/ScriptCommands
        /// </summary>
        public List<CommandInfo> CommandQueue { get; protected set; }
        /// <summary>
        /// Dispatcher to be used to push CommandSteps
        /// </summary>
        public Dispatcher Dispatcher { get; protected set; }
        /// <summary>
        /// Current executing operations, used to abort all if something fails
        /// </summary>
        DispatcherOperation[] pendingCommands = null;

        /// <summary>
        /// Creates object which can used to execute steps in queue.
        /// </summary>
        /// <param name="dispatcher">Dispatcher to send steps to</param>
        /// <param name="commandQueue">Queue of BasicCommands/ScriptCommands to execute by steps</param>
        public CommandRunner(Dispatcher dispatcher, List<CommandInfo> commandQueue)
        {
            Success = false;
            ErrorMessage = null;
            CommandQueue = commandQueue;
            Dispatcher = dispatcher;
            // One operation slot per queued command. With a null queue the array stays null and
            // ExecuteSteps does nothing.
            if (CommandQueue != null)
                pendingCommands = new DispatcherOperation[CommandQueue.Count];
        }
        /// <summary>
        /// Raises event StepExecutionStart
        /// </summary>
        protected void OnStepExecutionStart()
        {
            // Handler exceptions are swallowed so a faulty subscriber cannot break the step
            // sequence or skip the finished notification.
            try
            {
                if (StepExecutionStart != null)
                    StepExecutionStart();
            }
            catch { }
        }
        /// <summary>
        /// Raises event StepExecutionFinished
        /// </summary>
        protected void OnStepExecutionFinished()
        {
            try
            {
                if (StepExecutionFinished != null)
                    StepExecutionFinished();
            }
            catch { }
        }
        /// <summary>
        /// Raises event StepExecutionException
        /// </summary>
        /// <param name="command">BasicCommand/ScriptCommand to execute</param>
        /// <param name="x">Excpetion raised</param>
        protected void OnStepExecutionException(CommandInfo command, Exception x)
        {
            try
            {
                if (StepExecutionException != null)
                {
                    StepExecutionException(command, x);
                }
            }
            catch { }
        }
        /// <summary>
        /// Begins to sequentially execute BasicCommands/ScriptCommands in CommandQueue
        /// </summary>
        public void ExecuteSteps()
        {
            // Queue every command at Inactive priority, which the dispatcher never runs until the
            // priority is raised. Slots keep queue order, so raising the first Inactive one keeps
            // execution sequential.
            for (int i = 0; CommandQueue != null && i < CommandQueue.Count; i++)
            {
                pendingCommands[i] = Dispatcher.BeginInvoke(new CommandStep(ExecuteStep),
                                                   DispatcherPriority.Inactive,
                                                   new object[] { CommandQueue[i] });
            }
            // Releases only the first command. Each later one is released by its predecessor after
            // it succeeds.
            ScheduleNextOperation();
        }
        public delegate void CommandStep(CommandInfo command);
        /// <summary>
        /// Executes one BasicCommand/ScriptCommand from CommandQueue
        /// </summary>
        private void ExecuteStep(CommandInfo command)
        {
            if (command != null)
            {
                // Start and Finished are raised only for non-null commands, and Finished is raised
                // on both the success and the failure path.
                OnStepExecutionStart();
                try
                {
                    System.Diagnostics.Trace.WriteLine("Executing background command: " + ((command is ScriptCommand) ? "ScriptCommand (" + (command as ScriptCommand).scriptType.ToString() + " " + (((command as ScriptCommand).parameters != null) && ((command as ScriptCommand).parameters.Count > 0) ? (command as ScriptCommand).parameters[0].ToString() : "") + ((((command as ScriptCommand).parameters != null) && ((command as ScriptCommand).parameters.Count > 1) ? (command as ScriptCommand).parameters[1].ToString() : "")) + ((((command as ScriptCommand).parameters != null) && ((command as ScriptCommand).parameters.Count > 2) ? (command as ScriptCommand).parameters[2].ToString() : "")) + ")" : ((command is BasicCommand) ? "BasicCommand (" + (command as BasicCommand).commandId.ToString() + ")" : "<unknown>")));
                    
                    command.Run();
                    Success = true;

                    // The next command is released only after Run returned without throwing, so
                    // one failure stops the rest of the queue.
                    ScheduleNextOperation();
                }
                catch (Exception x)
                {
                    Success = false;
                    ErrorMessage = x.Message;
                    // Aborting every remaining Inactive operation stops the chain, and the
                    // exception handler runs after the queue is already cancelled.
                    CancelPendingOperations();
                    OnStepExecutionException(command, x);
                }
                OnStepExecutionFinished();
            }
        }
        /// <summary>
        /// Aborts all BasicCommands/ScriptCommands but first one which is currently running
        /// </summary>
        private void CancelPendingOperations()
        {
            if (pendingCommands != null)
            {
                foreach (DispatcherOperation d in pendingCommands)
                    d.Abort();
            }
        }
        /// <summary>
        /// Starts executing first BasicCommands/ScriptCommand if previous one is finished
        /// </summary>
        private void ScheduleNextOperation()
        {
            // Raises just one operation to ContextIdle. Already finished or aborted operations no
            // longer hold Inactive priority, so they are passed over.
            if (pendingCommands != null)
            {
                foreach (DispatcherOperation d in pendingCommands)
                    if (d.Priority == DispatcherPriority.Inactive)
                    {
                        d.Priority = DispatcherPriority.ContextIdle;
                        break;
                    }

            }

        }


    }
}
