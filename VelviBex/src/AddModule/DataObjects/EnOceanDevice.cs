/*
 * Maps an EnOcean device's 32-bit ID and RORG type byte to and from ROM cells of its VE: the ID is
 * in cell 10 and the type in cell 11. Building from VEInVDProperties reads both cells. UpdateRom
 * writes only the ID back, and only after Registered(true) has set the tag to 1.
 */
using System;
using System.Text;
using WELLERO.Model;

namespace VelviBex.AddModule.DataObjects
{
    class EnOceanDevice :Device
    {
        private static int ENOCEAN_ID_OFFSET = 10;
        private static int ENOCEAN_TYPE_OFFSET = 11;
        private uint id;
        private byte rorg;

        /// <summary>
        /// A null source leaves ID and RORG at 0; veInVDProperties is not copied.
        /// </summary>
        public EnOceanDevice(EnOceanDevice d)
        {
			if (d!=null) {
				this.ID = d.ID;
				this.RORG = d.RORG;
			}
        }

        public EnOceanDevice()
        {
			this.ID = 0;
            this.RORG = 0;
        }

        public EnOceanDevice(WELLERO.Model.VEInVDProperties v)
        {
            veInVDProperties = v;
            this.RORG = GetEnOceanType(v.VE);
            this.GetEnOceanID();
        }

        public uint ID
        {
            get { return id; }
            set { id = value; }
        }

        public byte RORG
        {
            get { return rorg; }
            set { rorg = value; }
        }

		public override void UpdateRom ()
		{
			if (veInVDProperties.StandardROMObjectProperties.Tag==1)
				SetEnOceanID();
		}

        public override bool IsDataValid() {
            // A default-constructed device has RORG 0 and ID 0, so it is invalid until both are
            // set.
            return RORG > 0 && ID != 0;
        }

        private void SetEnOceanID()
        {
            // BitConverter uses the host byte order, so the four ID bytes round-trip with
            // GetEnOceanID on the same machine.
            veInVDProperties.VE.GetROMCell(ENOCEAN_ID_OFFSET).Value = BitConverter.GetBytes(id);
        }

        private uint GetEnOceanID()
        {
            id = BitConverter.ToUInt32(veInVDProperties.VE.GetROMCell(ENOCEAN_ID_OFFSET).Value, 0);
            return id;
        }

        public static uint GetEnOceanID(VEProperties ve)
        {
            return BitConverter.ToUInt32(ve.GetROMCell(ENOCEAN_ID_OFFSET).Value, 0);
        }

        public static byte GetEnOceanType(VEProperties ve)
        {
            return ve.GetROMCell(ENOCEAN_TYPE_OFFSET).Value[0];
        }
    }
}
