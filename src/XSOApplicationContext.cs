/*
 * Runs a tray icon beside the XSOverlay process and tears down the related processes when it ends.
 * The constructor shows the icon, remembers a running "XSOverlay" process, then starts a
 * background thread that checks it once a second. That thread and the tray's exit item share one
 * cleanup routine, which kills the main app, media manager and node server, hides the icon, then
 * kills the tray's own process.
 */
using System.Diagnostics;
using System.Windows.Forms;

namespace XSOverlayApp
{
    /// <summary>
    /// Custom application context that handles process management and tray icon display
    /// </summary>
    public class XSOApplicationContext : ApplicationContext
    {
        private System.Threading.Thread XSOMainAppPollingThread;
        private Process TrayProcess;
        private Process XSOverlayMainApplication;
        private Process XSONodeServer;
        
        private System.Windows.Forms.NotifyIcon trayIcon;
        public XSOApplicationContext()
        {
            CreateTrayIcon();
            // If no "XSOverlay" process is found, the main-app field stays null and the first poll
            // runs cleanup at once.
            FetchXSOProcesses();
            
            TrayProcess = Process.GetCurrentProcess();

            // The poller must start only after the tray's own process is recorded, because cleanup
            // reads it.
            XSOMainAppPollingThread = new System.Threading.Thread(PollForMainApplication);
            XSOMainAppPollingThread.Start();
        }

        private void FetchXSOProcesses()
        {
            Process[] processes = Process.GetProcessesByName("XSOverlay");
            if (processes.Length >= 1)
            {
                // When several processes share the name, only the first one returned is tracked.
                XSOverlayMainApplication = processes[0];
            }
        }

        private void CreateTrayIcon()
        {
            trayIcon = new System.Windows.Forms.NotifyIcon()
            {
                Icon = Properties.Resources.appicon_32,
                ContextMenu = new System.Windows.Forms.ContextMenu(new MenuItem[] {
                    new System.Windows.Forms.MenuItem("Exit XSOverlay", new System.EventHandler(Exit))
                }),
                Visible = true
            };
        }

        private void Exit(object sender, System.EventArgs e)
        {
            CleanupXSOverlayProcesses();
        }

        private void PollForMainApplication() {
            while (true) {
                bool mainAppClosed = XSOverlayMainApplication == null || XSOverlayMainApplication.HasExited;
                if (mainAppClosed) {
                    CleanupXSOverlayProcesses();
                }
                System.Threading.Thread.Sleep(1000);
            }
        }

        private void KillProcess(string processName)
        {
            Process[] processes = Process.GetProcessesByName(processName);
            KillAllProcessesFromList(processes);
        }

        private void CleanupXSOverlayProcesses()
        {
            CleanupProcess(XSOverlayMainApplication);
            KillProcess("XSOverlay Media Manager");
            KillProcess("XSOverlay-Node-Server");

            // The icon is hidden before the self-kill below, since nothing in this process runs
            // after it.
            trayIcon.Visible = false;
            if (!TrayProcess.HasExited) {
                TrayProcess.Kill();
            }
        }

        private void KillAllProcessesFromList(Process[] processes)
        {
            if (processes.Length > 0)
            {
                for (int i = 0; i < processes.Length; i++)
                {
                    CleanupProcess(processes[i]);
                }

            }
        }

        private void CleanupProcess(Process process)
        {
            if (process != null)
            {
                // Skipping processes that have already exited avoids calling Kill on a finished
                // process.
                if (!process.HasExited)
                {
                    process.Kill();
                }
            }
        }
    }
}
