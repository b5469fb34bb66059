using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using DeployServer.Processes;
using Microsoft.AspNetCore.SignalR.Client;
using Xunit;

namespace Deploy.Tests
{
    public class DeployServerTests : IClassFixture<DeployServerFixture>
    {
        private readonly DeployServerFixture _server;

        public DeployServerTests(DeployServerFixture server)
        {
            _server = server;
        }

        [Theory]
        [InlineData("Admin#123", true)]
        [InlineData("Admin#124", false)]
        public async Task SeededAdminSignsInWithItsPasswordOnly(string password, bool signedIn)
        {
            Assert.True(File.Exists(Path.Combine(_server.Folder, "deployserver.db")));
            var cookies = new CookieContainer();
            using var http = new HttpClient(new HttpClientHandler { CookieContainer = cookies, AllowAutoRedirect = false });
            string page = await http.GetStringAsync(_server.Url + "/Identity/Account/Login");
            string token = Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;

            var response = await http.PostAsync(_server.Url + "/Identity/Account/Login", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["Input.Email"] = "admin@localhost",
                ["Input.Password"] = password,
                ["__RequestVerificationToken"] = token
            }));

            Assert.Equal(signedIn ? HttpStatusCode.Redirect : HttpStatusCode.OK, response.StatusCode);
            Assert.Equal(signedIn, cookies.GetCookies(new Uri(_server.Url)).Any(c => c.Name == ".AspNetCore.Identity.Application"));
        }

        [Fact]
        public async Task ProjectIsPushedToConnectedRuntimeClient()
        {
            await using var runtime = _server.Connect();
            await using var deployer = _server.Connect();
            var received = new TaskCompletionSource<(string Name, Dictionary<string, byte[]> Files)>();
            runtime.On<string, Dictionary<string, byte[]>>("ReceiveProject", (name, files) => received.TrySetResult((name, files)));
            await runtime.StartAsync();
            await deployer.StartAsync();

            Assert.Contains("Line1", await deployer.InvokeAsync<string[]>("GetProjects"));
            await deployer.InvokeAsync("DeployProject", "Line1");
            var project = await received.Task.WaitAsync(TimeSpan.FromSeconds(10));

            Assert.Equal("Line1", project.Name);
            Assert.Equal(new[] { "Screens/Main.svg", "project.json" }, project.Files.Keys.OrderBy(k => k, StringComparer.Ordinal));
            Assert.Equal(DeployServerFixture.ScreenText, Encoding.UTF8.GetString(project.Files["Screens/Main.svg"]));
        }

        [Fact]
        public async Task ProgramIsStartedWatchedAndStopped()
        {
            await using var hub = _server.Connect();
            await hub.StartAsync();

            var worker = await WaitFor(hub, "worker", p => p.status == ProcessStatus.Running && p.physicalMemoryUsage > 0);
            Assert.Contains("started", worker.processOutput);
            int pid = int.Parse(File.ReadAllText(Path.Combine(_server.Folder, "worker.pid")).Trim());
            Assert.True(Directory.Exists("/proc/" + pid));

            await hub.InvokeAsync("StopProcess", "worker");
            Assert.Equal(ProcessStatus.Stopped, (await WaitFor(hub, "worker", p => true)).status);
            Assert.False(Directory.Exists("/proc/" + pid));

            await hub.InvokeAsync("StartProcess", "worker");
            await WaitFor(hub, "worker", p => p.status == ProcessStatus.Running);
        }

        [Theory]
        [InlineData("restarts", true)]
        [InlineData("ends", false)]
        public async Task ProgramEndingByItselfIsRestartedOnlyWithAutoRestart(string name, bool restarted)
        {
            await using var hub = _server.Connect();
            await hub.StartAsync();

            // Three runs print more than the 500 characters kept, the floor over the 200 set.
            var program = await WaitFor(hub, name, p => p.lastError == "Exited with code 3" && (!restarted || p.processOutput.Length == 500));
            await Task.Delay(2500);
            program = await WaitFor(hub, name, p => true);

            int runs = Regex.Matches(program.processOutput, "run").Count;
            Assert.Equal(restarted, runs >= 2);
            Assert.Equal(restarted, program.processOutput.Length == 500);
            Assert.True(restarted || program.status == ProcessStatus.Stopped);
        }

        private static async Task<ProcessData> WaitFor(HubConnection hub, string name, Func<ProcessData, bool> condition)
        {
            ProcessData data = null;
            for (var deadline = DateTime.UtcNow.AddSeconds(20); DateTime.UtcNow < deadline; await Task.Delay(200))
            {
                data = (await hub.InvokeAsync<ProcessData[]>("GetProcesses")).Single(p => p.name == name);
                if (condition(data)) return data;
            }
            Assert.Fail($"{name}: status {data?.status}, error {data?.lastError}, output {data?.processOutput}");
            return null;
        }
    }
}
