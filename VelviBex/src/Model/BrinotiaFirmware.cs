namespace VelviBex.Model
{
    /// <summary>
    /// The board firmware this program ships: its version and the MAIN and COM processor images,
    /// one row per programming block. The firmware binaries are not part of this source; the
    /// images are empty, so firmware programming refuses to start.
    /// </summary>
    public static class BrinotiaFirmware
    {
        public static int majnor = 2;
        public static int minor = 5;
        public static int build = 2;

        public static byte[,] FlashMAIN = new byte[0, 0];
        public static byte[,] FlashCOM = new byte[0, 0];
    }
}
