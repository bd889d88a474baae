using Microsoft.Win32.TaskScheduler;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Security.Principal;
using XSOverlayAdminDetection;
using System.ComponentModel;

namespace XSOverlayApp
{
    static class Logger
    {
        public static void Log(string logMessage) => LogWrite(logMessage);

        private static void LogWrite(string logMessage)
        {
            string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // The roaming folder path is rewritten to the sibling LocalLow folder; this matches on
            // the substring "Roaming" anywhere in the path.
            appData = appData.Replace("Roaming", "LocalLow");

            string logFilePath = appData + "/Elrador/XSOverlay/Launcher/Logs/log_launcher.txt";
            
            // The folder is created before appending because AppendAllText creates the file but
            // not missing directories.
            if (!Directory.Exists(appData + "/Elrador/XSOverlay/Launcher/Logs/"))
            {
                Directory.CreateDirectory(appData + "/Elrador/XSOverlay/Launcher/Logs/");
            }
            
            Console.WriteLine(logMessage);

            // Failures to write the file are swallowed so logging never stops the launcher; the
            // console copy is already written.
            try
            {
                // Timestamps are UTC.
                var logdata = $"{DateTime.UtcNow} | {logMessage + Environment.NewLine}";
                File.AppendAllText(logFilePath, logdata);
            }
            catch (Exception)
            {
            }
        }

        public static void ClearLastLog()
        {
            string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            appData = appData.Replace("Roaming", "LocalLow");

            string logFilePath = appData + "/Elrador/XSOverlay/Launcher/Logs/log_launcher.txt";
            if (File.Exists(logFilePath)) File.Delete(logFilePath);
        }
    }

    public enum LaunchFlags
    {
        /// <summary>
        /// Values are distinct bits, so flags can be combined with bitwise OR.
        /// </summary>
        None = 0,
        CreateTasks = 2,
        CleanTasks = 4,
        LaunchedFromTaskWithAdminPermission = 8,
    }

    public struct XSOSettings
    {
        /// <summary>
        /// Populate makes a missing property deserialize as false.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(false)]
        public bool AllowAdminPermissions;
    }
}
