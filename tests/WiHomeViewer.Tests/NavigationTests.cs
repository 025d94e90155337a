/*
 * Checks how launch arguments become a NavigationRequest and how NavigationQueue passes requests
 * from later launches to the listening one. The arguments give the kind first, then an address, an
 * optional culture and, for a panel, a password.
 */
namespace WiHomeViewer.Tests {
    using System;
    using System.IO;
    using System.Threading;
    using WiHomeViewer.Classes;
    using Xunit;

    public class NavigationTests {
        [Fact]
        public void HelpRequestLoadsTheFileAddress() {
            string file = Path.Combine(Path.GetTempPath(), "help", "index.html");
            NavigationRequest request = new NavigationRequest(new[] { "Help", file, "no-such-culture" });
            Assert.True(request.IsValid());
            Assert.Equal(RequestType.Help, request.RequestType);
            // An unknown culture name leaves Culture null rather than making the request invalid.
            Assert.Null(request.Culture);
            Assert.Equal(new Uri(file).AbsoluteUri, request.CompleteUri());
            Assert.StartsWith("file:///", request.CompleteUri());
        }

        [Theory]
        [InlineData("Help", "")]
        [InlineData("7", "10.0.0.7")]
        public void RequestWithoutAddressOrKnownKindIsNotValid(string kind, string address) {
            // Fails on an empty address, and a kind given as "7" is rejected too.
            Assert.False(new NavigationRequest(new[] { kind, address }).IsValid());
        }

        // The queue is named after the user: WiHomeViewer.runsettings gives the test run a user name of its own.
        [Fact]
        public void QueueHandsOutLaterLaunchesInOrder() {
            NavigationQueue queue = new NavigationQueue();
            SemaphoreSlim raised = new SemaphoreSlim(0);
            queue.NewNavigationRequest += () => raised.Release();
            Assert.True(queue.Listen());
            // Only one queue of a name can listen at a time, so a second Listen returns false.
            Assert.False(new NavigationQueue().Listen());
            NavigationQueue.Send(new[] { "Help", "index.html" });
            Assert.True(raised.Wait(5000));
            // The kind is matched without regard to case and the address is trimmed, as the panel
            // checks below show.
            NavigationQueue.Send(new[] { "mobilepanel", " 10.0.0.7:8080 ", "de-DE", "secret" });
            Assert.True(raised.Wait(5000));
            // Peek leaves the request in the queue, so the next Get returns the same Help request.
            Assert.Equal(RequestType.Help, queue.PeekNextRequest().RequestType);
            Assert.Equal(RequestType.Help, queue.GetNextRequest().RequestType);
            NavigationRequest panel = queue.GetNextRequest();
            Assert.Equal("10.0.0.7:8080", panel.ToString());
            Assert.Equal("http://10.0.0.7:8080", panel.CompleteUri());
            Assert.Equal("de-DE", panel.Culture.Name);
            Assert.Equal("secret", panel.Password);
            Assert.Null(queue.GetNextRequest());
        }
    }
}
