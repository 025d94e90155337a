/*
 * Device subclass that adds only a settable class ID byte, which starts at 0.
 */
using WELLERO.Model;

namespace VelviBex.AddModule.DataObjects
{
    class BrinotiaDevice : Device
    {
        private byte classId;

        public byte ClassId
        {
            get { return classId; }
            set 
            {
                classId = value;
            }
        }
    }
}
