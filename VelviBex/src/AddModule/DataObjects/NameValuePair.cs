/*
 * Integer value with a display name; the value defaults to 0, and ToString shows both, e.g.
 * "QPSK(1)".
 */
namespace VelviBex.AddModule.DataObjects
{
    public class NameValuePair
    {
        public int Value;
        public string Name;

        public NameValuePair(int v) {
            this.Value = v;
        }

		public NameValuePair() {
			this.Value = 0;
		}

		public override string ToString ()
		{
			return this.Name+"("+this.Value+")";
		}
    }
}
