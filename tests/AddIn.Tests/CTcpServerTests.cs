/*
 * Runs CTcpServer on the loopback address and drives it only through its Started, TextReceived and
 * Stopped events, which fire on pool threads. A text round trip and a stop followed by a restart
 * are each checked with five-second waits, so a hang fails the test instead of blocking it.
 */
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using BrareMex.TCPServer;
using Xunit;

namespace AddIn.Tests
{
    public class CTcpServerTests
    {
        [Fact]
        public void TextSentArrivesInTextReceivedAndTheClientReadsTheAnswer()
        {
            // As in a console host, the events come on the thread pool: xunit's own context would
            // wait after the test for the server's AsyncOperation, which never completes.
            SynchronizationContext.SetSynchronizationContext(null);
            CTcpServer server = new CTcpServer("127.0.0.1");
            ManualResetEventSlim started = new ManualResetEventSlim(), received = new ManualResetEventSlim(), stopped = new ManualResetEventSlim();
            // Stays 0 until Started reports the port that the server listens on.
            int port = 0;
            string text = null;
            server.Started += (sender, e) => { port = e.Port; started.Set(); };
            server.TextReceived += (sender, e) => { text = e.ReceivedText; received.Set(); };
            server.Stopped += (sender, e) => stopped.Set();
            server.StartServer();
            try
            {
                Assert.True(started.Wait(5000));
                // The receive timeout makes ReadToEnd fail instead of hanging when the server
                // never closes the connection.
                using (TcpClient client = new TcpClient("127.0.0.1", port) { ReceiveTimeout = 5000 })
                {
                    // The non-ASCII text checks that the received bytes are decoded as UTF-8.
                    byte[] sent = Encoding.UTF8.GetBytes("Grüße");
                    client.GetStream().Write(sent, 0, sent.Length);
                    // Closing the sending half lets the server's read reach the end of the text.
                    // ReadToEnd then returns once the server closes after its answer.
                    client.Client.Shutdown(SocketShutdown.Send);
                    Assert.Equal("{ \"Status\": 0 }", new StreamReader(client.GetStream()).ReadToEnd());
                }
                // The text is set on a pool thread. Waiting on the event first makes the
                // assignment visible here.
                Assert.True(received.Wait(5000));
                Assert.Equal("Grüße", text);
            }
            finally
            {
                // Stops the server even when an assertion fails, so no listener is left running
                // for later tests.
                server.StopServer();
            }
            Assert.True(stopped.Wait(5000));
        }

        [Fact]
        public void StoppedServerStartsAgain()
        {
            SynchronizationContext.SetSynchronizationContext(null);
            CTcpServer server = new CTcpServer("127.0.0.1");
            // Semaphores count each event. The second run therefore waits for its own Started and
            // Stopped, where a reset event would still be set from the first run.
            SemaphoreSlim started = new SemaphoreSlim(0), stopped = new SemaphoreSlim(0);
            server.Started += (sender, e) => started.Release();
            server.Stopped += (sender, e) => stopped.Release();
            for (int run = 0; run < 2; run++)
            {
                server.StartServer();
                Assert.True(started.Wait(5000));
                server.StopServer();
                Assert.True(stopped.Wait(5000));
                // Once the server has stopped it is no longer busy, so the next StartServer starts
                // it again.
                Assert.False(server.IsBusy);
            }
        }
    }
}
