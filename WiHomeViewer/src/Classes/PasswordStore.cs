namespace WiHomeViewer.Classes {
    using System.Runtime.InteropServices;
    using System.Windows.Threading;

    /// <summary>
    /// The object a panel page reaches as FHome: it gives the page the password and culture of the request,
    /// so that the page logs in by itself in the request's language.
    /// </summary>
    [ComVisible(true)]
    public class PasswordStore {
        private readonly string password;

        private readonly string cultureName;

        /// <param name="dispatcher">The window's dispatcher; the values never change, so the page reads them on any thread.</param>
        public PasswordStore(string password, string cultureName, Dispatcher dispatcher) {
            this.password = password;
            this.cultureName = cultureName;
        }

        public string GetPassword() {
            return password;
        }

        /// <summary>
        /// The culture name of the request, such as de-DE; empty when none is given.
        /// </summary>
        public string GetCulture() {
            return cultureName;
        }
    }
}
