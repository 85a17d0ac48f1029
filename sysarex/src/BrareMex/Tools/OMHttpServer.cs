/*
 * Runs a small HTTP listener on its own thread. It answers every request with a plain "OK" and
 * hands the request body and headers to subscribers through events. StartServer picks a free port
 * when none was given, builds the prefix URL, captures the caller's synchronization context in an
 * AsyncOperation and starts ThreadProc with an OMHttpServerThreadParams snapshot. ThreadProc calls
 * SetServerStarted, SetDataReception and SetServerStopped, which post the Started, DataReceived
 * and Stopped events back to that captured context. Handlers subscribed from a UI thread therefore
 * run on that thread. StopServer stops the listener, which ends the loop and leads to Stopped.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Permissions;
using System.Text;
using System.Threading;
using System.Diagnostics;
using System.Reflection;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BrareMex.Tools
{
    /// <summary>
    /// Snapshot passed to the static ThreadProc, since a parameterized thread start takes a single
    /// object.
    /// </summary>
    public class OMHttpServerThreadParams
    {
        public OMHttpServer HttpServer; 
        public HttpListener Listener;
        public String Url;
        public UInt16 Port;
    }

    // =====================================================================
    // Data Received Event class
    // =====================================================================
    public class OMHttpServerReceiveEventArgs : EventArgs
    {
        /// <summary>
        /// Request body decoded to text; it is empty for a request without a body.
        /// </summary>
        public string ReceivedData
        {
            get;
            set;
        }
        /// <summary>
        /// Headers of the request that produced ReceivedData.
        /// </summary>
        public NameValueCollection ReceivedHeaders;
    }

    // =====================================================================
    // HTTP Server Started Event Class:
    // When created with an address only, the http server takes a random port.
    // Here you can retrieve the port number and the url to connect to the http server in the started event.
    // =====================================================================
    public class OMHttpServerStartedEventArgs : EventArgs
    {
        /// <summary>
        /// Port actually bound, after a zero port has been replaced by a free one.
        /// </summary>
        public UInt16 Port
        {
            get;
            set;
        }
        public String Url
        {
            get;
            set;
        }
    }

    // =====================================================================
    // HTTP Server class:
    // Runs a HTTP Server.
    // Triggers events on Data Recption ( See OMHttpServerReceiveEventArgs.ReceivedData for the data)
    // =====================================================================
    public class OMHttpServer : System.ComponentModel.Component
    {
        [HostProtection(SecurityAction.LinkDemand, SharedState = true)]
        public delegate void OMHttpServerDataReceivedEventHandler(object sender, OMHttpServerReceiveEventArgs e);
        /// <summary>
        /// Static keys pick each event's handler list out of the Component's Events collection: one
        /// key per event, shared by all instances.
        /// </summary>
        private static readonly object m_dataReceivedKey = new object();
        [HostProtection(SecurityAction.LinkDemand, SharedState = true)]
        public delegate void OMHttpServerServerStartedEventHandler(object sender, OMHttpServerStartedEventArgs e);
        private static readonly object m_serverStartedKey = new object();
        [HostProtection(SecurityAction.LinkDemand, SharedState = true)]
        public delegate void OMHttpServerStoppedEventHandler(object sender, EventArgs e);
        private static readonly object m_serverStoppedKey = new object();

        /// <summary>
        /// Bytes read per call from a non-JSON request body.
        /// </summary>
        private const Int32 CHUNKSIZE = 512;

        private Thread m_thread;          // Thread which hosts our server
        private HttpListener m_server;  // The server
        /// <summary>
        /// StartServer sets this true before the thread starts, and SetServerStopped sets it false
        /// on the server thread. It guards against a second StartServer and gates StopServer.
        /// </summary>
        private bool m_isRunning;  // True if the server is running
        private bool m_cancel_pending; // True if server is marked to stop
        private AsyncOperation m_asyncOperation;
        /// <summary>
        /// Default host for the parameterless constructor, paired with port 8080.
        /// </summary>
        private String m_ipaddr = "127.0.0.1"; // Specify your own IP and port here
        private String m_url = "";
        /// <summary>
        /// Zero means StartServer picks a free port.
        /// </summary>
        private UInt16 m_port = 8080;
        /// <summary>
        /// Holds the enum's zero value until Protocol is set. BuildUrl reads it only to choose
        /// between https and http.
        /// </summary>
        private OMHttpServerProtocol m_protocol;

        public OMHttpServer()
        {
            this.dataReceived = new SendOrPostCallback(this._dataReceived);
            this.serverStopped = new SendOrPostCallback(this._serverStopped);
            this.serverStarted = new SendOrPostCallback(this._serverStarted);
        } 

        /// <summary>
        /// With only an address given, the port is zero, so StartServer picks a free one and
        /// reports it in the Started event.
        /// </summary>
        public OMHttpServer(String IPAddr)
        {
            this.dataReceived = new SendOrPostCallback(this._dataReceived);
            this.serverStopped = new SendOrPostCallback(this._serverStopped);
            this.serverStarted = new SendOrPostCallback(this._serverStarted);
            this.m_ipaddr = IPAddr;
            this.m_port = 0; // 0 = random
        }

        #region "calculate free port"

        /// <summary>
        /// Binding a loopback listener to port 0 makes the operating system assign an unused port,
        /// which is read back and released. On failure 0 is returned, which StartServer treats as
        /// an error.
        /// </summary>
        ushort GetFreeTcpPort()
        {        
            try
            {
                TcpListener l = new TcpListener(IPAddress.Loopback, 0);
                l.Start();             
                ushort port = (ushort)((IPEndPoint)l.LocalEndpoint).Port;              
                l.Stop();             
                return port;         
            }
            catch
            {
                return 0;
            }
        }

        #endregion

        public OMHttpServer(String IPAddr, UInt16 Port)
        {
            this.dataReceived = new SendOrPostCallback(this._dataReceived);
            this.serverStopped = new SendOrPostCallback(this._serverStopped);
            this.serverStarted = new SendOrPostCallback(this._serverStarted);
            this.m_ipaddr = IPAddr;
            this.m_port = Port;
        }

        private void _dataReceived(object arg)
        {
            this.OnDataReceived((OMHttpServerReceiveEventArgs)arg);
        }

        /// <summary>
        /// Clears both flags before raising Stopped, so IsBusy is already false inside the
        /// handlers.
        /// </summary>
        private void _serverStopped(object arg)
        {
            m_isRunning = false;
            m_cancel_pending = false;
            this.OnStopped((EventArgs)arg);
        }

        private void _serverStarted(object arg)
        {
            m_isRunning = true;
            m_cancel_pending = false;
            this.OnStarted((OMHttpServerStartedEventArgs)arg);
        }

        private SendOrPostCallback dataReceived;
        private SendOrPostCallback serverStopped;
        private SendOrPostCallback serverStarted;

        /// <summary>
        /// Matches the RunWorkerCompleted signature. It clears the running flag and raises Stopped
        /// directly on the calling thread, without posting.
        /// </summary>
        private void ServerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The server is down
            EventArgs er = new EventArgs();
            m_isRunning = false;

            // Notify the UI
            this.OnStopped(er);
        }

        // Expose IP Address
        public String GetAddress()
        {
            return m_ipaddr;
        }

        // Expose port
        public UInt16 GetPort()
        {
            return m_port;
        }

        // Expose URL
        public String GetUrl()
        {
            return m_url;
        }

        // This method is called by the thread
        public static void ThreadProc(object Arg)
        {
            OMHttpServerThreadParams p = (OMHttpServerThreadParams)Arg;

            try
            {
                try
                {
                    // Start the server
                    p.Listener.Start();
                    // Started is raised only after Start succeeds. If Start throws, control skips
                    // to SetServerStopped, so subscribers see Stopped without Started.
                    p.HttpServer.SetServerStarted(p.Url, p.Port);

                    // Serves one request at a time: each body is read and answered before the next
                    // GetContext.
                    while (true)
                    {
                        try
                        {
                            // Note: GetContext blocks while waiting for a request
                            HttpListenerContext context = p.Listener.GetContext();

                            HttpListenerRequest request = context.Request;

                            HttpListenerResponse response = context.Response;

                            FileVersionInfo fversion = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);
                            String infoString = fversion.FileVersion + " (" + fversion.LegalCopyright + ")";

                            byte[] inData = new byte[CHUNKSIZE];
                            String receivedData = "";
                            Int32 text_stream_received_length = 0;

                            // Exact string comparison: only a ContentType of exactly
                            // application/json takes this branch. A value such as
                            // "application/json; charset=utf-8" goes to the chunked branch and is
                            // decoded with the request's declared encoding.
                            if ("application/json".Equals(request.ContentType))
                            {
                                // Disposing the reader also closes the request input stream.
                                using (StreamReader text_stream_reader = new StreamReader(request.InputStream, Encoding.UTF8))
                                {
                                    receivedData = text_stream_reader.ReadToEnd();
                                }
                            }
                            else
                            {
                                // A character split between two chunks is decoded whole.
                                Decoder decoder = request.ContentEncoding.GetDecoder();
                                // The buffer is sized with GetMaxCharCount for 512 bytes, so the
                                // characters decoded from any one chunk always fit.
                                char[] chars = new char[request.ContentEncoding.GetMaxCharCount(CHUNKSIZE)];
                                // Read returns 0 only at the end of the body; the characters
                                // decoded from each chunk are appended in order.
                                while ((text_stream_received_length = request.InputStream.Read(inData, 0, inData.Length)) != 0)
                                {
                                    receivedData += new String(chars, 0, decoder.GetChars(inData, 0, text_stream_received_length, chars, 0));
                                }
                            }

                            NameValueCollection Headers = request.Headers;

                            // Every request gets the same 200 reply with the two bytes "OK" and a
                            // matching Content-Length, whatever its method or body. The reply is
                            // closed before handlers run, so handlers cannot change it.
                            byte[] result = System.Text.Encoding.UTF8.GetBytes("OK");
                            response.ContentType = "text/plain";
                            response.ContentEncoding = Encoding.UTF8;
                            response.ContentLength64 = result.Length;
                            response.StatusCode = (int)HttpStatusCode.OK;
                            response.OutputStream.Write(result, 0, result.Length);
                            response.Close();

                            // Posted to the captured context, so the loop goes back to waiting for
                            // requests without waiting for the handlers.
                            p.HttpServer.SetDataReception(receivedData, Headers);
                    
                        }
                        catch (InvalidOperationException)
                        {
                            // GetContext throws InvalidOperationException on a listener that is no
                            // longer listening, for example after StopServer, and that ends the
                            // loop. Any other error while serving a single request is swallowed,
                            // and the loop waits for the next request.
                            break;
                        }
                        catch
                        {
                        }
                    }
                }
                catch
                {
                }
            }
            catch
            {

            }



            // Reached when the loop ends and also after a failed Start, so the thread raises
            // Stopped on its way out.
            p.HttpServer.SetServerStopped();
        }

        private String BuildUrl()
        {
            String url = "";

            if (m_protocol == OMHttpServerProtocol.OMHttpServerProtocolHttps)
            {
                url += "https://";
            }
            else
            {
                url += "http://";
            }

            url += m_ipaddr;
            url += ":";
            url += m_port.ToString();
            url += "/";

            return url;

        }

        public void StartServer()
        {
            // A second call while the thread is running is rejected.
            if (m_isRunning)
            {
                throw new InvalidOperationException("The server is allready working.");
            }

            m_server = new HttpListener();

            // A zero port is resolved only once. The chosen port stays in m_port, so a later
            // restart reuses it.
            if (m_port == 0)
            {
                m_port = GetFreeTcpPort();

                if (m_port == 0)
                {
                    throw new InvalidOperationException("A free port cannot be retrieved.");
                }
            }

            m_url = BuildUrl();
            m_server.Prefixes.Add(m_url);

            // Captures the current SynchronizationContext, so the events are posted to the thread
            // that calls StartServer.
            m_asyncOperation = AsyncOperationManager.CreateOperation(null);

            OMHttpServerThreadParams p = new OMHttpServerThreadParams();

            p.HttpServer = this;
            p.Listener = m_server;
            p.Url = m_url;
            p.Port = m_port;

            // Launch the server thread
            m_thread = new Thread(new ParameterizedThreadStart(ThreadProc));

            // Set before the thread starts, so a second StartServer is rejected even before
            // ThreadProc has run.
            m_isRunning = true;

            m_thread.Start(p);
        }

        public void StopServer()
        {
            // Stopping the listener ends ThreadProc's loop. IsBusy stays true until
            // SetServerStopped runs on the server thread.
            if (m_isRunning)
            {
                m_server.Stop();
            }
        }

        public bool IsBusy
        {
            get { return m_isRunning; }
        }

        public bool IsPendingCancellation
        {
            get { return m_cancel_pending; }
        }

        private void DataReceiver(object e)
        {
            this.OnDataReceived((OMHttpServerReceiveEventArgs)e);
        }

        private void ServerStopper(object e)
        {
            this.OnStopped((EventArgs)e);
        }

        private void ServerStarter(object e)
        {
            this.OnStarted((OMHttpServerStartedEventArgs)e);
        }

        /// <summary>
        /// This nested delegate hides System.Threading.SendOrPostCallback inside the class. That is
        /// why the Post calls spell out the full System.Threading name.
        /// </summary>
        public delegate void SendOrPostCallback(object state); 

        /// <summary>
        /// Handlers live in Component.Events under the static keys, so adding and removing follow
        /// EventHandlerList rules.
        /// </summary>
        public event OMHttpServerDataReceivedEventHandler DataReceived
        {
            add { this.Events.AddHandler(m_dataReceivedKey, value); }
            remove { this.Events.RemoveHandler(m_dataReceivedKey, value); }
        }

        public event OMHttpServerStoppedEventHandler Stopped
        {
            add { this.Events.AddHandler(m_serverStoppedKey, value); }
            remove { this.Events.RemoveHandler(m_serverStoppedKey, value); }
        }

        public event OMHttpServerServerStartedEventHandler Started
        {
            add { this.Events.AddHandler(m_serverStartedKey, value); }
            remove { this.Events.RemoveHandler(m_serverStartedKey, value); }
        }

        /// <summary>
        /// Looks up the combined delegate under its key and does nothing when there are no
        /// subscribers. It runs on whichever thread calls it; for posted events that is the
        /// captured context.
        /// </summary>
        protected virtual void OnDataReceived(OMHttpServerReceiveEventArgs e)
        {
            OMHttpServerDataReceivedEventHandler eh = (OMHttpServerDataReceivedEventHandler)this.Events[m_dataReceivedKey];
            if (eh != null)
            {
                eh(this, e);
            }
        }


        protected virtual void OnStopped(EventArgs e)
        {
            OMHttpServerStoppedEventHandler eh = (OMHttpServerStoppedEventHandler)this.Events[m_serverStoppedKey];
            if (eh != null)
            {
                eh(this, e);
            }
        }

        protected virtual void OnStarted(OMHttpServerStartedEventArgs e)
        {
            OMHttpServerServerStartedEventHandler eh = (OMHttpServerServerStartedEventHandler)this.Events[m_serverStartedKey];
            if (eh != null)
            {
                eh(this, e);
            }
        }

        // To notify the main form that we have received an event for actions
        public void SetDataReception(String data, NameValueCollection requestHeaders)
        {
            OMHttpServerReceiveEventArgs args = new OMHttpServerReceiveEventArgs();
            args.ReceivedData = data;
            args.ReceivedHeaders = requestHeaders;

            // m_asyncOperation is null only before the first StartServer. Until then, handlers run
            // synchronously on the calling thread.
            if (m_asyncOperation != null)
            {
                m_asyncOperation.Post(new System.Threading.SendOrPostCallback(DataReceiver), args);
            }
            else
            {
                DataReceiver(args);
            }
        }

        public void SetServerStopped()
        {
            // The server is down
            EventArgs er = new EventArgs();
            // Cleared on the server thread before posting, so IsBusy is already false by the time
            // the Stopped handlers run.
            m_isRunning = false;

            // Notify the UI

            if (m_asyncOperation != null)
            {
                m_asyncOperation.Post(new System.Threading.SendOrPostCallback(ServerStopper), er);
            }
            else
            {
                ServerStopper(er);
            }
        }

        /// <summary>
        /// Called from the server thread once the listener has started, with the URL and port taken
        /// from the params snapshot.
        /// </summary>
        public void SetServerStarted(String Url, UInt16 Port)
        {
            OMHttpServerStartedEventArgs events = new OMHttpServerStartedEventArgs();
            events.Port = Port;
            events.Url = Url;

            if (m_asyncOperation != null)
            {
                m_asyncOperation.Post(new System.Threading.SendOrPostCallback(ServerStarter), events);
            }
            else
            {
                ServerStarter(events);
            }
        }

        /// <summary>
        /// Only BuildUrl reads this, so a change takes effect at the next StartServer.
        /// </summary>
        public OMHttpServerProtocol Protocol { get { return m_protocol; } set { m_protocol = value;} }

    }
}
