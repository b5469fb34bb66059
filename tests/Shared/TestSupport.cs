using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace Platform.Tests
{
    /// <summary>What the test projects share: a free port, waiting for a condition, and copies of samples/SampleProject.</summary>
    public static class TestSupport
    {
        /// <summary>A port on 127.0.0.1 that nothing listens on just now.</summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Polls the condition every 50 ms until it holds (true) or the time is up (false).</summary>
        public static bool WaitFor(Func<bool> condition, int milliseconds = 20000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > milliseconds)
                    return false;
                Thread.Sleep(50);
            }
            return true;
        }

        /// <summary>
        /// The rows of an XPO XML store file (none while it is missing or being written), read
        /// without keeping its writer from writing it.
        /// </summary>
        public static List<XElement> XmlStoreRows(string file)
        {
            try
            {
                using (var store = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                    return XDocument.Load(store).Root.Elements().ToList();
            }
            catch (Exception e) when (e is IOException || e is XmlException)
            {
                return new List<XElement>();
            }
        }

        /// <summary>The checkout's root: the first folder above the test's build folder that holds samples/SampleProject.</summary>
        public static string RepositoryRoot
        {
            get
            {
                for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
                    if (Directory.Exists(Path.Combine(dir.FullName, "samples", "SampleProject")))
                        return dir.FullName;
                throw new DirectoryNotFoundException("samples/SampleProject");
            }
        }

        /// <summary>A fresh copy of samples/SampleProject in the temp folder [suite]/[guid]: the copy's folder.</summary>
        public static string CopyOfSampleProject(string suite)
        {
            string folder = Path.Combine(Path.GetTempPath(), suite, Guid.NewGuid().ToString("N"));
            CopyFolder(Path.Combine(RepositoryRoot, "samples", "SampleProject"), folder);
            return folder;
        }

        public static void CopyFolder(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
            foreach (string dir in Directory.GetDirectories(from))
                CopyFolder(dir, Path.Combine(to, Path.GetFileName(dir)));
        }
    }
}
