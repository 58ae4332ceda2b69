/*
 * Starts a simulator that rebuilds radio JSON on a timer and serves the latest snapshot over HTTP
 * until a key is pressed, then stops the listener. Any exception during setup is printed with its
 * stack trace.
 */
namespace RadioDataServer
{
    using System;

    internal class Program
    {
        /// <summary>
        /// HttpListener prefixes end with a slash; requests under this path get the JSON.
        /// </summary>
        private const string ServiceHttpUrl = "http://localhost:8080/radios/";

        private const int DataUpdateIntervalInSeconds = 5;

        private static void Main()
        {
            try
            {
                var simulatorData = new SimulatorDataSupplier(new RoutesDataSupplier(), DataUpdateIntervalInSeconds);
                // The request is ignored, so every request gets the current snapshot. The listener
                // starts in this constructor.
                var service = new WebServer(request => simulatorData.GetJsonData(), ServiceHttpUrl);
                service.Run();

                Console.WriteLine("Science Cup - radio parameters simulator.");
                Console.WriteLine("Simulator is listening on " + ServiceHttpUrl);
                Console.WriteLine(string.Format("Data are updated every {0} seconds.", DataUpdateIntervalInSeconds));
                Console.WriteLine("Press a key to quit.");
                // Run works on thread-pool threads, so this wait keeps the process serving.
                Console.ReadKey();

                service.Stop();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message + " : "  + e.StackTrace);
            }
        }
    }
}
