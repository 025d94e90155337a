/*
 * Runs a bootloader firmware update of the board's MAIN and COM processors through the ConToPcb
 * singleton. Each send method pairs with a WaitFor method. The WaitFor method blocks until the
 * board reports the matching event, or returns false once the timeout passes. The caller sets the
 * order: enter the bootloader and confirm, send the start and wait, send and confirm each block,
 * then finish and reset.
 */
using System;
using System.Linq;
using VelviBex.Model;

namespace VelviBex.ViewModel.Dialogs
{
    /// <summary>
    /// Writes BrinotiaFirmware to the board's MAIN and COM processors through their bootloaders.
    /// Start carries the block count, each block its number followed by its bytes (both counts
    /// little-endian 16-bit).
    /// </summary>
    public class FirmwareProgrammingViewModel
    {
        /// <summary>
        /// Nothing in this class writes this property, so whoever runs the sequence must record the
        /// outcome here.
        /// </summary>
        public bool SuccessfullyProgrammed { get; set; }

        public void MainToBl()
        {
            ConToPcb.Singleton.MainToBL();
        }

        public void ComToBl()
        {
            ConToPcb.Singleton.ComToBL();
        }

        public bool WaitForMainInBlConfirmation(TimeSpan timeout)
        {
            return ConToPcb.Singleton.WaitForEvent(RecCommandsEvents.MainEnteredBootloader, timeout);
        }

        public bool WaitForComInBlConfirmation(TimeSpan timeout)
        {
            return ConToPcb.Singleton.WaitForEvent(RecCommandsEvents.ComEnteredBootloader, timeout);
        }

        public void StartMainFirmwareProgramming()
        {
            StartFirmwareProgramming(ConToPcb.MAIN, BrinotiaFirmware.FlashMAIN);
        }

        public void StartComFirmwareProgramming()
        {
            StartFirmwareProgramming(ConToPcb.COM, BrinotiaFirmware.FlashCOM);
        }

        public bool WaitForFirmwareProgrammingStarted(TimeSpan timeout)
        {
            return ConToPcb.Singleton.WaitForEvent(RecCommandsEvents.FirmwareProgrammingStarted, timeout);
        }

        public void ProgramMainFirmwareBlock(int block)
        {
            ProgramFirmwareBlock(ConToPcb.MAIN, BrinotiaFirmware.FlashMAIN, block);
        }

        public void ProgramComFirmwareBlock(int block)
        {
            ProgramFirmwareBlock(ConToPcb.COM, BrinotiaFirmware.FlashCOM, block);
        }

        public bool WaitForFirmwareBlockProgrammed(TimeSpan timeout)
        {
            return ConToPcb.Singleton.WaitForEvent(RecCommandsEvents.FirmwareBlockProgrammed, timeout);
        }

        public void FinishMainFirmwareProgramming()
        {
            // The finish command carries an empty payload; only the processor number selects its
            // target.
            ConToPcb.Singleton.SendFirmwareProgrammingFinish(ConToPcb.MAIN, new byte[0]);
        }

        public void FinishComFirmwareProgramming()
        {
            ConToPcb.Singleton.SendFirmwareProgrammingFinish(ConToPcb.COM, new byte[0]);
        }

        public void MainReset()
        {
            ConToPcb.Singleton.SendProcReset(ConToPcb.MAIN);
        }

        public void ComReset()
        {
            ConToPcb.Singleton.SendProcReset(ConToPcb.COM);
        }

        private static void StartFirmwareProgramming(int proc, byte[,] image)
        {
            // The block count is the number of rows in the image. A 300-row image sends 300 as two
            // bytes, 0x2C 0x01 on a little-endian machine. The ushort cast wraps counts above
            // 65535.
            ConToPcb.Singleton.SendFirmwareProgrammingStart(proc, BitConverter.GetBytes((ushort)(image.GetUpperBound(0) + 1)));
        }

        private static void ProgramFirmwareBlock(int proc, byte[,] image, int block)
        {
            int length = image.GetLength(1);
            // Each row of the image is one block. The payload is the 2-byte block number followed
            // by every byte of that row. Block 3 of a 256-column image gives 258 bytes starting 03
            // 00. A block number outside the rows throws when ToArray reads the array.
            var data = BitConverter.GetBytes((ushort)block).Concat(Enumerable.Range(0, length).Select(i => image[block, i])).ToArray();
            ConToPcb.Singleton.SendFirmwareProgrammingBlock(proc, data);
        }
    }
}
