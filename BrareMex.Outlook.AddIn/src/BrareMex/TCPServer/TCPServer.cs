/*
 * Runs a small TCP server on a background thread that takes one message per connection and raises
 * events for it. StartServer builds a TcpListener and starts ThreadProc. ThreadProc accepts
 * clients one at a time, reads each until the client ends its sending side, decodes the bytes as
 * UTF-8, hands the text to SetTextReception and answers with a fixed JSON status. Started,
 * TextReceived and Stopped are posted through an AsyncOperation captured in StartServer, so
 * handlers run on the synchronization context of the thread that started the server. StopServer
 * sets a cancel flag and stops the listener, which makes the blocked accept fail and ends the
 * loop.
 */
using System;
using System.Text;
using System.Threading;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;

namespace BrareMex.TCPServer
{
    public class CTcpServer : Component
    {
        public delegate void SendOrPostCallback(object state);

        /// <summary>
        /// Size of the receive buffer in bytes; the char buffer in ThreadProc is sized from it so
        /// one decoded chunk always fits.
        /// </summary>
        private const int CHUNKSIZE = 512;

        private Thread m_thread;
        private TcpListener m_server;
        private string m_ipaddr = "127.0.0.1";
        private UInt16 m_port = 8000;

        /// <summary>
        /// Set true by StartServer before the thread starts and false by SetServerStopped, so
        /// IsBusy covers the whole worker lifetime.
        /// </summary>
        private bool m_isRunning = false;
        /// <summary>
        /// True from StopServer until SetServerStopped; the worker reads it to tell a requested
        /// stop from an ordinary socket error.
        /// </summary>
        private bool m_cancel_pending = false;

        /// <summary>
        /// Keys into Component.Events, one per event; each add, remove and raise must use the same
        /// key object.
        /// </summary>
        private static readonly object m_textReceivedKey = new object();
        private static readonly object m_serverStoppedKey = new object();
        private static readonly object m_serverStartedKey = new object();
        /// <summary>
        /// Created in StartServer from the current synchronization context; null only until the
        /// first start.
        /// </summary>
        AsyncOperation m_asyncOperation = null;

        private readonly SendOrPostCallback textReceived;
        private readonly SendOrPostCallback serverStopped;
        private readonly SendOrPostCallback serverStarted;

        public CTcpServer()
        {
            textReceived = new SendOrPostCallback(_textReceived);
            serverStopped = new SendOrPostCallback(_serverStopped);
            serverStarted = new SendOrPostCallback(_serverStarted);
        }

        /// <summary>
        /// Keeps the given address with port 0, so the system picks the port when the server
        /// starts.
        /// </summary>
        public CTcpServer(string IPAddr)
        {
            textReceived = new SendOrPostCallback(_textReceived);
            serverStopped = new SendOrPostCallback(_serverStopped);
            serverStarted = new SendOrPostCallback(_serverStarted);
            m_ipaddr = IPAddr;
            m_port = 0;
        }

        public CTcpServer(string IPAddr, UInt16 Port)
        {
            textReceived = new SendOrPostCallback(_textReceived);
            serverStopped = new SendOrPostCallback(_serverStopped);
            serverStarted = new SendOrPostCallback(_serverStarted);
            m_ipaddr = IPAddr;
            m_port = Port;
        }

        private void _textReceived(Object arg)
        {
            this.OnTextReceived((ReceiveEventArgs)arg);
        }
        private void _serverStopped(Object arg)
        {
            m_isRunning = false;
            m_cancel_pending = false;
            this.OnStopped((EventArgs)arg);
        }
        private void _serverStarted(Object arg)
        {
            m_isRunning = true;
            m_cancel_pending = false;
            this.OnStarted((ServerStartedEventArgs)arg);
        }
        
        [System.Security.Permissions.HostProtection(System.Security.Permissions.SecurityAction.LinkDemand, SharedState = true)]
        public delegate void TextReceivedEventHandler(object sender, ReceiveEventArgs e);

        [System.Security.Permissions.HostProtection(System.Security.Permissions.SecurityAction.LinkDemand, SharedState = true)]
        public delegate void ServerStoppedEventHandler(object sender, EventArgs e);

        [System.Security.Permissions.HostProtection(System.Security.Permissions.SecurityAction.LinkDemand, SharedState = true)]
        public delegate void ServerStartedEventHandler(object sender, ServerStartedEventArgs e);

        private void ServerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            EventArgs eargs = new EventArgs();
            m_isRunning = false;
            this.OnStopped(eargs);
        }
        public string GetAddress()
        {
            return m_ipaddr;
        }

        /// <summary>
        /// Arg must be a ThreadParams. A failure outside the per-client try, such as Start failing
        /// because the port is taken, falls to the outer catch, so Stopped is still raised.
        /// </summary>
        public static void ThreadProc(object Arg)
        {
            ThreadParams param = (ThreadParams)Arg;
            try
            {
                param.addinlistener.Start();

                // LocalEndpoint holds the real port after Start, so a requested port of 0 is
                // reported as the bound one; a TCP port always fits UInt16.
                IPEndPoint point = (IPEndPoint)param.addinlistener.LocalEndpoint;
                param.addintcpserver.SetServerStarted(param.addinlistener.LocalEndpoint, (UInt16)point.Port);

                Byte[] bytes = new Byte[CHUNKSIZE];

                while (true)
                {
                    try
                    {
                        String data = "";
                        int i = 0;

                        // A character split between two reads is decoded whole.
                        Decoder decoder = Encoding.UTF8.GetDecoder();
                        Char[] chars = new Char[Encoding.UTF8.GetMaxCharCount(CHUNKSIZE)];

                        // Clients are served one at a time: the next accept happens only after
                        // this one is read, answered and disposed.
                        using (TcpClient client = param.addinlistener.AcceptTcpClient())
                        {
                            NetworkStream stream = client.GetStream();
                            // Read returns 0 only when the client shuts down its sending side, so
                            // the client must do that before it can get the answer.
                            while ((i = stream.Read(bytes, 0, bytes.Length)) != 0)
                            {
                                data += new String(chars, 0, decoder.GetChars(bytes, 0, i, chars, 0));
                            }
                            // Handed on before the answer, which a client that has gone can't take.
                            param.addintcpserver.SetTextReception(data);
                            Byte[] ack = Encoding.UTF8.GetBytes("{ \"Status\": 0 }");
                            stream.Write(ack, 0, ack.Length);
                        }
                    }
                    catch (SocketException e)
                    {
                        // Interrupted is what a blocked accept reports when the listener is
                        // stopped; other socket errors, such as a client resetting mid-read, drop
                        // that client's text and the loop goes on.
                        if (e.SocketErrorCode == SocketError.Interrupted || param.addintcpserver.IsPendingCancellation)
                        {
                            break;
                        }
                    }
                    catch (Exception)
                    {
                        // Accept fails for good once StopServer stopped the listener.
                        if (param.addintcpserver.IsPendingCancellation)
                        {
                            break;
                        }
                    }
                    // End loop
                }
            }
            catch (Exception)
            {
            }

            // Reached after each exit from the loop and after a failed start, so Stopped follows
            // every run of the worker.
            param.addintcpserver.SetServerStopped();
        }

        /// <summary>
        /// Throws if already running; IPAddress.Parse throws FormatException on a bad address
        /// before any field changes.
        /// </summary>
        public void StartServer()
        {
            if (m_isRunning == true)
            {
                throw new InvalidOperationException("The server is allready working.");
            }

            IPAddress ipaddr = IPAddress.Parse(m_ipaddr);

            if (m_port == 0)
            {
                IPEndPoint endpoint = new IPEndPoint(ipaddr, 0);
                m_server = new TcpListener(endpoint);
            }
            else
            {
                m_server = new TcpListener(ipaddr, m_port);
            }
            m_asyncOperation = AsyncOperationManager.CreateOperation(null);

            ThreadParams P = new ThreadParams();
            P.addintcpserver = this;
            P.addinlistener = m_server;

            m_thread = new Thread(ThreadProc);
            // Set before the thread starts so a second call made right away throws instead of
            // starting another listener before Started arrives.
            m_isRunning = true;
            m_thread.Start(P);
        }


        /// <summary>
        /// Does nothing if not running. The flag is set before Stop so the worker, woken by the
        /// failed accept, already sees the cancel and breaks.
        /// </summary>
        public void StopServer()
        {
            if (m_isRunning == true)
            {
                m_cancel_pending = true;
                m_server.Stop();
            }
        }

        private void TextReceiver(Object e)
        {
            this.OnTextReceived((ReceiveEventArgs)e);
        }
        private void ServerStopper(Object e)
        {
            this.OnStopped((EventArgs)e);
        }
        private void ServerStarter(Object e)
        {
            this.OnStarted((ServerStartedEventArgs)e);
        }

        /// <summary>
        /// Looks up the handlers stored under the event's key and calls them; with no subscribers
        /// nothing happens.
        /// </summary>
        protected virtual void OnTextReceived(ReceiveEventArgs e)
        {
            TextReceivedEventHandler handler = (TextReceivedEventHandler)Events[m_textReceivedKey];
            if (handler != null)
                handler(this, e);
        }
        protected virtual void OnStopped(EventArgs e)
        {
            ServerStoppedEventHandler handler = (ServerStoppedEventHandler)Events[m_serverStoppedKey];
            if (handler != null)
                handler(this, e);
        }
        protected virtual void OnStarted(ServerStartedEventArgs e)
        {
            ServerStartedEventHandler handler = (ServerStartedEventHandler)Events[m_serverStartedKey];
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// Custom accessors store handlers in Component.Events under the static key instead of a
        /// delegate field.
        /// </summary>
        public event TextReceivedEventHandler TextReceived
        {
            add { Events.AddHandler(m_textReceivedKey, value); }
            remove { Events.RemoveHandler(m_textReceivedKey, value); }
        }

        public event ServerStoppedEventHandler Stopped
        {
            add { Events.AddHandler(m_serverStoppedKey, value); }
            remove { Events.RemoveHandler(m_serverStoppedKey, value); }
        }

        public event ServerStartedEventHandler Started
        {
            add { Events.AddHandler(m_serverStartedKey, value); }
            remove { Events.RemoveHandler(m_serverStartedKey, value); }
        }

        /// <summary>
        /// Called from the worker thread; posting through the AsyncOperation runs TextReceived on
        /// the context captured in StartServer, and without an operation the handler runs directly
        /// on the caller's thread.
        /// </summary>
        public void SetTextReception(String txt)
        {
            ReceiveEventArgs eargs = new ReceiveEventArgs();
            eargs.ReceivedText = txt;

            if (m_asyncOperation != null)
            {
                m_asyncOperation.Post(new System.Threading.SendOrPostCallback(this.TextReceiver), eargs);
            }
            else
            {
                this.TextReceiver(eargs);
            }
        }
        /// <summary>
        /// Flags are cleared here on the worker thread before Stopped is posted, so IsBusy is
        /// already false and StartServer may be called again before Stopped handlers run.
        /// </summary>
        public void SetServerStopped()
        {
            EventArgs eargs = new EventArgs();
            m_isRunning = false;
            m_cancel_pending = false;

            if (m_asyncOperation != null)
            {
                m_asyncOperation.Post(new System.Threading.SendOrPostCallback(this.ServerStopper), eargs);
            }
            else
            {
                this.ServerStopper(eargs);
            }
        }

        /// <summary>
        /// Address is the listener's whole local endpoint; Port is passed separately, already taken
        /// from it.
        /// </summary>
        public void SetServerStarted(EndPoint address, UInt16 Port)
        {
            ServerStartedEventArgs eargs = new ServerStartedEventArgs();
            eargs.Port = Port;
            eargs.Address = address;

            if (m_asyncOperation != null)
            {
                m_asyncOperation.Post(new System.Threading.SendOrPostCallback(this.ServerStarter), eargs);
            }
            else
            {
                this.ServerStarter(eargs);
            }
        }

        public bool IsBusy
        {
            get
            {
                return m_isRunning;
            }
        }
        public bool IsPendingCancellation
        {
            get
            {
                return m_cancel_pending;
            }
        }
    }

    /// <summary>
    /// Carries the server and its listener into ThreadProc through the single object argument of
    /// Thread.Start.
    /// </summary>
    public class ThreadParams
    {
        public CTcpServer addintcpserver;
        public TcpListener addinlistener;
    }

    public class ReceiveEventArgs : EventArgs
    {
        /// <summary>
        /// Whole decoded text of one connection, empty if the client sent nothing before ending its
        /// side.
        /// </summary>
        public String ReceivedText { get; set; }
    }

    public class ServerStartedEventArgs : EventArgs
    {
        /// <summary>
        /// The bound port, nonzero even when port 0 was requested.
        /// </summary>
        public UInt16 Port { get; set; }
        public EndPoint Address { get; set; }
    }
}
