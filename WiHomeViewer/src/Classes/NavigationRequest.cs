namespace WiHomeViewer.Classes {
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;

    /// <summary>
    /// One page to show, read from a command line of the form <c>kind address [culture] [password]</c>.
    /// </summary>
    public class NavigationRequest {
        private readonly string address;

        /// <param name="arguments">The <see cref="RequestType"/> name, the panel's host (with its port, if any) or the help file,
        /// then optionally the culture name and the panel's password.</param>
        public NavigationRequest(IList<string> arguments) {
            RequestType requestType;
            this.RequestType = (Enum.TryParse(Argument(arguments, 0), true, out requestType) && Enum.IsDefined(typeof(RequestType), requestType))
                ? requestType : RequestType.Unknown;
            this.address = Argument(arguments, 1).Trim();
            this.Culture = ToCulture(Argument(arguments, 2));
            this.Password = Argument(arguments, 3);
        }

        public RequestType RequestType { get; private set; }

        /// <summary>
        /// The culture the window switches to; null when none or an unknown one is given.
        /// </summary>
        public CultureInfo Culture { get; private set; }

        public string Password { get; private set; }

        public bool IsValid() {
            return this.RequestType != RequestType.Unknown && address != "";
        }

        /// <summary>
        /// The address to load: http://host for a panel, the file:/// address of a help file.
        /// </summary>
        public string CompleteUri() {
            if(this.RequestType == RequestType.MobilePanel) return "http://" + address;
            return new Uri(Path.GetFullPath(address)).AbsoluteUri;
        }

        /// <summary>
        /// The command line with a relative help file made full in the current folder, for a running program that
        /// was started in another folder.
        /// </summary>
        public static IList<string> WithFullHelpPath(IList<string> arguments) {
            NavigationRequest request = new NavigationRequest(arguments);
            if(request.RequestType != RequestType.Help || !request.IsValid()) return arguments;
            List<string> resolved = new List<string>(arguments);
            resolved[1] = Path.GetFullPath(request.address);
            return resolved;
        }

        /// <summary>
        /// The panel's host, or the help file.
        /// </summary>
        public override string ToString() {
            return address;
        }

        private static string Argument(IList<string> arguments, int index) {
            return (index < arguments.Count) ? arguments[index] : "";
        }

        private static CultureInfo ToCulture(string name) {
            try {
                return (name.Trim() == "") ? null : CultureInfo.GetCultureInfo(name.Trim());
            } catch(CultureNotFoundException) {
                return null;
            }
        }
    }
}
