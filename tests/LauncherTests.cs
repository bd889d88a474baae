/*
 * Runs the built launcher as its own process, with XDG_CONFIG_HOME set to a fresh temporary
 * directory, and reads the launcher's settings and log from under that directory. Each test waits
 * for a process named XSOverlay, kills it, and checks that the launcher exits and what its log
 * says. The task tests first run -CreateTasks and write settings.json before launching.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

// One class: the launcher ends processes by name, so these tests must not run side by side.
public class LauncherTests
{
    readonly string home = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

    string LauncherFolder => home + "/Elrador/XSOverlay/Launcher/";
    string Log => File.ReadAllText(LauncherFolder + "Logs/log_launcher.txt");

    Process Launch(string args = "")
    {
        var info = new ProcessStartInfo(Path.GetFullPath("../../../../src/bin/Debug/net48/XSOverlayApp.exe"), args) { UseShellExecute = false };
        info.EnvironmentVariables["XDG_CONFIG_HOME"] = home;
        return Process.Start(info);
    }

    static Process MainApplication()
    {
        // Polls every 100 ms for at most 150 tries, about 15 seconds, because the sleep in the
        // loop's step runs after each failed look.
        for (int i = 0; i < 150; i++, Thread.Sleep(100))
        {
            Process[] found = Process.GetProcessesByName("XSOverlay");
            if (found.Length > 0) return found[0];
        }
        throw new TimeoutException("XSOverlay.exe was not started");
    }

    void AssertLauncherStartsMainApplicationItself()
    {
        Process launcher = Launch();
        MainApplication().Kill();
        Assert.True(launcher.WaitForExit(10000));
        // The log must not contain the task launch flag, which the log shows for a launcher
        // started from the admin task.
        Assert.DoesNotContain("LaunchedFromTaskWithAdminPermission", Log);
    }

    [Fact]
    public void KillingTheMainApplicationEndsTheLauncherAndTheNodeServer()
    {
        // A copy of sleep gives a process named XSOverlay-Node-Server that runs for 600 seconds
        // unless something ends it, so its exit within 5 seconds shows that the launcher ended it.
        File.Copy("/bin/sleep", home + "/XSOverlay-Node-Server");
        Process nodeServer = Process.Start(home + "/XSOverlay-Node-Server", "600");
        AssertLauncherStartsMainApplicationItself();
        Assert.True(nodeServer.WaitForExit(5000));
        Assert.Matches(@"\d:\d\d:\d\d.* \| Starting XSOverlay.exe", Log);
    }

    [Fact]
    public void TheAdminTaskRestartsTheLauncherUntilItIsCleaned()
    {
        Launch("-CreateTasks").WaitForExit();
        File.WriteAllText(LauncherFolder + "settings.json", "{\"AllowAdminPermissions\": true}");
        Launch();
        MainApplication().Kill();
        Assert.Contains("Launch flags: LaunchedFromTaskWithAdminPermission", Log);
        Thread.Sleep(2000); // the launcher that the task started ends on its next poll
        // Removes the tasks, so that the next launch has no task to start the launcher from.
        Launch("-cleantasks").WaitForExit();
        AssertLauncherStartsMainApplicationItself();
    }

    [Fact]
    public void ASettingsFileWithoutTheSettingKeepsTheLauncherFromTheTask()
    {
        Launch("-CreateTasks").WaitForExit();
        File.WriteAllText(LauncherFolder + "settings.json", "{}");
        AssertLauncherStartsMainApplicationItself();
    }
}
