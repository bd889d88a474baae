// Stand-in for the Windows Task Scheduler (NuGet package TaskScheduler), which needs Windows.
// A registered task is a file under the user's application data; Run starts its program.
using System;
using System.Diagnostics;
using System.IO;

namespace Microsoft.Win32.TaskScheduler
{
    public enum TaskRunLevel { LUA, Highest }

    public class TaskPrincipal
    {
        public TaskRunLevel RunLevel { get; set; }
        public string UserId { get; set; }
    }

    public class ActionCollection
    {
        internal string[] Exec;
        public void Add(string path, string arguments = null, string workingDirectory = null) => Exec = new[] { path, arguments, workingDirectory };
    }

    public class TaskDefinition
    {
        public TaskPrincipal Principal { get; } = new TaskPrincipal();
        public ActionCollection Actions { get; } = new ActionCollection();
    }

    public class RunningTask { }

    public class Task
    {
        internal string[] Exec;
        /// <summary>
        /// The stub ignores the parameters and the principal's run level and starts the program
        /// directly, unlike the library, which has the Task Scheduler service run the task.
        /// </summary>
        public RunningTask Run(params string[] parameters)
        {
            Process.Start(new ProcessStartInfo(Exec[0], Exec[1]) { WorkingDirectory = Exec[2], UseShellExecute = false });
            return new RunningTask();
        }
    }

    public class TaskFolder
    {
        internal static string Dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TaskScheduler");

        public Task RegisterTaskDefinition(string path, TaskDefinition definition)
        {
            Directory.CreateDirectory(Dir);
            File.WriteAllLines(Path.Combine(Dir, path), definition.Actions.Exec);
            return TaskService.Instance.GetTask(path);
        }

        /// <summary>
        /// The stub ignores exceptionOnNotExists, unlike the library, which throws for a missing
        /// task when the flag is true.
        /// </summary>
        public void DeleteTask(string name, bool exceptionOnNotExists) => File.Delete(Path.Combine(Dir, name));
    }

    public class TaskService
    {
        public static TaskService Instance { get; } = new TaskService();
        public TaskFolder RootFolder { get; } = new TaskFolder();
        public TaskDefinition NewTask() => new TaskDefinition();

        public Task GetTask(string taskPath)
        {
            string file = Path.Combine(TaskFolder.Dir, taskPath);
            return File.Exists(file) ? new Task { Exec = File.ReadAllLines(file) } : null;
        }
    }
}
