/*
 * Hosts the web portal in an embedded WebBrowser under a custom top bar, and keeps a tray icon
 * that shows an hourly reminder balloon. The top-bar buttons, the tray menu and the timer all
 * route into the same few methods, so loading a page or showing a reminder works the same from
 * every entry point. LoadLivePortal and LoadOfflineShell both rewrite the status label to show
 * which source is on screen.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Reflection;

namespace DranoRex
{
    public class MainWindow : Form
    {
        /// <summary>
        /// Address used by the startup load, the Live Web button and the tray's Live Web Portal
        /// entry.
        /// </summary>
        private const string LIVE_URL = "https://app.example";
        private Panel topBar;
        private WebBrowser browser;
        private NotifyIcon trayIcon;
        private Timer reminderTimer;
        private Label lblStatus;

        public MainWindow()
        {
            this.Text = "GALNEREL Tools — Zaltanor Technologies and Solutions";
            this.Size = new Size(1240, 820);
            this.MinimumSize = new Size(960, 600);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.BackColor = Color.FromArgb(7, 9, 14);
            this.ForeColor = Color.White;

            InitializeComponents();
            SetupTray();
            // Must come after SetupTray, since it shows a balloon through trayIcon straight away.
            SetupReminderTimer();
            LoadLiveOrOffline();
        }

        private void InitializeComponents()
        {
            // Native top bar
            topBar = new Panel();
            topBar.Dock = DockStyle.Top;
            topBar.Height = 60;
            topBar.BackColor = Color.FromArgb(15, 19, 31);
            topBar.Padding = new Padding(16, 10, 16, 10);

            Label logo = new Label();
            logo.Text = "K";
            logo.Size = new Size(38, 38);
            // Vertically centered in the 60-pixel bar: 11 above plus 38 tall leaves 11 below.
            logo.Location = new Point(14, 11);
            logo.BackColor = Color.FromArgb(99, 102, 241);
            logo.ForeColor = Color.White;
            logo.Font = new Font("Segoe UI", 16, FontStyle.Bold);
            logo.TextAlign = ContentAlignment.MiddleCenter;
            topBar.Controls.Add(logo);

            Label title = new Label();
            title.Text = "GALNEREL TOOLS";
            // Starts right of the logo, which ends at x 52 (14 + 38); the subtitle at y 32 sits
            // under this line.
            title.Location = new Point(58, 10);
            title.AutoSize = true;
            title.Font = new Font("Segoe UI", 12, FontStyle.Bold);
            title.ForeColor = Color.FromArgb(248, 250, 252);
            topBar.Controls.Add(title);

            Label subtitle = new Label();
            subtitle.Text = "Zaltanor Technologies and Solutions";
            subtitle.Location = new Point(59, 32);
            subtitle.AutoSize = true;
            subtitle.Font = new Font("Segoe UI", 8, FontStyle.Regular);
            subtitle.ForeColor = Color.FromArgb(148, 163, 184);
            topBar.Controls.Add(subtitle);

            lblStatus = new Label();
            lblStatus.Text = "● Desktop Edition v1.0.0";
            lblStatus.Location = new Point(320, 20);
            lblStatus.AutoSize = true;
            lblStatus.Font = new Font("Segoe UI", 9, FontStyle.Bold);
            lblStatus.ForeColor = Color.FromArgb(52, 211, 153);
            topBar.Controls.Add(lblStatus);

            // Right side buttons
            Button btnOpenWeb = CreateTopButton("🌐 home.example", 110);
            // Opens the site through the shell's default handler, outside the embedded browser.
            btnOpenWeb.Click += (s, e) => System.Diagnostics.Process.Start("https://home.example");

            Button btnTestReminder = CreateTopButton("💧 Drink Water", 110);
            btnTestReminder.Click += (s, e) => TriggerHydrationNotification();

            Button btnOffline = CreateTopButton("💾 Offline Shell", 110);
            btnOffline.Click += (s, e) => LoadOfflineShell();

            Button btnLiveRefresh = CreateTopButton("🚀 Live Web", 100);
            btnLiveRefresh.BackColor = Color.FromArgb(99, 102, 241);
            btnLiveRefresh.ForeColor = Color.White;
            btnLiveRefresh.Click += (s, e) => LoadLivePortal();

            FlowLayoutPanel flowRight = new FlowLayoutPanel();
            flowRight.Dock = DockStyle.Right;
            flowRight.AutoSize = true;
            flowRight.FlowDirection = FlowDirection.LeftToRight;
            flowRight.WrapContents = false;
            flowRight.Padding = new Padding(0, 4, 10, 0);
            // Buttons appear left to right in the order added, so Live Web is leftmost and
            // home.example sits against the right edge. With AutoSize the panel is about 462
            // pixels wide: 420 of button widths, 4 + 4 margin on each of the four buttons, and 10
            // of right padding.
            flowRight.Controls.Add(btnLiveRefresh);
            flowRight.Controls.Add(btnOffline);
            flowRight.Controls.Add(btnTestReminder);
            flowRight.Controls.Add(btnOpenWeb);

            topBar.Controls.Add(flowRight);
            this.Controls.Add(topBar);

            // WebBrowser control
            browser = new WebBrowser();
            browser.Dock = DockStyle.Fill;
            // Keeps script errors on loaded pages from raising dialog boxes.
            browser.ScriptErrorsSuppressed = true;
            browser.IsWebBrowserContextMenuEnabled = false;
            this.Controls.Add(browser);
            // Puts the Fill-docked browser at the front of the z-order, so docking lays out the
            // top bar first and the browser takes only the area below it.
            browser.BringToFront();
        }

        private Button CreateTopButton(string text, int width)
        {
            Button btn = new Button();
            btn.Text = text;
            btn.Width = width;
            btn.Height = 36;
            btn.FlatStyle = FlatStyle.Flat;
            btn.BackColor = Color.FromArgb(24, 32, 47);
            btn.ForeColor = Color.FromArgb(226, 232, 240);
            btn.Font = new Font("Segoe UI", 8.5f, FontStyle.Bold);
            btn.Cursor = Cursors.Hand;
            btn.Margin = new Padding(4, 0, 4, 0);
            btn.FlatAppearance.BorderColor = Color.FromArgb(45, 55, 72);
            btn.FlatAppearance.BorderSize = 1;
            return btn;
        }

        private void LoadLiveOrOffline()
        {
            try
            {
                // Navigate starts loading and returns at once; only an exception thrown by the
                // call itself sends the user to the offline shell.
                browser.Navigate(LIVE_URL);
            }
            catch
            {
                LoadOfflineShell();
            }
        }

        private void LoadLivePortal()
        {
            lblStatus.Text = "● Connecting to app.example...";
            lblStatus.ForeColor = Color.FromArgb(96, 165, 250);
            // Navigate does not wait for the page, so the label moves on to the live text as soon
            // as this call returns.
            browser.Navigate(LIVE_URL);
            lblStatus.Text = "● Live Web Portal (app.example)";
            lblStatus.ForeColor = Color.FromArgb(52, 211, 153);
        }

        private void LoadOfflineShell()
        {
            // Set before trying any source, so the label reads offline whichever of the three
            // pages ends up shown.
            lblStatus.Text = "● Offline Desktop Shell";
            lblStatus.ForeColor = Color.FromArgb(245, 158, 11);

            try
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                // Returns null when no resource has exactly this name, which skips to the file and
                // inline fallbacks below.
                using (Stream stream = assembly.GetManifestResourceStream("offline_html"))
                {
                    if (stream != null)
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            string html = reader.ReadToEnd();
                            browser.DocumentText = html;
                            // Leaving here skips both fallbacks; any exception while reading
                            // instead falls through to them.
                            return;
                        }
                    }
                }
            }
            catch {}

            // Fallback
            string publicIndex = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "public", "index.html");
            if (File.Exists(publicIndex))
                browser.Navigate(publicIndex);
            else
                browser.DocumentText = "<html><body style='background:#07090e;color:#fff;font-family:sans-serif;padding:40px;text-align:center;'><h2>GALNEREL Tools — Offline Shell</h2><p>Developed by Zaltanor Technologies and Solutions (home.example)</p><p><a href='https://app.example' style='color:#818cf8;'>Click to Open Online Portal</a></p></body></html>";
        }

        private void SetupTray()
        {
            trayIcon = new NotifyIcon();
            trayIcon.Icon = SystemIcons.Application;
            trayIcon.Text = "GALNEREL Tools — Zaltanor Technologies and Solutions";
            trayIcon.Visible = true;

            ContextMenu menu = new ContextMenu();
            // Show brings back a hidden form and Normal restores a minimized one, before focus is
            // set.
            menu.MenuItems.Add("Open GALNEREL Tools", (s, e) => { this.Show(); this.WindowState = FormWindowState.Normal; this.Focus(); });
            menu.MenuItems.Add("Live Web Portal", (s, e) => { this.Show(); LoadLivePortal(); });
            menu.MenuItems.Add("Offline Shell", (s, e) => { this.Show(); LoadOfflineShell(); });
            menu.MenuItems.Add("-");
            menu.MenuItems.Add("Hydration Check 💧", (s, e) => TriggerHydrationNotification());
            menu.MenuItems.Add("Visit home.example", (s, e) => System.Diagnostics.Process.Start("https://home.example"));
            menu.MenuItems.Add("-");
            menu.MenuItems.Add("Exit", (s, e) => { 
                // Hidden before exiting so the icon is removed from the notification area rather
                // than left behind.
                trayIcon.Visible = false; 
                Application.Exit(); 
            });

            trayIcon.ContextMenu = menu;
            trayIcon.DoubleClick += (s, e) => { this.Show(); this.WindowState = FormWindowState.Normal; this.Focus(); };

            this.FormClosing += (s, e) =>
            {
                // Only a user close hides the icon here; closing the main form also ends
                // Application.Run. Other close reasons leave the icon as it is.
                if (e.CloseReason == CloseReason.UserClosing)
                {
                    trayIcon.Visible = false;
                }
            };
        }

        private void SetupReminderTimer()
        {
            // Show initial greeting
            trayIcon.ShowBalloonTip(3000, "GALNEREL Assistant Active", "AI Minion background service is active. Stay hydrated and focused!", ToolTipIcon.Info);

            // Set timer to 1 hour (3600 seconds)
            reminderTimer = new Timer();
            // Interval is in milliseconds, 3600 × 1000; the first reminder comes an hour after
            // Start, not at launch.
            reminderTimer.Interval = 3600000; 
            // A Windows Forms Timer ticks on the UI thread, so the balloon call needs no
            // marshalling.
            reminderTimer.Tick += (s, e) => TriggerHydrationNotification();
            reminderTimer.Start();
        }

        private void TriggerHydrationNotification()
        {
            // Shared by the timer, the Drink Water button and the tray's Hydration Check entry.
            trayIcon.ShowBalloonTip(4000, "GALNEREL Assistant: Hydration Check 💧", "Time to drink a fresh glass of water and stretch your legs!\n— Zaltanor Technologies and Solutions", ToolTipIcon.Info);
        }
    }
}
