using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using Platform.Tests;

namespace Deploy.Tests
{
    /// <summary>
    /// Runs the built deploy server on 127.0.0.1 with a free port, in a new folder holding its
    /// shipped appsettings.json, a project to push and the programs it is to run.
    /// </summary>
    public sealed class DeployServerFixture : IAsyncLifetime
    {
        public const string ScreenText = "<svg id=\"main\"/>";

        private readonly StringBuilder _log = new StringBuilder();
        private Process _server;

        public string Folder { get; } = Directory.CreateTempSubdirectory("deploy-tests-").FullName;
        public string Url { get; private set; }

        public async ValueTask InitializeAsync()
        {
            // tests/Deploy.Tests/bin/<configuration>/net10.0 -> DeployServer/bin/<configuration>/net10.0
            var testBin = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            string serverBin = Path.Combine(testBin.Parent.Parent.Parent.Parent.Parent.FullName,
                "DeployServer", "bin", testBin.Parent.Name, "net10.0");
            File.Copy(Path.Combine(serverBin, "appsettings.json"), Path.Combine(Folder, "appsettings.json"));
            Directory.CreateDirectory(Path.Combine(Folder, "Projects", "Line1", "Screens"));
            File.WriteAllText(Path.Combine(Folder, "Projects", "Line1", "project.json"), "{ \"name\": \"Line1\" }");
            File.WriteAllText(Path.Combine(Folder, "Projects", "Line1", "Screens", "Main.svg"), ScreenText);
            File.WriteAllText(Path.Combine(Folder, "processes.json"), JsonSerializer.Serialize(new object[]
            {
                new { name = "worker", fileName = "/bin/sh", commandLine = "-c \"echo started; echo $$ > worker.pid; exec sleep 120\"" },
                new { name = "restarts", fileName = "/bin/sh", commandLine = "-c \"printf 'run%0200d\\n' 0; exit 3\"", autoRestart = true },
                new { name = "ends", fileName = "/bin/sh", commandLine = "-c \"printf 'run%0200d\\n' 0; exit 3\"", autoRestart = false }
            }));

            Url = "http://127.0.0.1:" + TestSupport.FreePort();

            // SettingsMaxLength below the floor: the server keeps 500 characters of output.
            var start = new ProcessStartInfo("dotnet")
            {
                WorkingDirectory = Folder,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            foreach (var arg in new[] { Path.Combine(serverBin, "DeployServer.dll"), "--urls", Url, "--SettingsMaxLength=200" })
                start.ArgumentList.Add(arg);
            _server = Process.Start(start);
            _server.OutputDataReceived += (s, e) => { lock (_log) _log.AppendLine(e.Data); };
            _server.ErrorDataReceived += (s, e) => { lock (_log) _log.AppendLine(e.Data); };
            _server.BeginOutputReadLine();
            _server.BeginErrorReadLine();

            using var http = new HttpClient();
            for (var deadline = DateTime.UtcNow.AddSeconds(90); ; await Task.Delay(250))
            {
                try
                {
                    if ((await http.GetAsync(Url + "/Identity/Account/Login")).IsSuccessStatusCode) return;
                }
                catch (HttpRequestException)
                {
                }
                if (_server.HasExited || DateTime.UtcNow > deadline)
                    throw new InvalidOperationException("The deploy server did not start:\n" + _log);
            }
        }

        public HubConnection Connect()
        {
            return new HubConnectionBuilder().WithUrl(Url + "/deployserverhub").AddMessagePackProtocol().Build();
        }

        public async ValueTask DisposeAsync()
        {
            if (!_server.HasExited)
            {
                // A stop request, so the server ends the programs it runs.
                using (var kill = Process.Start("kill", "-TERM " + _server.Id)) kill.WaitForExit();
                if (!_server.WaitForExit(20000)) _server.Kill();
            }
            _server.Dispose();
            Directory.Delete(Folder, true);
            await Task.CompletedTask;
        }
    }
}
