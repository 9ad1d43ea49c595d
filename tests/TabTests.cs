using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Automation.Core.TaskModel;
using TA.EditorX.Controller;
using Xunit;

namespace TaskEditor.Tests
{
    /// <summary>
    /// The task strip as TaskEditor drives it: opening (OpenTaskTab), switching (TabActivate and
    /// GetNextControl for the wheel) and closing (MaintainDisplayTask, then RemoveTab).
    /// </summary>
    public class TabTests
    {
        private readonly List<TaskTab> activated = new List<TaskTab>();

        private static TaskTabPanel ShownStrip(Form form, int width)
        {
            var strip = new TaskTabPanel { Width = width, Height = 24 };
            form.Controls.Add(strip);
            form.Show();
            return strip;
        }

        private TaskTabPanel Open(TaskTabPanel strip, int tabs)
        {
            for (var i = 0; i < tabs; i++)
            {
                // Same steps as OpenTaskTab.
                var tab = new TaskTab();
                tab.OnTaskActivate += t => activated.Add(t);
                tab.Index = strip.Controls.Count;
                strip.Controls.Add(tab);
                strip.EnsureVisible(tab);
                tab.Task = new Task();
                tab.Text = "Task - " + i;
            }
            return strip;
        }

        private static TaskTab Tab(TaskTabPanel strip, int index)
        {
            return strip.Controls.Cast<TaskTab>().Single(t => t.Index == index);
        }

        // As OnTaskClosing and RemoveTab do it.
        private static void Close(TaskTabPanel strip, TaskTab tab)
        {
            strip.MaintainDisplayTask(tab);
            tab.UpdateTaskLabelIndexes();
            strip.Controls.Remove(tab);
        }

        private static int[] VisibleIndexes(TaskTabPanel strip)
        {
            return strip.Controls.Cast<TaskTab>().Where(t => t.Visible).OrderBy(t => t.Left).Select(t => t.Index).ToArray();
        }

        [Fact]
        public void OpenedTabShowsItsTaskAndRefusedSwitchKeepsActiveTab()
        {
            using (var form = new Form())
            {
                var strip = Open(ShownStrip(form, 600), 3);
                TaskTab t0 = Tab(strip, 0), t2 = Tab(strip, 2);
                Assert.Equal(new[] { t0, Tab(strip, 1), t2 }, activated);
                Assert.Same(t2, strip.ActiveTasklabel);
                Assert.Single(strip.Controls.Cast<TaskTab>(), t => t.IsActive);

                var allow = false;
                var asked = new List<TaskTab>();
                t2.BeforeTabChanged += t => { asked.Add(t); return allow; };
                // ActivateNextTab clears the mark before asking; a refusal keeps t2 active.
                t2.IsActive = false;
                t0.TabActivate();
                Assert.Same(t2, strip.ActiveTasklabel);
                Assert.True(t2.IsActive);
                Assert.False(t0.IsActive);
                Assert.Equal(3, activated.Count);

                // Activating the active tab again only raises OnTaskActivate again.
                t2.TabActivate();
                Assert.Equal(new[] { t2 }, asked);
                Assert.Same(t2, activated.Last());

                allow = true;
                t0.TabActivate();
                Assert.Same(t0, strip.ActiveTasklabel);
                Assert.True(t0.IsActive);
                Assert.False(t2.IsActive);
                Assert.Same(t0, activated.Last());
            }
        }

        [Fact]
        public void ClosingRenumbersTabsAndActivatesNextElsePrevious()
        {
            using (var form = new Form())
            {
                var strip = Open(ShownStrip(form, 600), 4);
                TaskTab t0 = Tab(strip, 0), t1 = Tab(strip, 1), t2 = Tab(strip, 2), t3 = Tab(strip, 3);
                Assert.Same(t1, strip.GetNextControl(t0, true));
                Assert.Same(t3, strip.GetNextControl(t2, true));
                Assert.Null(strip.GetNextControl(t3, true));

                t1.TabActivate();
                Close(strip, t1);
                Assert.Same(t2, strip.ActiveTasklabel);
                Assert.True(t2.IsActive);
                Assert.Equal(new[] { 0, 1, 2 }, new[] { t0.Index, t2.Index, t3.Index });
                Assert.Same(t2, strip.GetNextControl(t0, true));
                Assert.Null(strip.GetNextControl(t3, true));

                t3.TabActivate();
                Close(strip, t3);
                Assert.Same(t2, strip.ActiveTasklabel);

                // A tab that is not active closes without changing the active one.
                Close(strip, t0);
                Assert.Same(t2, strip.ActiveTasklabel);
                Assert.Equal(0, t2.Index);

                Close(strip, t2);
                Assert.Null(strip.ActiveTasklabel);
            }
        }

        [Fact]
        public void EnsureVisibleSlidesTheWindowOfTabs()
        {
            using (var form = new Form())
            {
                var strip = ShownStrip(form, 400);
                var count = strip.GetVisibleTabCount;
                Open(strip, count + 2);
                Assert.Equal(Enumerable.Range(2, count), VisibleIndexes(strip));

                strip.EnsureVisible(Tab(strip, 0));
                Assert.Equal(Enumerable.Range(0, count), VisibleIndexes(strip));
                strip.EnsureVisible(null);
                Assert.Equal(Enumerable.Range(0, count), VisibleIndexes(strip));

                strip.EnsureVisible(Tab(strip, count));
                Assert.Equal(Enumerable.Range(1, count), VisibleIndexes(strip));

                strip.Width = 10;
                strip.ResetVisibleCount();
                Assert.Equal(1, strip.GetVisibleTabCount);
                strip.EnsureVisible(Tab(strip, 3));
                Assert.Equal(new[] { 3 }, VisibleIndexes(strip));
            }
        }
    }
}
