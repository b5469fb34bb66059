using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DeployServer.Processes;
using Microsoft.AspNetCore.SignalR;

namespace DeployServer.Hubs {
    /// <summary>
    /// Runtime machines connect here. A project (a folder under pathSourceDeploy) is pushed to them
    /// with its files; the programs ProcessInfo runs on this machine are listed, started and stopped.
    /// </summary>
    public class DeployServerHub : Hub {
        public const string ReceiveProject = "ReceiveProject";

        /// <summary>Folder holding one sub-folder per project; set by Startup from the settings.</summary>
        public static string pathSourceDeploy;

        public string[] GetProjects() {
            return Directory.GetDirectories(pathSourceDeploy).Select(Path.GetFileName).ToArray();
        }

        /// <summary>
        /// Sends the project's files, keyed by their path inside the project folder, to every other
        /// connected client.
        /// </summary>
        public Task DeployProject(string project) {
            string folder = Path.Combine(pathSourceDeploy, Path.GetFileName(project));
            var files = Directory.GetFiles(folder, "*", SearchOption.AllDirectories)
                .ToDictionary(file => Path.GetRelativePath(folder, file).Replace('\\', '/'), File.ReadAllBytes);
            return Clients.Others.SendAsync(ReceiveProject, project, files);
        }

        public ProcessData[] GetProcesses() {
            return ProcessInfo.GetProcesses();
        }

        public RuntimeInfo GetRuntimeInfo() {
            return new RuntimeInfo();
        }

        public void StartProcess(string name) {
            Find(name).Start();
        }

        public void StopProcess(string name) {
            Find(name).Stop();
        }

        static ProcessInfo Find(string name) {
            return ProcessInfo.Find(name) ?? throw new HubException("No program named " + name);
        }
    }
}
