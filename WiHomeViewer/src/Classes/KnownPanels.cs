namespace WiHomeViewer.Classes {
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// The panels this program was asked to show, by host (with its port, if any); the browser stays on their pages.
    /// </summary>
    public class KnownPanels : HashSet<string> {
        public bool IsUrlOfKnownPanel(string url) {
            foreach(string panel in this) {
                string prefix = "http://" + panel;
                if(url.StartsWith(prefix) && (prefix.EndsWith("/") || EndsHostAt(url, prefix.Length))) return true;
            }
            return false;
        }

        private static bool EndsHostAt(string url, int index) {
            if(index < url.Length && url[index] == ':') {
                index++;
                while(index < url.Length && Char.IsDigit(url[index])) index++;
            }
            return index == url.Length || "/?#".IndexOf(url[index]) != -1;
        }
    }
}
