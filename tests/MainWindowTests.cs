/*
 * One test a job, through MainWindow as Program builds it: a shown form, the top-bar buttons found
 * by their text, the tray entries clicked through the tray icon's ContextMenu. Private fields are
 * read by reflection only where nothing public reaches them. Mono shows each balloon as a form of
 * its own with a Title, so Application.OpenForms tells which balloons are up.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;
using Timer = System.Windows.Forms.Timer;

namespace DranoRex.Tests
{
    /// <summary>
    /// xUnit makes a new instance of this class for each test and calls Dispose after it, so every
    /// test starts with its own freshly shown MainWindow and tray icon.
    /// </summary>
    public class MainWindowTests : IDisposable
    {
        private const string EmulationKey = @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION";
        private readonly MainWindow window = new MainWindow();

        public MainWindowTests()
        {
            window.Show();
            // Pumping the message queue once lets whatever the form does on being shown run before
            // a test asserts on status, tray or balloons.
            Application.DoEvents();
        }

        public void Dispose()
        {
            // Removes the icon and its balloon before the form goes, as the app's own Exit does.
            TrayIcon.Visible = false;
            window.Dispose();
        }

        /// <summary>
        /// If the name matches no private instance field, GetField returns null and the call
        /// throws, so a renamed field fails the test rather than passing silently.
        /// </summary>
        private object Field(string name) =>
            typeof(MainWindow).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(window);

        private NotifyIcon TrayIcon => (NotifyIcon)Field("trayIcon");

        /// <summary>
        /// Searches depth-first in Controls order and returns the first match or null. The parent
        /// itself is never tested, and the lazy Select stops at the first hit, so later siblings go
        /// unvisited.
        /// </summary>
        private static Control Find(Control parent, Func<Control, bool> match) =>
            parent.Controls.Cast<Control>().Select(c => match(c) ? c : Find(c, match)).FirstOrDefault(c => c != null);

        /// <summary>
        /// The status label is the one whose text starts with the bullet; if none exists, Find
        /// returns null and reading Text throws.
        /// </summary>
        private string Status => Find(window, c => c is Label && c.Text.StartsWith("●")).Text;

        /// <summary>
        /// The match is on the exact text, emoji included, so a relabelled button makes this throw
        /// on the null result.
        /// </summary>
        private void ClickButton(string text) => ((Button)Find(window, c => c is Button && c.Text == text)).PerformClick();

        /// <summary>
        /// The index is a position in MenuItems; the tests use 0 restore, 1 live web, 2 offline
        /// shell, 4 reminder, 5 home.example and 7 exit.
        /// </summary>
        private void ClickTray(int index) => TrayIcon.ContextMenu.MenuItems[index].PerformClick();

        /// <summary>
        /// Balloon forms are matched by type name as a string, since the type is reached only
        /// through Mono's own forms.
        /// </summary>
        private static Form[] Balloons() =>
            Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "BalloonWindow").ToArray();

        /// <summary>
        /// Title is read by reflection because it is not a member of Form.
        /// </summary>
        private static string Title(Form balloon) => (string)balloon.GetType().GetProperty("Title").GetValue(balloon);

        [Fact]
        public void StartShowsStatusTrayGreetingAndHourlyTimer()
        {
            Assert.Equal("● Desktop Edition v1.0.0", Status);
            Assert.True(TrayIcon.Visible);
            Assert.Contains("GALNEREL Assistant Active", Balloons().Select(Title));
            Timer timer = (Timer)Field("reminderTimer");
            Assert.True(timer.Enabled);
            // 3600000 ms is 60 × 60 × 1000, one hour.
            Assert.Equal(3600000, timer.Interval);
        }

        [Fact]
        public void ProgramWritesBrowserEmulationThenRunsMainWindow()
        {
            // The value name is the running process's name plus ".exe"; deleting it first (false
            // means no error if it is absent) makes sure the later read sees what Main wrote, not
            // a leftover.
            string valueName = Process.GetCurrentProcess().ProcessName + ".exe";
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(EmulationKey))
                key.DeleteValue(valueName, false);
            MethodInfo main = typeof(MainWindow).Assembly.GetType("DranoRex.Program").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
            // Main runs its own message loop, so it gets its own thread to keep the test thread
            // free to poll.
            Thread program = new Thread(() => main.Invoke(null, null));
            program.Start();
            // The constructor's window is also a MainWindow, so it is excluded from the search.
            Func<Form> started = () => Application.OpenForms.OfType<MainWindow>().FirstOrDefault(f => f != window && f.Visible);
            // Polls at most 100 × 100 ms, about ten seconds.
            for (int i = 0; i < 100 && started() == null; i++)
                Thread.Sleep(100);
            Form running = started();
            Assert.NotNull(running);
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(EmulationKey))
                Assert.Equal(11001, key.GetValue(valueName));
            // The form belongs to the program thread, so Close is marshalled there; closing it
            // ends Main's loop, and Join allows ten seconds.
            running.Invoke(new Action(running.Close));
            Assert.True(program.Join(10000));
        }

        [Fact]
        public void LiveWebFromButtonAndTray()
        {
            // Each entry point runs after switching to the other mode, so a matching status shows
            // that this entry changed it.
            foreach (Action open in new Action[] { () => ClickButton("🚀 Live Web"), () => ClickTray(1) })
            {
                ClickButton("💾 Offline Shell");
                open();
                Assert.Equal("● Live Web Portal (app.example)", Status);
            }
        }

        [Fact]
        public void OfflineShellFromButtonAndTray()
        {
            // A missing resource gives a null stream and the StreamReader constructor throws.
            using (Stream page = typeof(MainWindow).Assembly.GetManifestResourceStream("offline_html"))
                Assert.Contains("GALNEREL Tools — Offline Shell", new StreamReader(page).ReadToEnd());
            foreach (Action open in new Action[] { () => ClickButton("💾 Offline Shell"), () => ClickTray(2) })
            {
                ClickButton("🚀 Live Web");
                open();
                Assert.Equal("● Offline Desktop Shell", Status);
            }
        }

        [Fact]
        public void HydrationReminderFromButtonTrayAndTimer()
        {
            Timer timer = (Timer)Field("reminderTimer");
            // Timer's protected OnTick raises Tick as an elapsed interval would, without waiting
            // an hour.
            MethodInfo tick = typeof(Timer).GetMethod("OnTick", BindingFlags.Instance | BindingFlags.NonPublic);
            foreach (Action remind in new Action[] { () => ClickButton("💧 Drink Water"), () => ClickTray(4), () => tick.Invoke(timer, new object[] { EventArgs.Empty }) })
            {
                // Clearing open balloons first means the one-element array comparison also fails
                // if a trigger shows two.
                foreach (Form balloon in Balloons())
                    balloon.Close();
                remind();
                Assert.Equal(new[] { "GALNEREL Assistant: Hydration Check 💧" }, Balloons().Select(Title));
            }
        }

        [Fact]
        public void HomeExampleReachesTheShellFromButtonAndTray()
        {
            // Mono's shell runs the program named like the URL, here https:/home.example in a
            // temporary working directory; it writes a record when run.
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string record = Path.Combine(folder, "ran");
            // The nested folder makes the file path end in https:/home.example.
            string program = Path.Combine(folder, "https:", "home.example");
            Directory.CreateDirectory(Path.GetDirectoryName(program));
            File.WriteAllText(program, "#!/bin/sh\necho \"$0\" >> '" + record + "'\n");
            // Waiting makes the script executable before any click can start it.
            Process.Start("chmod", "+x '" + program + "'").WaitForExit();
            string before = Environment.CurrentDirectory;
            // The shell looks the name up relative to the working directory; the old one is
            // restored in finally.
            Environment.CurrentDirectory = folder;
            try
            {
                ClickButton("🌐 home.example");
                ClickTray(5);
                for (int i = 0; i < 100 && (!File.Exists(record) || File.ReadAllLines(record).Length < 2); i++)
                    Thread.Sleep(100);
                // Two matching lines are needed: one from the button, one from the tray entry.
                Assert.Equal(2, File.ReadAllLines(record).Count(l => l.EndsWith("https://home.example")));
            }
            finally
            {
                Environment.CurrentDirectory = before;
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void RestoreFromTrayOpenAndDoubleClick()
        {
            // NotifyIcon's protected OnDoubleClick raises DoubleClick as a real double-click
            // would.
            MethodInfo doubleClick = typeof(NotifyIcon).GetMethod("OnDoubleClick", BindingFlags.Instance | BindingFlags.NonPublic);
            foreach (Action restore in new Action[] { () => ClickTray(0), () => doubleClick.Invoke(TrayIcon, new object[] { EventArgs.Empty }) })
            {
                window.WindowState = FormWindowState.Minimized;
                window.Hide();
                restore();
                Assert.True(window.Visible);
                Assert.Equal(FormWindowState.Normal, window.WindowState);
            }
        }

        [Fact]
        public void ExitFromTrayHidesIconAndClosesWindow()
        {
            ClickTray(7);
            Assert.False(TrayIcon.Visible);
            // A form closed with Close is disposed, so IsDisposed shows that Exit closed the
            // window.
            Assert.True(window.IsDisposed);
        }

        [Fact]
        public void UserCloseHidesTrayIcon()
        {
            // This closes the form directly, not through the tray's Exit, and checks that the icon
            // is still hidden.
            window.Close();
            Assert.False(TrayIcon.Visible);
        }
    }
}
