/*
 * Sends one request to the board through the shared ConToPcb connection and turns the reply into a
 * list of strings for subscribers. Run picks the send call by commandId, and then RunCallback
 * blocks until the reply for that same id arrives or the timeout runs out. ParseResponse decodes
 * the reply in a way that depends on commandId. CheckError lets a handler check the id and length
 * of what it received.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using VelviBex.Model;

namespace VelviBex.ServerManagement.Classes.ServerCommands
{
    public class BasicCommand : CommandInfo
    {
		public event HanldeResponse OnResponse;
        /// <summary>
        /// Selects both the send branch in Run and the decoding branch in ParseResponse, so it must
        /// be set before Run is called.
        /// </summary>
        public RecCommandsEvents commandId;
		/// <summary>
		/// Each assignment adds another handler rather than replacing earlier ones, so setting it
		/// twice makes both handlers run.
		/// </summary>
		public HanldeResponse ResponseMethod { set { OnResponse += value; } }
        /// <summary>
        /// Sends the command and waits on the calling thread for the board's reply, which it
        /// parses and hands to OnResponse; throws CommandTimeoutException when none comes.
        /// </summary>
        public override void Run()
        {
			// Carries the event id and a timeout of TimeoutSec seconds. OutData is only filled in
			// for commands that send parameters.
			CommandHandler header = new CommandHandler()
			{
				MyEvent = commandId,
				// The reply is taken by the wait below, not by the queue's callback.
				Callback = reply => { },
				Timeout = TimeSpan.FromSeconds(TimeoutSec)
			};
			// Drops a reply left from an earlier request of the same command, so the wait below
			// only takes the answer to this one.
			ConToPcb.Singleton.WaitForEvent(commandId, TimeSpan.Zero);

			switch (commandId)
            {
                case RecCommandsEvents.GeoPositionGet:
                    ConToPcb.Singleton.SendGeoPositionGet(header);
                    break;
                case RecCommandsEvents.GeoPositionSet:
			        header.OutData = PrepareCommand();
                    ConToPcb.Singleton.SendGeoPositionSet(header);
                    break;
				case RecCommandsEvents.MainInfo:
                    ConToPcb.Singleton.SendMainInfo(header);
                    break;
                case RecCommandsEvents.MainName:
			        header.OutData = PrepareCommand();
                    ConToPcb.Singleton.SendMainName(header);
                    break;
					
				case RecCommandsEvents.ChangeConnectionAuthKeyRet:
					header.OutData = PrepareCommand();
                    ConToPcb.Singleton.SendNewConnectionAuthorizationKey(header);
                    break;
                case RecCommandsEvents.ProjectInfo:
                    break;

                case RecCommandsEvents.RunScript:
                    break;
            }
			RunCallback(null);
		}

        /// <summary>
        /// Waits for the reply, decodes it and hands it to OnResponse; a timeout throws before any
        /// handler runs.
        /// </summary>
        private void RunCallback(object outData)
        {

            Thread.Sleep(100);

            byte[] data = null;
            List<string> responseList = null;

            if (TimeoutGranulationMiliseconds > 0)
            {
                // Counts down in slices. For TimeoutSec 2 with a 500 ms slice, it waits at 2000,
                // 1500, 1000, 500 and 0, reaches -500, reports that value to OnCommandProgress and
                // then throws.
                int actTimeiut = TimeoutSec * 1000;

                while (actTimeiut >= 0)
                {
			        // The break happens before the subtraction, so a reply in the last slice
			        // leaves actTimeiut at 0 or more and no exception is thrown.
			        if (ConToPcb.Singleton.WaitForEvent(commandId, TimeSpan.FromMilliseconds(TimeoutGranulationMiliseconds), out data))
				        break;

                    actTimeiut -= TimeoutGranulationMiliseconds;

                    OnCommandProgress(actTimeiut);                    
                }
                if (actTimeiut < 0)
                    throw new CommandTimeoutException();
            }
            else
            {
                // With no slice size set, the whole timeout is a single wait and no progress is
                // reported.
                if (!ConToPcb.Singleton.WaitForEvent(commandId, TimeSpan.FromSeconds(TimeoutSec), out data))
                    throw new CommandTimeoutException();
            }

			responseList = ParseResponse(data);

			if (OnResponse != null)
			{
				OnResponse(commandId, responseList);
			}
        }
		
		protected override byte[] PrepareCommand()
		{
			// AddParameters appends the command's parameter bytes into this list. The result
			// becomes header.OutData.
			List<byte> data = new List<byte>();
			AddParameters(ref data);
			return data.ToArray();
		}
		
		protected override List<string> ParseResponse(byte[] data)
		{
			// Commands with no decoding branch return null, and so does MainInfo when data is
			// null.
			List<string> responses = null;
			switch (commandId)
			{
                case RecCommandsEvents.GeoPositionGet:
					float latitude = 0.0f, longitude = 0.0f;
                    // When there is no data, both values stay 0 and are reported as "00.0000".
                    if(null != data && data.Length > 0)
                    {
                        latitude = BitConverter.ToSingle(data, 0);
                        longitude = BitConverter.ToSingle(data, 4);
                    }
                    // The values are formatted with two integer digits, so 5.5 becomes "05.5000".
                    responses = new List<string>(){latitude.ToString("00.0000"), longitude.ToString("00.0000")};
					break;
                case RecCommandsEvents.GeoPositionSet:
    				break;
				case RecCommandsEvents.MainInfo:
					if(null != data)
					{
						responses = new List<string>();
						int i = 0;
						// Each entry is a length byte followed by that many ASCII bytes. For
						// example, {3,'a','b','c',2,'x','y'} gives ["abc","xy"].
						while (i < data.Length)
						{
							int strLen = data[i];
							byte[] tmpComp = new byte[strLen];
							Array.Copy(data, i + 1, tmpComp, 0, strLen);
							string info = System.Text.ASCIIEncoding.ASCII.GetString(tmpComp);
							responses.Add(info);

							i += strLen + 1;
						}
					}
					break;
		        case RecCommandsEvents.MainName:
                    break;
				case RecCommandsEvents.ChangeConnectionAuthKeyRet:
					responses = new List<string>();
					string execRes = ServerManagement_Res.Error;
					// Only a first byte of 1 counts as success. Empty data or any other value
					// reports Error and clears ExecutionStatus.
					if(null != data && data.Length > 0 && data[0] == 1)
					{
						execRes = ServerManagement_Res.Ok;
					}
					else
					{
						ExecutionStatus = false;
					}
					responses.Add(execRes);
				    break;

                case RecCommandsEvents.ProjectInfo:
                    break;

                case RecCommandsEvents.RunScript:
                    break;
			}
			return responses;
		}
		
        /// <summary>
        /// Returns true on error: the id differs from the expected one, or a positive
        /// expectedResponseLength is not met. A length of 0 or less skips the count check.
        /// </summary>
        public static bool CheckError(RecCommandsEvents returnedType, List<string> responseList, RecCommandsEvents expectedType, int expectedResponseLength)
        {
            if (returnedType != expectedType)
                return true;

            if (expectedResponseLength > 0 &&
                (responseList == null || responseList.Count < expectedResponseLength))
                return true;

            return false;
        }

		public delegate void HanldeResponse(RecCommandsEvents t, List<string> s);
    }

    public class CommandExecutionException : Exception
    {
    }

    public class CommandResultException : Exception
    {
    }

    public class CommandTimeoutException : Exception
    {
    }

    public class CommandUUIDErrorException : Exception
    {
    }

    public class CommandProgrammingException : Exception
    {
    }
}
