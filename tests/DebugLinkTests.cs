using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Automation.Common;
using Automation.Common.Communication;
using Automation.Common.Configuration;
using Automation.Common.Player.Shared;
using Automation.Core.TaskModel;
using Automation.Core.TaskModel.CommandModel;
using Xunit;
using A = Automation.Common.Communication.Message.Actions;

namespace TaskEditor.Tests
{
    /// <summary>
    /// Debug link (DebugPlay, ExecuteNextStep, HandleDebugMessage) on a free port: Server and Message,
    /// and the ConsolePlayer stand-in.
    /// </summary>
    public class DebugLinkTests : IDisposable
    {
        private readonly string oldPort = ProductConfiguration.GetValue(ProductComponents.Editor, "Debug", "Port", "47811");
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly BlockingCollection<Message> received = new BlockingCollection<Message>();
        private readonly Server server = new Server();
        private readonly int port;

        public DebugLinkTests()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            ProductConfiguration.SetValue(ProductComponents.Editor, "Debug", "Port", port.ToString());
            Directory.CreateDirectory(folder);
            server.OnMessageReceived += m => received.Add(m);
            Assert.Equal("", server.Start());
        }

        public void Dispose()
        {
            server.Stop();
            ProductConfiguration.SetValue(ProductComponents.Editor, "Debug", "Port", oldPort);
            Directory.Delete(folder, true);
        }

        private static Message Msg(A action, params string[] pairs)
        {
            var message = new Message { ActionName = action };
            for (var i = 0; i < pairs.Length; i += 2) message.Parameters[pairs[i]] = pairs[i + 1];
            return message;
        }

        private void Next(A action, params string[] pairs)
        {
            Message message;
            Assert.True(received.TryTake(out message, 15000), "no " + action);
            Assert.Equal(action, message.ActionName);
            Assert.Equal(pairs.Length / 2, message.Parameters.Count);
            for (var i = 0; i < pairs.Length; i += 2) Assert.Equal(pairs[i + 1], message.Parameters[pairs[i]]);
        }

        [Fact]
        public void ServerKeepsOrderRefusesTakenPortAndStopsInHandler()
        {
            Assert.NotEqual("", new Server().Start());
            var connected = new ManualResetEvent(false);
            server.OnClientConnected += () => connected.Set();
            using (var client = new TcpClient("127.0.0.1", port))
            {
                var writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
                var reader = new StreamReader(client.GetStream());
                Assert.True(connected.WaitOne(5000) && server.IsConnected);
                writer.WriteLine(Msg(A.KILL).ToLine());
                const string text = "x\r\ny <&\"'>";
                writer.WriteLine(Msg(A.Variables, "a", text, "b", "").ToLine());
                writer.WriteLine(Msg(A.CurLineNumber, "LineNumber", "3").ToLine());
                Next(A.KILL);
                Next(A.Variables, "a", text, "b", "");
                Next(A.CurLineNumber, "LineNumber", "3");
                server.SendMessage(Msg(A.Kill, "k", "v"));
                Assert.Equal(Msg(A.Kill, "k", "v").ToLine(), reader.ReadLine());

                var stopped = new ManualResetEvent(false);
                server.OnMessageReceived += m => { server.Stop(); stopped.Set(); };
                writer.WriteLine(Msg(A.CurLineNumber, "LineNumber", "-1").ToLine());
                Assert.True(stopped.WaitOne(5000));
                Assert.False(server.IsConnected);
                Assert.Null(reader.ReadLine());
            }
        }

        private static void Variable(Task task, string name, string value, bool disabled)
        {
            var command = new Command("Variable", "Set") { IsDisabled = disabled };
            command.SetParameter("Name", name);
            command.SetParameter("Value", value);
            task.Commands.Add(command);
        }

        private string SaveTask()
        {
            var task = new Task();
            task.Variables["a"] = "1";
            task.Variables["b"] = "";
            Variable(task, "a", "2", false);
            Variable(task, "a", "9", true);
            Variable(task, "b", "$a$-x", false);
            task.Commands.Add(new Command("Mouse", "Click") { Name = "click" });
            Variable(task, "a", "$b$$b$", false);
            var path = Path.Combine(folder, "t.xml");
            Assert.Equal("", task.Save(path));
            return path;
        }

        [Fact]
        public void PlayerDebugsTheTaskFileStepByStep()
        {
            CommonMethods.Start(SaveTask(), true, false, 0);
            Next(A.Ready);
            Assert.NotEmpty(Process.GetProcessesByName("ConsolePlayer"));
            Next(A.CurLineNumber, "LineNumber", "0");
            server.SendMessage(Msg(A.ShowVarAll, "a", "", "b", ""));
            Next(A.Variables, "a", "1", "b", "");

            var steps = new[] { new[] { "2", "2", "" }, new[] { "3", "2", "2-x" }, new[] { "4", "2", "2-x" } };
            foreach (var step in steps)
            {
                server.SendMessage(Msg(A.Continue));
                Next(A.CurLineNumber, "LineNumber", step[0]);
                Next(A.KILL);
                Next(A.Variables, "a", step[1], "b", step[2]);
            }
            for (var i = 0; i < 2; i++)
            {
                server.SendMessage(Msg(A.Continue));
                Next(A.KILL);
                Next(A.CurLineNumber, "LineNumber", "-1");
            }
            server.SendMessage(Msg(A.Kill));
            Next(A.CurLineNumber, "LineNumber", "-1");
            for (var i = 0; i < 100 && server.IsConnected; i++) Thread.Sleep(100);
            Assert.False(server.IsConnected); // the player closed the link and ended
        }

        [Fact]
        public void PlayerRunsTheTaskFromAStepToTheEnd()
        {
            var info = new ProcessStartInfo(Path.Combine(Routines.GetApplicationPath(), "ConsolePlayer"),
                "\"" + SaveTask() + "\" False True 1") { UseShellExecute = false, RedirectStandardOutput = true };
            using (var player = Process.Start(info))
            {
                var output = player.StandardOutput.ReadToEnd();
                Assert.True(player.WaitForExit(15000));
                Assert.Equal(0, player.ExitCode);
                Assert.Equal("2: b = 1-x\n3: Mouse Click click\n4: a = 1-x1-x\n", output.Replace("\r", ""));
            }
        }
    }
}
