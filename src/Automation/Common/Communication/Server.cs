using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

using Automation.Common.Configuration;

namespace Automation.Common.Communication
{
    /// <summary>
    /// The editor's end of the debug link: listens on the Debug Host/Port of the settings, accepts
    /// one player and exchanges one Message per line with it. Connection and messages are raised on
    /// the server's own background thread, in the order they arrive.
    /// </summary>
    public class Server
    {
        public delegate void OnClientConnectedHandler();
        public delegate void OnMessageReceivedHandler(Message msg);

        public event OnClientConnectedHandler OnClientConnected;
        public event OnMessageReceivedHandler OnMessageReceived;

        private readonly object sync = new object();
        private TcpListener listener;
        private TcpClient client;
        private StreamWriter writer;
        private volatile bool connected;
        private volatile bool stopped;

        public bool IsConnected
        {
            get { return connected && !stopped; }
        }

        /// <summary>
        /// Returns an empty string when listening, otherwise the reason it could not listen.
        /// </summary>
        public string Start()
        {
            try
            {
                string host = ProductConfiguration.GetValue(ProductComponents.Editor, "Debug", "Host", "localhost");
                int port = int.Parse(ProductConfiguration.GetValue(ProductComponents.Editor, "Debug", "Port", "47811"));
                IPAddress address = Array.Find(Dns.GetHostAddresses(host), a => a.AddressFamily == AddressFamily.InterNetwork);
                listener = new TcpListener(address, port);
                listener.Start();
            }
            catch (Exception ex)
            {
                Log.Write(Log.Modules.Editor, Log.LogTypes.Error, "Debug server could not listen", string.Empty, ex);
                return ex.Message;
            }

            Thread thread = new Thread(AcceptAndRead);
            thread.IsBackground = true;
            thread.Start();
            return string.Empty;
        }

        public void SendMessage(Message m)
        {
            lock (sync)
            {
                if (!IsConnected)
                {
                    return;
                }
                try
                {
                    writer.WriteLine(m.ToLine());
                }
                catch (IOException ex)
                {
                    connected = false;
                    Log.Write(Log.Modules.Editor, Log.LogTypes.Error, "Debug message could not be sent", string.Empty, ex);
                }
            }
        }

        /// <summary>
        /// Closes the listener and the player's connection without waiting for the reading thread,
        /// so it may be called from a message handler or while that thread waits on the UI.
        /// </summary>
        public void Stop()
        {
            lock (sync)
            {
                stopped = true;
                connected = false;
                if (listener != null)
                {
                    listener.Stop();
                }
                if (client != null)
                {
                    client.Close();
                }
            }
        }

        private void AcceptAndRead()
        {
            try
            {
                TcpClient accepted = listener.AcceptTcpClient();
                listener.Stop();
                NetworkStream stream = accepted.GetStream();
                lock (sync)
                {
                    if (stopped)
                    {
                        accepted.Close();
                        return;
                    }
                    client = accepted;
                    writer = new StreamWriter(stream, new UTF8Encoding(false));
                    writer.AutoFlush = true;
                    connected = true;
                }

                OnClientConnectedHandler connectedHandler = OnClientConnected;
                if (connectedHandler != null)
                {
                    connectedHandler();
                }

                StreamReader reader = new StreamReader(stream, new UTF8Encoding(false));
                string line;
                while (!stopped && (line = reader.ReadLine()) != null)
                {
                    try
                    {
                        OnMessageReceivedHandler handler = OnMessageReceived;
                        if (handler != null && !stopped)
                        {
                            handler(Message.Parse(line));
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Write(Log.Modules.Editor, Log.LogTypes.Error, "Debug message failed: " + line, string.Empty, ex);
                    }
                }
            }
            catch (Exception ex)
            {
                if (!stopped)
                {
                    Log.Write(Log.Modules.Editor, Log.LogTypes.Error, "Debug connection failed", string.Empty, ex);
                }
            }
            connected = false;
        }
    }
}
