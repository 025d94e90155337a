namespace WiHomeViewer.Classes {
    using System;
    using CefSharp;

    /// <summary>
    /// Lets a validator decide on each navigation of the browser.
    /// </summary>
    public class RequestHandler : IRequestHandler {
        private readonly Func<string, bool> validate;

        /// <param name="validate">Given the address; true cancels the navigation.</param>
        public RequestHandler(Func<string, bool> validate) {
            this.validate = validate;
        }

        public bool OnBeforeBrowse(string url) {
            return validate(url);
        }
    }
}
