using System;
using log4net;

namespace VelviBex.Model.RamQuery
{
	/// <summary>
	/// Player for non-optimized RAM request.
	/// One request RAM 
	/// </summary>
	class FullRamQuery:RamQueryBase
	{
		#region Constants
		const int StartRamAddress = 0;
		private const int StartOfRamData = 3;
		#endregion

		private bool iRunning;
		private bool iWaitingForFirstPack;				// We are waiting for the first pack from RAM request
		private bool iReceiving;						// We are actually receive RAM
		private byte[] RamPacksCollector { get; set; }

		public FullRamQuery(Action<int, int, bool> readRamDelegate, int ramVectorRealSize):base(readRamDelegate, ramVectorRealSize)
		{
			// Sized once, so every later packet must fit within ramVectorRealSize bytes.
			RamPacksCollector = new byte[ramVectorRealSize];
		}

		#region Overrides of RamQueryBase

		protected override void StartProc()
		{
			// Clears leftovers so a restarted read never hands on stale bytes.
			Array.Clear(RamPacksCollector, 0, RamPacksCollector.Length);
			iRunning = true;
			fIsSuspended = false;
			iWaitingForFirstPack = true;
			iReceiving = false;
			ReadRamDelegate(StartRamAddress, RamVectorRealSize,false);			// Call RAM request
		}

		protected override void StopProc()
		{
			iRunning = false;
			iReceiving = false;
			fIsSuspended = false;
			Array.Clear(RamPacksCollector, 0, RamPacksCollector.Length);
		}

		protected override void ProcessCommandProc(int command, byte[] data, int count)
		{
			if (!iRunning)
				return;
			if (command == ConToPcb.MAIN_CMD_READ_RAM)					// If command is RAM request
			{
				// First two bytes hold the little-endian RAM address, e.g. 0x10, 0x01 gives
				// 0x0110.
				var addressInPacket = (data[0] | (data[1] << 8));				// Address in RAM in the current packet
				// Packets arriving before address 0 belong to an earlier request and are dropped.
				if (iWaitingForFirstPack && addressInPacket == 0)				// We received first pack, So switch to receiving mode
				{
					iWaitingForFirstPack = false;
					iReceiving = true;
				}
				if (!iReceiving)
					return;

				// Payload starts after the three header bytes; a count below 3 throws.
				Array.Copy(data, StartOfRamData, RamPacksCollector, addressInPacket, checked(count - StartOfRamData));	// Copy this pack in RAM Vector
				// Completion is judged by the highest byte reached, so a skipped middle packet
				// still counts as done.
				if (checked(addressInPacket + (count - StartOfRamData)) >= RamVectorRealSize)	// If it is last package, Stop Receiving
				{
					iReceiving = false;
					Array.Copy(RamPacksCollector, RamVector, RamPacksCollector.Length);
					OnRamReceived(RamVector);
				}
			}
		}

		protected override void SuspendProc()
		{
			fIsSuspended = true;
		}

		protected override void ContinueProc()
		{
			fIsSuspended = false;
		}

		#endregion
	}
}
