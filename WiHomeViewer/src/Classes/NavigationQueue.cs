namespace WiHomeViewer.Classes {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Pipes;
    using System.Linq;
    using System.Threading;

    /// <summary>
    /// The pages this program is asked to show: the request of its own command line and those of later launches,
    /// which hand their command lines over to the running program and end.
    /// </summary>
    public class NavigationQueue {
        private static readonly string ChannelName = "WiHomeViewer." + Environment.UserName;

        /// <summary>
        /// Held as long as this program runs, to show later launches that it runs.
        /// </summary>
        private static Mutex runningMutex;

        private readonly Queue<NavigationRequest> requests = new Queue<NavigationRequest>();

        /// <summary>
        /// Raised on any thread when a request has been queued.
        /// </summary>
        public event Action NewNavigationRequest;

        /// <summary>
        /// Queues the request of this program's command line and listens for those of later launches;
        /// when the program runs already, hands the command line over to it and ends this launch.
        /// </summary>
        public void Initialize() {
            string[] arguments = Environment.GetCommandLineArgs().Skip(1).ToArray();
            if(!this.Listen()) {
                Send(arguments);
                Environment.Exit(0);
            }
            this.Enqueue(arguments);
        }

        /// <summary>
        /// Starts queuing the command lines that later launches send, unless another instance does so.
        /// </summary>
        /// <returns>false when the program runs already.</returns>
        public bool Listen() {
            bool first;
            Mutex mutex = new Mutex(true, ChannelName, out first);
            if(!first) {
                mutex.Dispose();
                return false;
            }
            runningMutex = mutex;
            new Thread(Receive) { IsBackground = true }.Start();
            return true;
        }

        /// <summary>
        /// Hands a command line over to the running program, with a relative help file resolved in this launch's folder.
        /// </summary>
        public static void Send(IList<string> arguments) {
            using(NamedPipeClientStream pipe = new NamedPipeClientStream(".", ChannelName, PipeDirection.Out)) {
                pipe.Connect(5000);
                using(StreamWriter writer = new StreamWriter(pipe)) {
                    writer.Write(String.Join("\n", NavigationRequest.WithFullHelpPath(arguments)));
                }
            }
        }

        public NavigationRequest GetNextRequest() {
            lock(requests) {
                return (requests.Count > 0) ? requests.Dequeue() : null;
            }
        }

        public NavigationRequest PeekNextRequest() {
            lock(requests) {
                return (requests.Count > 0) ? requests.Peek() : null;
            }
        }

        /// <summary>
        /// Queues each command line sent; the pipe for the next launch opens before the sent one is read.
        /// </summary>
        private void Receive() {
            NamedPipeServerStream pipe = OpenPipe();
            while(true) {
                pipe.WaitForConnection();
                NamedPipeServerStream connected = pipe;
                pipe = OpenPipe();
                using(connected) {
                    this.Enqueue(new StreamReader(connected).ReadToEnd().Split('\n'));
                }
            }
        }

        private static NamedPipeServerStream OpenPipe() {
            return new NamedPipeServerStream(ChannelName, PipeDirection.In, NamedPipeServerStream.MaxAllowedServerInstances);
        }

        private void Enqueue(IList<string> arguments) {
            lock(requests) {
                requests.Enqueue(new NavigationRequest(arguments));
            }
            NewNavigationRequest?.Invoke();
        }
    }
}
