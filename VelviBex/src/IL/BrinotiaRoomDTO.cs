/*
 * Room record: outline vertices, a name and the name label's X/Y translation.
 */
using System.Windows;

namespace VelviBex.IL
{
    public class BrinotiaRoomDTO : BrinotiaRomElementDTOBase
    {
        public Point[] Vertices { get; set; }
        public string Name { get; set; }

        public short NameTranslationX { get; set; }
        public short NameTranslationY { get; set; }
    }
}
