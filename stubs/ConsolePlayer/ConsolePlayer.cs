// Stand-in for the product's task player (ConsolePlayer), which is another program of the product and
// is not built here. It reads the task file itself and "executes" it plainly: a Variable command
// (parameters Name and Value, where Value may use other variables as $name$) sets the variable, any
// other command is only written to the console; disabled commands are skipped. In debug mode it
// speaks the editor's debug protocol (Automation.Common.Communication.Message, one per line).

using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

using Automation.Common;
using Automation.Common.Communication;
using Automation.Common.Configuration;
using Automation.Core.Shared.Enums;
using Automation.Core.TaskModel;
using Automation.Core.TaskModel.CommandModel;

namespace Automation.Player
{
    /// <summary>
    /// Arguments: "task file" debug runFromStep startIndex (as CommonMethods.Start passes them).
    /// </summary>
    internal class ConsolePlayer
    {
        private readonly Task task;
        private readonly Dictionary<string, string> variables;
        private readonly List<string> watched = new List<string>();
        private StreamWriter writer;

        private ConsolePlayer(Task task)
        {
            this.task = task;
            variables = new Dictionary<string, string>(task.Variables);
        }

        private static int Main(string[] args)
        {
            Task task = new Task(args[0], TaskOpenModes.Run);
            if (task.LastErrorMessage.Length > 0 && task.LastErrorMessage != AppConstants.result_FileinUse)
            {
                Console.Error.WriteLine(args[0] + ": " + task.LastErrorMessage);
                return 1;
            }

            int start = bool.Parse(args[2]) ? int.Parse(args[3]) : 0;
            ConsolePlayer player = new ConsolePlayer(task);
            if (bool.Parse(args[1]))
            {
                return player.Debug(start);
            }

            for (int index = player.NextEnabled(start); index != -1; index = player.NextEnabled(index + 1))
            {
                player.Execute(index);
            }
            return 0;
        }

        /// <summary>
        /// Sends Ready and the first line, then answers the editor until the task ends, the editor
        /// orders Kill (or pings KILL) or the connection closes. Every Continue is answered
        /// CurLineNumber (next line), KILL (the acknowledgement), then Variables; at the end KILL
        /// comes before CurLineNumber -1, because the editor tears the session down on -1.
        /// </summary>
        private int Debug(int start)
        {
            string host = ProductConfiguration.GetValue(ProductComponents.Editor, "Debug", "Host", "localhost");
            int port = int.Parse(ProductConfiguration.GetValue(ProductComponents.Editor, "Debug", "Port", "47811"));
            TcpClient client = new TcpClient(AddressFamily.InterNetwork);
            try
            {
                client.Connect(host, port);
                NetworkStream stream = client.GetStream();
                writer = new StreamWriter(stream, new UTF8Encoding(false));
                writer.AutoFlush = true;
                StreamReader reader = new StreamReader(stream, new UTF8Encoding(false));

                int current = NextEnabled(start);
                Send(Message.Actions.Ready);
                SendLine(current);

                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    Message message = Message.Parse(line);
                    switch (message.ActionName)
                    {
                        case Message.Actions.Continue:
                            if (current != -1)
                            {
                                Execute(current);
                                current = NextEnabled(current + 1);
                            }
                            if (current == -1)
                            {
                                Send(Message.Actions.KILL);
                                SendLine(-1);
                                break;
                            }
                            SendLine(current);
                            Send(Message.Actions.KILL);
                            SendVariables();
                            break;

                        case Message.Actions.ShowVarAll:
                            watched.Clear();
                            watched.AddRange(message.Parameters.Keys);
                            SendVariables();
                            break;

                        case Message.Actions.Kill:
                        case Message.Actions.KILL:
                            SendLine(-1);
                            return 0;

                        default:
                            Console.WriteLine("Noted " + message.ActionName);
                            break;
                    }
                }
            }
            catch (IOException)
            {
                // The editor closed the connection.
            }
            catch (SocketException ex)
            {
                Console.Error.WriteLine("Cannot reach the editor at " + host + ":" + port + ": " + ex.Message);
                return 1;
            }
            finally
            {
                client.Close();
            }
            return 0;
        }

        private int NextEnabled(int from)
        {
            for (int index = Math.Max(from, 0); index < task.Commands.Count; index++)
            {
                if (!task.Commands[index].IsDisabled)
                {
                    return index;
                }
            }
            return -1;
        }

        private void Execute(int index)
        {
            ICommand command = task.Commands[index];
            if (command.Id == "Variable")
            {
                string name = (string)command.Parameters["Name"];
                variables[name] = Regex.Replace((string)command.Parameters["Value"] ?? string.Empty, @"\$([^$]+)\$",
                    m => variables.ContainsKey(m.Groups[1].Value) ? variables[m.Groups[1].Value] : m.Value);
                Console.WriteLine("{0}: {1} = {2}", index, name, variables[name]);
                return;
            }
            Console.WriteLine("{0}: {1} {2} {3}", index, command.Id, command.Action, command.Name);
        }

        private void Send(Message.Actions action)
        {
            Message message = new Message();
            message.ActionName = action;
            writer.WriteLine(message.ToLine());
        }

        private void SendLine(int index)
        {
            Message message = new Message();
            message.ActionName = Message.Actions.CurLineNumber;
            message.Parameters["LineNumber"] = index.ToString();
            writer.WriteLine(message.ToLine());
        }

        /// <summary>
        /// Only sent while something is watched: the editor shows them through Control.Invoke.
        /// </summary>
        private void SendVariables()
        {
            if (watched.Count == 0)
            {
                return;
            }
            Message message = new Message();
            message.ActionName = Message.Actions.Variables;
            foreach (string name in watched)
            {
                string value;
                message.Parameters[name] = variables.TryGetValue(name, out value) ? value : string.Empty;
            }
            writer.WriteLine(message.ToLine());
        }
    }
}
