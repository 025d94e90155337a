/*
 * Holds byte codes for board kinds: zero stands for no board, and the other four codes run from
 * one to four.
 */
namespace VelviBex.ProjectManagement.View
{
    public class BoardModbusSupport
    {
        public const byte BOARD_TYPE_NONE = 0;
        public const byte BOARD_TYPE_DESKTOP = 1;
        public const byte BOARD_TYPE_DIN = 2;
        public const byte BOARD_TYPE_DIN2 = 3;
        public const byte BOARD_TYPE_CONNECT = 4;
    }
}
