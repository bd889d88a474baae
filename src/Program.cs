/*
 * Starts XSOverlay.exe, relaunching itself with raised rights through a scheduled task when the
 * settings allow it. Main folds the command-line arguments into LaunchFlags. The CreateTasks and
 * CleanTasks flags only register or delete the scheduled task, need admin rights, and then exit.
 * Otherwise the settings JSON decides whether to restart through that task. The task reruns this
 * executable with a marker flag, so the second run skips the restart and goes on to start
 * XSOverlay.exe. Logger writes every step to the console and to a log file that is cleared at each
 * start.
 */
using Microsoft.Win32.TaskScheduler;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using XSOverlayAdminDetection;
using System.ComponentModel;
using System.Windows.Forms;

namespace XSOverlayApp
{
    static class Program
    {
        const string AdminTaskName = "XSOverlay Launcher";

        [STAThread]
        static void Main(string[] args)
        {
            Logger.ClearLastLog();
            LaunchFlags flags = LaunchFlags.None;
            foreach (string arg in args)
            {
                // The leading dashes are trimmed and case is ignored, so "-createtasks" parses.
                // Arguments that don't parse are skipped. A number such as "6" also parses and
                // sets both task flags.
                if (Enum.TryParse(arg.TrimStart('-'), true, out LaunchFlags flag)) flags |= flag;
            }
            Logger.Log("Launch flags: " + flags);

            // Both task flags can be given in one run. The task is then created and immediately
            // deleted.
            if ((flags & (LaunchFlags.CreateTasks | LaunchFlags.CleanTasks)) != 0)
            {
                if (!AdminDetection.IsRunningAsAdmin())
                {
                    Logger.Log("Creating or cleaning tasks needs admin permissions.");
                    return;
                }
                if (flags.HasFlag(LaunchFlags.CreateTasks))
                {
                    TaskDefinition task = TaskService.Instance.NewTask();
                    task.Principal.RunLevel = TaskRunLevel.Highest;
                    task.Principal.UserId = WindowsIdentity.GetCurrent().Name;
                    // The marker argument stops the elevated run from taking the restart branch
                    // again, which would otherwise loop forever.
                    task.Actions.Add(Application.ExecutablePath, "-LaunchedFromTaskWithAdminPermission", Application.StartupPath);
                    TaskService.Instance.RootFolder.RegisterTaskDefinition(AdminTaskName, task);
                    Logger.Log("Created the admin task.");
                }
                if (flags.HasFlag(LaunchFlags.CleanTasks))
                {
                    // Passing false means no exception is thrown when no task exists.
                    TaskService.Instance.RootFolder.DeleteTask(AdminTaskName, false);
                    Logger.Log("Deleted the admin task.");
                }
                return;
            }

            // LocalLow is found by replacing "Roaming" in the roaming AppData path.
            string settingsPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).Replace("Roaming", "LocalLow") + "/Elrador/XSOverlay/Launcher/settings.json";
            // When the file is missing, the defaults apply and AllowAdminPermissions is false.
            XSOSettings settings = File.Exists(settingsPath) ? JsonConvert.DeserializeObject<XSOSettings>(File.ReadAllText(settingsPath)) : new XSOSettings();
            if (settings.AllowAdminPermissions && !flags.HasFlag(LaunchFlags.LaunchedFromTaskWithAdminPermission))
            {
                Task adminTask = TaskService.Instance.GetTask(AdminTaskName);
                if (adminTask != null)
                {
                    Logger.Log("Restarting through the admin task.");
                    adminTask.Run();
                    return;
                }
                Logger.Log("No admin task is registered; going on without admin permissions.");
            }

            Logger.Log("Starting XSOverlay.exe");
            Process.Start(Path.Combine(Application.StartupPath, "XSOverlay.exe"));
            // Keeps the launcher process running on this context after XSOverlay.exe has started.
            Application.Run(new XSOApplicationContext());
        }
    }

    static class Logger
    {
        public static void Log(string logMessage) => LogWrite(logMessage);

        private static void LogWrite(string logMessage)
        {
            string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            appData = appData.Replace("Roaming", "LocalLow");

            string logFilePath = appData + "/Elrador/XSOverlay/Launcher/Logs/log_launcher.txt";
            
            if (!Directory.Exists(appData + "/Elrador/XSOverlay/Launcher/Logs/"))
            {
                Directory.CreateDirectory(appData + "/Elrador/XSOverlay/Launcher/Logs/");
            }
            
            // The message still reaches the console even if the file write below fails.
            Console.WriteLine(logMessage);

            try
            {
                var logdata = $"{DateTime.UtcNow} | {logMessage + Environment.NewLine}";
                File.AppendAllText(logFilePath, logdata);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Main calls this first, so each log file holds only one run.
        /// </summary>
        public static void ClearLastLog()
        {
            string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            appData = appData.Replace("Roaming", "LocalLow");

            string logFilePath = appData + "/Elrador/XSOverlay/Launcher/Logs/log_launcher.txt";
            if (File.Exists(logFilePath)) File.Delete(logFilePath);
        }
    }

    /// <summary>
    /// Bit values, combined with |= in Main.
    /// </summary>
    public enum LaunchFlags
    {
        None = 0,
        CreateTasks = 2,
        CleanTasks = 4,
        LaunchedFromTaskWithAdminPermission = 8,
    }

    public struct XSOSettings
    {
        /// <summary>
        /// Populate sets false when the JSON has no such property.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(false)]
        public bool AllowAdminPermissions;
    }
}
