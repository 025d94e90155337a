using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VelviBex.ServerManagement.Classes.ServerCommands;

namespace VelviBex.ServerManagement.Classes.ServerCommands
{
    /// <summary>
    /// Base for commands sent to the controller board; subclasses build the bytes, send them and
    /// parse the reply into string lines.
    /// </summary>
    public abstract class CommandInfo
    {
        //--------general--------
        /// <summary>
        /// Command timeout in seconds
        /// </summary>
        public int TimeoutSec { get; set; }
        /// <summary>
        /// Shows command execution status - if true finished succesfully, otherwise an error detected
        /// </summary>
        public bool ExecutionStatus { get; protected set; }
        /// <summary>
        /// After progress granulation miliseconds notify about progress
        /// </summary>
        public int TimeoutGranulationMiliseconds { get; set; }
        /// <summary>
        /// When trying to run osc waits for reply. If this way is to slow you can divide wait for reply into smaller waits wchich give granulation notifications of progress in seconds
        /// </summary>
        public static event CommandProgressHandler CommandProgress;
        public delegate void CommandProgressHandler(int remainigMilieconds);
        /// <summary>
        /// Call progress event with specified timeout in miliseconds
        /// </summary>
        /// <param name="remainingMiliseconds"></param>
        protected static void OnCommandProgress(int remainingMiliseconds)
        {
            if (CommandProgress != null)
                CommandProgress(remainingMiliseconds);
        }

        public CommandInfo() 
        { 
            // Defaults: strings are length-prefixed, a ten second timeout, status starts as
            // success, and zero granulation means one single wait with no progress reports.
            AddLength = true;
            TimeoutSec = 10;
            ExecutionStatus = true;
            TimeoutGranulationMiliseconds = 0;
        }
 
        public bool AddLength { get; set; }

        public List<Object> parameters;
        /// <summary>
        /// With AddLength set, each string is sent as one length byte followed by its ASCII bytes,
        /// so "abc" becomes 3,'a','b','c'. A length above 255 wraps in the byte cast.
        /// </summary>
        protected void AddBytes(string s, ref List<byte> bytes)
        {
            if (AddLength)
            {
                bytes.Add((byte)s.Length);
            }
            bytes.AddRange(Encoding.ASCII.GetBytes(s));
        }
        /// <summary>
        /// Parameters are written in list order. Strings get the AddLength prefix, and any other
        /// value is appended as a raw byte array.
        /// </summary>
        protected void AddParameters(ref List<byte> bytes)
        {
            if (parameters != null)
            {
                foreach (var v in parameters)
                {
                    if (v is string) AddBytes(v as string, ref bytes);
                    else bytes.AddRange(v as byte[]);
                }
            }
        }

        protected abstract byte[] PrepareCommand(); //build a transmission bytes
        public abstract void Run();  //build transmission bytes, send request and wait for reply 
        /// <summary>
        /// The returned list is what OnResponse receives, so its line order is part of the contract
        /// with handlers.
        /// </summary>
        protected abstract List<string> ParseResponse(byte[] data); //parse data from transmit buffer into list<string> object. This object is used later when calling event handler: OnResponse or will be returned as function parameter;
    }
}
