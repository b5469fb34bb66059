using System;
using System.Threading;

namespace RecipeService
{
    /// <summary>
    /// Starts the recipe service on a project (its .UFProject file, the first argument) and
    /// runs it until Ctrl+C (or the end of standard input), then stops it.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The service's log destinations go to the console.
            log4net.Config.BasicConfigurator.Configure();
            var service = new Core.RecipeService();
            service.StartService(args);
            if (!service.IsStarted)
                return 1;
            Console.WriteLine("{0} is running; press Ctrl+C to stop.", service.Title);

            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            if (Console.IsInputRedirected)
                new Thread(() => { while (Console.In.ReadLine() != null) { } stop.Set(); }) { IsBackground = true }.Start();
            stop.WaitOne();

            service.StopService();
            return 0;
        }
    }
}
