using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using Platform.Tests;

namespace Web.Tests
{
    /// <summary>
    /// The built web HMI program (WebNExTHMI's output) started with `dotnet WebNExTHMI.dll`, from its own
    /// folder or from a copy of it, on 127.0.0.1 and a free port.
    /// </summary>
    public sealed class WebProgram : IDisposable
    {
        readonly Process process;

        public WebProgram(string folder, params string[] args)
        {
            var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
            info.ArgumentList.Add(Path.Combine(folder, "WebNExTHMI.dll"));
            foreach (string arg in args)
                info.ArgumentList.Add(arg);
            process = Process.Start(info);
            process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (Output) Output.AppendLine(e.Data); };
            process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (Output) Output.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }

        public System.Text.StringBuilder Output { get; } = new System.Text.StringBuilder();

        /// <summary>The page at the root of the url, once the program answers (null when it never does).</summary>
        public string WaitForPage(string url, int milliseconds = 60000)
        {
            using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < milliseconds && !process.HasExited)
            {
                try
                {
                    return http.GetStringAsync(url).Result;
                }
                catch (AggregateException)
                {
                    Thread.Sleep(200);
                }
            }
            return null;
        }

        public void Dispose()
        {
            try { process.Kill(true); process.WaitForExit(10000); } catch (InvalidOperationException) { }
            process.Dispose();
        }

        /// <summary>The folder of the built program (WebNExTHMI/bin/[configuration]/net10.0).</summary>
        public static string BuiltFolder
        {
            get
            {
                string configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
                return Path.Combine(TestSupport.RepositoryRoot, "WebNExTHMI", "bin", configuration, "net10.0");
            }
        }

        /// <summary>A settings file as AppSettings.json holds them, for a project and a port.</summary>
        public static string Settings(string project, int port)
        {
            return "{ \"IPAddress\": \"127.0.0.1\", \"Port\": \"" + port + "\", \"BasePath\": " + System.Text.Json.JsonSerializer.Serialize(project) + ", \"DisableHttpsRedirection\": \"True\" }";
        }
    }
}
