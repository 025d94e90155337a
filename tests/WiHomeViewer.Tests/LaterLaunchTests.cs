/*
 * Checks NavigationRequest.WithFullHelpPath, which turns the relative file of a Help request into
 * a full path under the current directory and returns other requests as the same array, unchanged.
 */
namespace WiHomeViewer.Tests {
    using System;
    using System.IO;
    using WiHomeViewer.Classes;
    using Xunit;

    public class LaterLaunchTests {
        [Fact]
        public void RelativeHelpFileIsSentAsFullPathOfTheLaunchFolder() {
            string file = Path.Combine("help", "index.html");
            Assert.Equal(new[] { "Help", Path.Combine(Environment.CurrentDirectory, file), "en-US" },
                NavigationRequest.WithFullHelpPath(new[] { "Help", file, "en-US" }));
        }

        [Fact]
        public void PanelAddressIsSentAsGiven() {
            string[] arguments = { "MobilePanel", "panel.local", "de-DE", "secret" };
            Assert.Same(arguments, NavigationRequest.WithFullHelpPath(arguments));
        }
    }
}
