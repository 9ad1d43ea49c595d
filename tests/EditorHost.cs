using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Automation.Common;
using TA.EditorX.App;
using TA.EditorX.Controller;
using Xunit;

namespace TaskEditor.Tests
{
    /// <summary>Starts the editor as Main does and reaches its parts the way its own code does.</summary>
    internal static class EditorHost
    {
        private const BindingFlags Members = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;

        public static string TasksFolder
        {
            get { return Directory.CreateDirectory(Path.Combine(Routines.GetApplicationPath(), "Tasks")).FullName; }
        }

        public static TA.EditorX.App.TaskEditor Start()
        {
            // As under Application.Run, posts from other threads reach the editor's thread.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            var editor = new TA.EditorX.App.TaskEditor();
            editor.Show();
            Pump(() => Tabs(editor).Controls.Count > 0);
            return editor;
        }

        /// <summary>Closes the editor for good, dropping unsaved tasks.</summary>
        public static void Exit(TA.EditorX.App.TaskEditor editor)
        {
            Set(editor, "exitRequested", true);
            using (Answer(DialogResult.No))
                editor.Close();
            editor.Dispose();
        }

        public static void Pump(Func<bool> until, int milliseconds = 15000)
        {
            var clock = Stopwatch.StartNew();
            while (!until() && clock.ElapsedMilliseconds < milliseconds)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Assert.True(until(), "timed out");
        }

        public static TaskTabPanel Tabs(TA.EditorX.App.TaskEditor editor)
        {
            return Get<TaskTabPanel>(editor, "taskTabs");
        }

        public static TaskViewer Viewer(TA.EditorX.App.TaskEditor editor)
        {
            return Get<TaskViewer>(editor, "taskViewer");
        }

        public static T Get<T>(object target, string name)
        {
            var field = target.GetType().GetField(name, Members);
            if (field != null) return (T)field.GetValue(target);
            return (T)target.GetType().GetProperty(name, Members).GetValue(target);
        }

        public static void Set(object target, string name, object value)
        {
            target.GetType().GetField(name, Members).SetValue(target, value);
        }

        public static object Call(object target, string name, params object[] args)
        {
            return target.GetType().GetMethods(Members)
                .Single(m => m.Name == name && m.GetParameters().Length == args.Length).Invoke(target, args);
        }

        /// <summary>The form's controls and all their children.</summary>
        public static IEnumerable<Control> Controls(Control parent)
        {
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Controls(c)));
        }

        /// <summary>Writes a task file under the Tasks folder from (id, action, parameter=value...) rows.</summary>
        public static string WriteTask(string name, string attributes, params string[] commands)
        {
            var path = Path.Combine(TasksFolder, name + "." + EnvironmentVariables.EXT_TASKFILE);
            File.WriteAllText(path, "<Task " + attributes + "><Variables /><Commands>" +
                string.Concat(commands.Select(c => "<Command " + c + " />")) + "</Commands></Task>");
            return path;
        }

        /// <summary>
        /// Answers every dialog that opens over the editor with the result until disposed, and keeps the
        /// captions of those it answered.
        /// </summary>
        public static DialogAnswerer Answer(DialogResult result)
        {
            return new DialogAnswerer(result);
        }

        internal sealed class DialogAnswerer : IDisposable
        {
            private readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
            public readonly List<string> Captions = new List<string>();
            public Action<Form> Fill;

            public DialogAnswerer(DialogResult result)
            {
                timer.Tick += (sender, e) =>
                {
                    foreach (var form in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                    {
                        Captions.Add(form.Text);
                        if (Fill != null) Fill(form);
                        form.DialogResult = result;
                    }
                };
                timer.Start();
            }

            public void Dispose()
            {
                timer.Dispose();
            }
        }
    }
}
