using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VelviBex.Model;
using System.Threading;
using VelviBex.ServerManagement.Classes.ServerCommands;

namespace VelviBex.ServerManagement.Classes.ServerCommands
{
    /// <summary>
    /// Runs a named script on the board and turns its text reply into lines, setting
    /// ExecutionStatus from the first line.
    /// </summary>
    class ScriptCommand : CommandInfo
    {
        public ScriptType scriptType;
        public delegate void HanldeResponse(ScriptType t, List<string> s, bool executionStatus);
        /// <summary>
        /// Event hanlde call after receiving respose, gives back respose
        /// List contains items: error message, script name, script paramteres/return data
        /// </summary>
        public event HanldeResponse OnResponse;
        /// <summary>
        /// Setting this only adds a handler, so assigning twice registers both handlers.
        /// </summary>
        public HanldeResponse ResponseMethod
        {
            set
            {
                OnResponse += value;
            }
        }
        /// <summary>
        /// Sends commandToExecute and waits for reply.
        /// </summary>
        /// <param name="command">Command code.</param>
        /// <returns>true - if reply received</returns>
        private bool Run(byte[] commandToExecute, out byte[] data)
        {
            data = null;
            ConToPcb.Singleton.RunScript(commandToExecute);
            // Short pause after sending, before the reply wait begins.
            Thread.Sleep(100);
            if (TimeoutGranulationMiliseconds > 0)
            {
                // The total budget is counted in milliseconds and split into granulation-sized
                // waits, with progress reported after each miss. For example, 10 s with 2000 ms
                // slices gives reports of 8000, 6000, 4000, 2000 and 0, then one more wait and a
                // final report of -2000 before the loop gives up.
                int timeToSleep = TimeoutSec * 1000;
                while (timeToSleep >= 0)
                {
                    //returns true  when got response
                    if (ConToPcb.Singleton.WaitForEvent(RecCommandsEvents.RunScript, TimeSpan.FromMilliseconds(TimeoutGranulationMiliseconds), out data))
                        return true;
                    else
                    {
                        timeToSleep -= TimeoutGranulationMiliseconds;
                        OnCommandProgress(timeToSleep);
                        //continue wait
                        continue;
                    }
                }

                //timeout
                return false;
            }
            else
            {
                return ConToPcb.Singleton.WaitForEvent(RecCommandsEvents.RunScript, TimeSpan.FromSeconds(TimeoutSec), out data);
            }
        }
        /// <summary>
        /// Runs command, waits for reply
        /// </summary>
        public override void Run() 
        {
            byte[] response;
            byte[] transmitBuffor = PrepareCommand();
            // No reply within the timeout is reported as an exception, which stops a CommandRunner
            // queue.
            if (!Run(transmitBuffor, out response))
                throw new CommandTimeoutException();

            List<string> responseList = null;
            responseList = ParseResponse(response);

            
            // On error, "Script" and the script type name are put in front of the reply lines, so
            // handlers see the error header first.
            if (!ExecutionStatus)
            {
                responseList.Insert(0, "Script");
                responseList.Insert(1, this.scriptType.ToString());
            }

            if (OnResponse != null)
            {
                OnResponse(scriptType, responseList, ExecutionStatus);
            }
        }
        
        /// <summary>
        /// Prepares data to be send
        /// </summary>
        /// <returns></returns>
        protected override byte[] PrepareCommand()
        {
            List<byte> bytes = new List<byte>();            
            // The first byte tells the board the timeout. Zero or negative values fall back to 10,
            // and values above 255 make Convert.ToByte throw.
            bytes.Add(Convert.ToByte(TimeoutSec > 0 ? TimeoutSec : 10));
            AddBytes(scriptType.ToString(), ref bytes);
            AddParameters(ref bytes);
            return bytes.ToArray();
        }
        /// <summary>
        /// Parse data received
        /// </summary>
        /// <param name="data">Data to be parsed</param>
        /// <returns></returns>
        protected override List<string> ParseResponse(byte[] data)
        {
            List<string> responseList = responseList = new List<string>();
            // A null reply gives an empty list and leaves ExecutionStatus unchanged.
            if (data != null)
            {
                string responseString = Encoding.ASCII.GetString(data);
                List<string> lines = new List<string>(responseString.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries));
                string errorPrefix = ServerManagement_Res.Error;
                if (lines.Count == 0)
                    return responseList;
                // Error is detected by the first line starting with the resource error prefix. An
                // all-empty reply leaves no lines and gives an empty list.
                if (String.Compare(lines.First(), 0, errorPrefix, 0, errorPrefix.Length) == 0)
                {
                    ExecutionStatus = false;
                }
                else
                {
                    //Firmware can return an error that isn't refer to the START message
                    //parse Reply from IDLE cycle. This will not detect error reply comming from idle cycle (reading pb or something)
                    //this executionStatus style works only for IDLE cycle comms as post works for START message
                    int idleReply = 0;
                    List<string> firstLineSplit = new List<string>(lines[0].Split(new char[] { ' ' }));
                    // A leading number on the first line is a status code. Nonzero marks failure.
                    // Zero is stripped off and the rest of that line is moved to the end of the
                    // list, so "0 a b" followed by "c" becomes "c" followed by "a b".
                    if (Int32.TryParse(firstLineSplit.First(), out idleReply))
                    {
                        if (idleReply != 0)
                        {
                            ExecutionStatus = false;
                        }
                        else
                        {
                            firstLineSplit.RemoveAt(0);
                            lines.RemoveAt(0);
                            lines.Add(string.Join(" ", firstLineSplit));
                        }
                    }
                }
                responseList.AddRange(lines);

            }
            return responseList;
        }
        
        /// <summary>
        /// Check if execution was succesful.
        /// </summary>
        /// <param name="returnedType">Type of executed commnad</param>
        /// <param name="responseList">List of response parameters</param>
        /// <param name="executionStatus">Execution status used to check errors, parse errors are not responded with execution status</param>
        /// <param name="expectedType">Type of expeted command to indentify response</param>
        /// <param name="expectedResponseLength">Length of expected response. -1 if no expectation</param>
        /// <returns>True if command execution was not succesful, ohterwise false.</returns>
        public static bool CheckError(ScriptType returnedType, List<string> responseList, bool executionStatus, ScriptType expectedType, int expectedResponseLength)
        {
            // Returns true for an error: wrong script type, failed status, or, when a positive
            // length is expected, a null list or one with fewer lines than expected.
            return !(expectedType == returnedType && executionStatus != false)
                || (expectedResponseLength > 0 && (responseList == null || responseList.Count < expectedResponseLength));
        }
    }
}
