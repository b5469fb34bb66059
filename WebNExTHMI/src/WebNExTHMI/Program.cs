/*
 * Starts the web host from a JSON settings file and runs it as a Windows service. The file is the
 * default one or a path given as --initialsettings=path, if that file exists. It is loaded into a
 * configuration root that the host builder also reads, and its IP address and port keys decide the
 * listen URL. CommandLineArgsToDictionary turns key=value arguments into the lookup Main checks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;

namespace WebNExTHMI
{
    public class Program
    {
        /// <summary>
        /// Assigned in Main before the host is built, so the builder callbacks that run during
        /// Build can read it.
        /// </summary>
        static IConfigurationRoot conf;

        public static void Main(string[] args)
        {
            string filePath = "AppSettings.json";
            // Makes the relative default path, and any relative --initialsettings path, resolve
            // against the executable's folder.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);

            Dictionary<string, string> cmdLineArgs = CommandLineArgsToDictionary(args);
            if (cmdLineArgs != null && cmdLineArgs.ContainsKey("--initialsettings"))
            {
                // The key must match exactly, with no case folding, so --InitialSettings=x.json is
                // ignored.
                string tempFilePath = cmdLineArgs["--initialsettings"].Trim();
                if (!String.IsNullOrEmpty(tempFilePath))
                {
                    if (File.Exists(tempFilePath))
                    {
                        filePath = tempFilePath;
                    }
                }
            }

            Console.WriteLine("Initial settings file path is missing! the default settings file path is: " + filePath);

            // Optional is false, so Build throws if the chosen file is missing.
            conf = new ConfigurationBuilder()
                    .AddJsonFile(filePath, false).Build();

            Microsoft.Extensions.Hosting.Host.CreateDefaultBuilder(args)
                .ConfigureAppConfiguration((hostingContext, config) => {
                    config.AddConfiguration(conf);
                })
                .ConfigureWebHostDefaults(webBuilder =>
                {
                    webBuilder.UseStartup<Startup>();
                    string url = "";
                    //if web is hostted on one usig IIS, there is no need to set url as the url is set in the Properties->Launchsettings.json file: "profiles": { "IIS Express": { "applicationUrl": "http://localhost:5000/"},
                    if (conf[Strings.IPAddress] != Strings.IISExpressUrl)
                    {
                        if (conf.GetSection(Strings.UrlsSection) == null || conf[Strings.IPAddress] != null)
                        {
                            url = string.Format(Strings.StartsWithHTTPUrlFormat, conf[Strings.IPAddress] ?? Strings.DefaultHost);
                        }
                    }
                    if (conf[Strings.Port] != Strings.IISExpressUrl)
                    {
                        if (conf.GetSection(Strings.UrlsSection) == null || conf[Strings.Port] != null)
                        {
                            // The port format gets the current url as its first argument, which is
                            // still empty when the address step was skipped.
                            url = string.Format(Strings.UrlFormat, url, (conf[Strings.Port] ?? Strings.DefaultPort));
                        }
                    }

                    // With no url built, UseUrls is not called and the host keeps the URLs it gets
                    // elsewhere.
                    if (string.IsNullOrEmpty(url) == false)
                    {
                        webBuilder.UseUrls(url);
                    }
                })
                .UseWindowsService()
                .Build()
                .Run();
        }


        static Dictionary<string, string> CommandLineArgsToDictionary(string[] args)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            if (args != null && args.Length > 0)
            {
                char[] splitter = { '=' };
                foreach (string arg in args)
                {
                    // Splits at the first '=', so "a=b=c" gives key "a" and value "b=c". Arguments
                    // with no '=' or a leading '=' are dropped, and a repeated key keeps its last
                    // value.
                    int index = arg.IndexOf(splitter[0]);
                    if (index > 0)
                        result[arg.Substring(0, index)] = arg.Substring(index + 1);
                }
            }
            return result;
        }
    }
}
