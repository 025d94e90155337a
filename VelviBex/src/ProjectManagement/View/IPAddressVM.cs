using System.ComponentModel;

namespace VelviBex.ProjectManagement.View
{
    /// <summary>
    /// An IPv4 address as its four parts, for the four boxes of the IP address dialog.
    /// </summary>
    public class IPAddressVM : INotifyPropertyChanged
    {
        private readonly string[] _parts = { string.Empty, string.Empty, string.Empty, string.Empty };

        public event PropertyChangedEventHandler PropertyChanged;

        public string A { get { return _parts[0]; } set { SetPart(0, value); } }
        public string B { get { return _parts[1]; } set { SetPart(1, value); } }
        public string C { get { return _parts[2]; } set { SetPart(2, value); } }
        public string D { get { return _parts[3]; } set { SetPart(3, value); } }

        /// <summary>
        /// The parts joined with dots; setting it splits the text on the dots.
        /// </summary>
        public string IP
        {
            get { return string.Join(".", _parts); }
            set
            {
                string[] parts = (value ?? string.Empty).Split('.');
                for (int i = 0; i < _parts.Length; i++)
                {
                    SetPart(i, i < parts.Length ? parts[i] : string.Empty);
                }
            }
        }

        private void SetPart(int index, string value)
        {
            _parts[index] = value ?? string.Empty;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(((char)('A' + index)).ToString()));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IP)));
        }
    }
}
