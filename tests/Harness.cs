using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Rrb.Tests
{
    /// <summary>
    /// A temporary RRB_DEVICES folder: a device file copied in is a device plugged.
    /// </summary>
    class Bus : IDisposable
    {
        /// <summary>
        /// Each serial names a sample file in the devices folder beside the test assembly; Plug
        /// copies it into the bus under that same name.
        /// </summary>
        public const string First = "100000044-F001", Economy = "100000044-E002";
        /// <summary>
        /// A new GUID per bus gives every test its own folder, so device files left by one test are
        /// never seen by another.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "rrb-" + Guid.NewGuid().ToString("N"));

        public Bus(params string[] serials)
        {
            Directory.CreateDirectory(Folder);
            // The variable is process-wide, which is why the assembly turns off test
            // parallelization: two buses at once would leave the stub reading only the last one
            // set.
            Environment.SetEnvironmentVariable("RRB_DEVICES", Folder);
            foreach (var s in serials) Plug(s);
        }

        public string PathOf(string serial) { return Path.Combine(Folder, serial); }
        public static string Sample(string serial) { return File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "devices", serial)); }
        public void Plug(string serial) { Plug(serial, Sample(serial)); }
        public void Plug(string serial, string flash) { File.WriteAllText(PathOf(serial), flash); }
        public void Unplug(string serial) { File.Delete(PathOf(serial)); }
        public string Flash(string serial) { return File.ReadAllText(PathOf(serial)); }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("RRB_DEVICES", null);
            // The recursive delete also removes every device file still plugged.
            Directory.Delete(Folder, true);
        }
    }

    /// <summary>
    /// The program's main window as Main makes it, run on its own UI thread; a test drives it
    /// through its controls, as a user would.
    /// </summary>
    class App : IDisposable
    {
        public ixdeVex.ixdeVex Form;
        readonly Thread _ui;

        static App()
        {
            // The program's user settings go to a folder of this test run's own.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "rrb-settings-" + Guid.NewGuid().ToString("N")));
        }

        public App(string lastSerial = "")
        {
            // Written to the settings before the window is made, because the window reads it on
            // start: an empty serial reopens nothing, and a serial reopens that device.
            var settings = typeof(ixdeVex.ixdeVex).Assembly.GetType("ixdeVex.Properties.Settings");
            var defaults = settings.GetProperty("Default").GetValue(null);
            settings.GetProperty("LastSerial").SetValue(defaults, lastSerial);

            var shown = new ManualResetEventSlim();
            _ui = new Thread(() =>
            {
                Form = new ixdeVex.ixdeVex();
                Form.Shown += (s, e) => shown.Set();
                Application.Run(Form);
            });
            // The window must run on an STA thread of its own; the background flag keeps a window
            // that never closes from holding the test process open.
            _ui.SetApartmentState(ApartmentState.STA);
            _ui.IsBackground = true;
            _ui.Start();
            // Form is assigned before Shown can fire, so it is never null once this wait succeeds.
            Assert(shown.Wait(20000), "the main window did not open");
        }

        /// <summary>
        /// Invoke runs the call on the UI thread and blocks until it returns; an exception thrown
        /// there comes back to the caller.
        /// </summary>
        public T Do<T>(Func<T> f) { return (T)Form.Invoke(f); }
        public void Do(Action a) { Form.Invoke(a); }

        public T Control<T>(string name)
        {
            // A private field looked up by name: a renamed control gives null here and a
            // NullReferenceException in the test.
            return (T)typeof(ixdeVex.ixdeVex).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Form);
        }

        public object Call(string method, params object[] args)
        {
            // Exceptions from the called method arrive wrapped in a TargetInvocationException.
            return Do(() => typeof(ixdeVex.ixdeVex).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Form, args));
        }

        /// <summary>
        /// dynamic because both Button and ToolStripMenuItem have PerformClick without sharing a
        /// type.
        /// </summary>
        public void Click(string name) { Do((Action)(() => Control<dynamic>(name).PerformClick())); }
        public string Status { get { return Do(() => Control<ToolStripStatusLabel>("_statusLabel").Text); } }
        public string[] Log { get { return Do(() => Control<ListBox>("_benchLog").Items.Cast<object>().Select(o => o.ToString()).ToArray()); } }
        public string[] Tabs { get { return Do(() => Control<TabControl>("_tabControl").TabPages.Cast<TabPage>().Select(t => t.Text).ToArray()); } }
        /// <summary>
        /// The control itself is returned without marshalling, so its members must still be read
        /// inside Do.
        /// </summary>
        public DataGridView Grid { get { return Control<DataGridView>("_keysDataGrid"); } }

        public string[] Devices
        {
            get { return Do(() => Control<ToolStripMenuItem>("_selectDeviceMenuItem").DropDownItems.Cast<ToolStripItem>().Select(i => i.Text).ToArray()); }
        }

        public void Select(string serial)
        {
            // The cast throws if the menu holds any other kind of item, and First throws if the
            // serial is not listed.
            Do(() => Control<ToolStripMenuItem>("_selectDeviceMenuItem").DropDownItems.Cast<ixdeVex.ixdeVex.RrbToolStripItem>()
                .First(i => i.SerialNumber == serial).PerformClick());
        }

        public void ShowTab(string name)
        {
            // Picks the tab by its field name, not by the text it shows.
            Do(() => Control<TabControl>("_tabControl").SelectedTab = Control<TabPage>(name));
        }

        public static void Assert(bool condition, string what)
        {
            if (!condition) throw new Xunit.Sdk.XunitException(what);
        }

        /// <summary>
        /// Waits for what the window shows to come true, asking on its UI thread; unless busy is
        /// allowed, also for the window's wait cursor to go, since the program's handlers let
        /// other messages in while they run.
        /// </summary>
        public void WaitFor(Func<bool> condition, string what, bool busy = false, int ms = 10000)
        {
            var end = DateTime.Now.AddMilliseconds(ms);
            // The cursor and the condition are read in one call on the UI thread, so both are seen
            // at the same moment.
            while (!Do(() => (busy || Form.Cursor != Cursors.WaitCursor) && condition()))
            {
                // Checked only after a miss, so a condition already true returns at once, even
                // with no time allowed.
                Assert(DateTime.Now < end, "timed out waiting for: " + what);
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// True once the window has closed.
        /// </summary>
        public bool Ended()
        {
            // Up to 100 × 50 ms, so a window gets at most 5 s to close.
            for (int i = 0; i < 100 && !Form.IsDisposed; i++) Thread.Sleep(50);
            return Form.IsDisposed;
        }

        public void Dispose()
        {
            // A window that has already closed, as after the close menu, is not invoked again.
            if (!Form.IsDisposed) Do(() => Form.Close());
            Ended();
        }
    }
}
