using System;

namespace AndroidHost
{
    /// <summary>
    /// The start: AndroidHost CLOUD_ADDRESS. Starts the app on a Phone (data folder TALRATIX_DATA, default
    /// ./appdata), then reads one command a line from standard input and prints the screen after each.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: AndroidHost <cloud address>");
                return 2;
            }

            var running = true;
            // Killing the app's process (logout does) ends the program, as on Android.
            AppDomain.CurrentDomain.ProcessExit += (s, e) => { if (running) Console.WriteLine("== (the app's process ended)"); };
            var phone = new Phone();
            phone.Start(args[0], Environment.GetEnvironmentVariable("TALRATIX_DATA") ?? "appdata");

            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                if (line.Trim() == "")
                    continue;
                Console.WriteLine("> " + line.Trim());
                Console.Write(phone.Run(line));
            }
            running = false;
            return 0;
        }
    }
}
