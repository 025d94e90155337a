namespace WiHomeViewer.Tests {
    using WiHomeViewer.Classes;
    using Xunit;

    public class KnownPanelsTests {
        /// <summary>
        /// The browser stays on a known panel's host, with any port, path, query or fragment; a longer host name,
        /// a port that runs into other text or a page outside the panel's path is not the panel.
        /// </summary>
        [Theory]
        [InlineData("http://panel.local", true)]
        [InlineData("http://panel.local/index.html", true)]
        [InlineData("http://panel.local:8080?page=1", true)]
        [InlineData("http://box.local/ui/status", true)]
        [InlineData("http://panel.local.example.com/", false)]
        [InlineData("http://panel.local:80x", false)]
        [InlineData("http://box.local/other", false)]
        public void OnlyPagesOfAKnownPanelAreKept(string url, bool kept) {
            KnownPanels panels = new KnownPanels { "panel.local", "box.local/ui/" };
            Assert.Equal(kept, panels.IsUrlOfKnownPanel(url));
        }
    }
}
