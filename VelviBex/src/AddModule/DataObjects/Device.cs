/*
 * Base for devices handled by the add module. It holds the device's VEInVDProperties and offers
 * virtual hooks for subclasses to override. The base hooks return false or throw
 * NotImplementedException, so a device that overrides nothing is never valid and cannot be
 * included. Registered stores the inclusion result in the ROM tag, and the UpdateRom overrides
 * check that tag before writing.
 */
using System;

namespace VelviBex.AddModule.DataObjects
{
    public class Device
    {
        #region PublicProperties
        public WELLERO.Model.VEInVDProperties veInVDProperties { get; set;}
        #endregion
        public Device() {}

		public Device(WELLERO.Model.VEProperties vEProperties) {
			this.VeInVDFromCloneVE(vEProperties);
		}

		public virtual void VeInVDFromCloneVE (WELLERO.Model.VEProperties ve)
		{
			this.veInVDProperties = new WELLERO.Model.VEInVDProperties();
			this.veInVDProperties.AttachVEProperties(ve.CloneAsVEProperties());
		}

		/// <summary>
		/// Each '|' in the tooltip phrase becomes a line break, so "a|b" shows as two lines.
		/// </summary>
		public string VETooltip {
			get {
				string c = this.veInVDProperties.VE.ToolTip.Phrase;
				c = c.Replace("|",System.Environment.NewLine);
				return c;
			}
						
		}
		
		public virtual bool SameType(Device d) {
			return false;
		}

		public virtual bool Equals(Device d) {
			return false;
		}

		public virtual bool IsDataValid() {
			return false;
		}

        public virtual ExecutionStatus Include(NameValuePair c)
        {
            throw new NotImplementedException();
        }


		public virtual void UpdateRom ()
		{
			
		}

        /// <summary>
        /// The UpdateRom overrides write only when this tag is 1, so call this with true before
        /// UpdateRom.
        /// </summary>
        public void Registered(bool successful)
        {
            byte value = (successful) ? (byte)1 : (byte)0;
            this.veInVDProperties.StandardROMObjectProperties.Tag = value;
        }
	}
}
