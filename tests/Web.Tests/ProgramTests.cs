using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using Platform.Tests;

namespace Web.Tests
{
    /// <summary>The program as `dotnet run` starts it: its settings file, the project it opens, its hub.</summary>
    public class ProgramTests : IDisposable
    {
        readonly Samples sample = new Samples();
        readonly string folder = Path.Combine(Path.GetTempPath(), "WebTests", Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            sample.Dispose();
            try { Directory.Delete(folder, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }

        /// <summary>
        /// default: AppSettings.json beside the program; named: --initialsettings=FILE; missing: a
        /// named file that does not exist falls back to AppSettings.json.
        /// </summary>
        [Theory]
        [InlineData("default")]
        [InlineData("named")]
        [InlineData("missing")]
        public void ProgramListensWhereItsSettingsFileSaysAndOpensTheProject(string settings)
        {
            int port = TestSupport.FreePort();
            string programFolder = WebProgram.BuiltFolder;
            string[] args = new string[0];
            Directory.CreateDirectory(folder);
            if (settings == "named")
            {
                string file = Path.Combine(folder, "named.json");
                File.WriteAllText(file, WebProgram.Settings(sample.Project, port));
                args = new[] { "--initialsettings=" + file };
            }
            else
            {
                programFolder = Path.Combine(folder, "program");
                TestSupport.CopyFolder(WebProgram.BuiltFolder, programFolder);
                File.WriteAllText(Path.Combine(programFolder, "AppSettings.json"), WebProgram.Settings(sample.Project, port));
                if (settings == "missing")
                    args = new[] { "--initialsettings=" + Path.Combine(folder, "nothing-here.json") };
            }

            using var program = new WebProgram(programFolder, args);
            string page = program.WaitForPage("http://127.0.0.1:" + port + "/");

            Assert.True(page != null, program.Output.ToString());
            Assert.Contains("<title>SampleProject</title>", page);
        }

        /// <summary>
        /// The licence grants no web session (LicenseView refuses), so the hub closes every
        /// connection as it opens.
        /// </summary>
        [Fact]
        public async Task HubRefusesAConnectionPastTheLicensedSessions()
        {
            int port = TestSupport.FreePort();
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, "named.json");
            File.WriteAllText(file, WebProgram.Settings(sample.Project, port));
            using var program = new WebProgram(WebProgram.BuiltFolder, "--initialsettings=" + file);
            Assert.True(program.WaitForPage("http://127.0.0.1:" + port + "/") != null, program.Output.ToString());

            await using HubConnection connection = new HubConnectionBuilder()
                .WithUrl("http://127.0.0.1:" + port + "/datadevexpress")
                .AddMessagePackProtocol()
                .Build();
            var closed = new TaskCompletionSource<Exception>();
            connection.Closed += error => { closed.TrySetResult(error); return Task.CompletedTask; };
            await connection.StartAsync();
            Task done = await Task.WhenAny(closed.Task, Task.Delay(30000));

            Assert.Same(closed.Task, done);
            Assert.Contains("No web session is free: 0 licensed.", closed.Task.Result?.Message);
        }
    }
}
