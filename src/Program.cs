/*
 * Prepares the process and opens the main window: it requests DPI awareness, writes a per-user
 * browser emulation value for this executable, then runs the message loop on MainWindow. Each
 * setup step swallows its own exceptions, so a failure there never stops the window from opening.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;

namespace DranoRex
{
    internal static class Program
    {
        [DllImport("user32.dll", EntryPoint = "SetProcessDPIAware")]
        private static extern bool SetProcessDPIAware();

        [STAThread]
        private static void Main()
        {
            try
            {
                SetProcessDPIAware();
            }
            catch {}

            // Make the embedded browser use the IE11 rendering engine
            try
            {
                string exeName = Process.GetCurrentProcess().ProcessName + ".exe";
                // Written before Application.Run builds MainWindow, whose constructor creates the
                // WebBrowser control.
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Internet Explorer\\Main\\FeatureControl\\FEATURE_BROWSER_EMULATION"))
                {
                    if (key != null)
                        key.SetValue(exeName, 11001, RegistryValueKind.DWord);
                }
            }
            catch {}

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainWindow());
        }
    }
}
