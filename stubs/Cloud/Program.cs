// The cloud's plain stand-in, command line: Cloud <port> <data.json>. Serves the data file on 127.0.0.1:<port>,
// prints what the app sends, and pushes each line typed on standard input to the connected app as one frame
// (once the input ends it serves until stopped).
using System;
using System.IO;
using Newtonsoft.Json.Linq;

namespace Cloud
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 2 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: Cloud <port> <data.json>");
                return 2;
            }
            using (var server = new CloudServer(JObject.Parse(File.ReadAllText(args[1])), Console.Out))
            {
                Console.WriteLine("serving " + server.Start(port));
                string line;
                while ((line = Console.ReadLine()) != null)
                    if (line.Trim().Length > 0)
                        server.Push(line).Wait();
                System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite); // no more input: serve until stopped
            }
            return 0;
        }
    }
}
