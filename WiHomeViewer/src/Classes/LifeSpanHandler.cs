namespace WiHomeViewer.Classes {
    using System;
    using CefSharp;

    /// <summary>
    /// Lets a validator decide on each new window a page opens.
    /// </summary>
    public class LifeSpanHandler : ILifeSpanHandler {
        private readonly Func<string, bool> validate;

        /// <param name="validate">Given the address; true cancels the new window.</param>
        public LifeSpanHandler(Func<string, bool> validate) {
            this.validate = validate;
        }

        public bool OnBeforePopup(string url) {
            return validate(url);
        }
    }
}
