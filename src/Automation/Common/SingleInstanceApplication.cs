using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Automation.Common.Configuration;

namespace Automation.Common
{
    public delegate void NewInstanceMessageEventHandler(object sender, string[] e);

    /// <summary>
    /// Keeps one editor running: the first start listens on the loopback port of the settings file, a later
    /// start hands its command line (one argument a line, a file that exists here as its full path) to it and ends.
    /// </summary>
    public static class SingleInstanceApplication
    {
        private static TcpListener listener;
        private static SynchronizationContext context;
        private static NewInstanceMessageEventHandler handlers;

        /// <summary>Raised on the thread that subscribed, with the command line of the later start.</summary>
        public static event NewInstanceMessageEventHandler NewInstanceMessage
        {
            add
            {
                context = SynchronizationContext.Current;
                handlers += value;
            }
            remove { handlers -= value; }
        }

        /// <summary>True for the first instance; false when the arguments went to the running one.</summary>
        public static bool Start(string[] args)
        {
            var host = ProductConfiguration.GetValue(ProductComponents.Editor, "Instance", "Host", "localhost");
            var port = int.Parse(ProductConfiguration.GetValue(ProductComponents.Editor, "Instance", "Port", "47812"));
            try
            {
                var address = Dns.GetHostAddresses(host).First(a => a.AddressFamily == AddressFamily.InterNetwork);
                var first = new TcpListener(address, port);
                first.Start();
                listener = first;
            }
            catch (SocketException)
            {
                using (var client = new TcpClient(host, port))
                using (var writer = new StreamWriter(client.GetStream()))
                    writer.Write(string.Join("\n", args.Select(arg => File.Exists(arg) ? Path.GetFullPath(arg) : arg)));
                return false;
            }
            new Thread(Listen) { IsBackground = true }.Start();
            return true;
        }

        private static void Listen()
        {
            while (true)
            {
                string[] args;
                using (var client = listener.AcceptTcpClient())
                using (var reader = new StreamReader(client.GetStream()))
                    args = reader.ReadToEnd().Split('\n');
                if (handlers == null) continue;
                if (context != null)
                    context.Post(state => handlers(null, args), null);
                else
                    handlers(null, args);
            }
        }
    }
}
