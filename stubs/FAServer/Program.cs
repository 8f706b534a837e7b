// Starts the stand-in for the vendor's server (Server.cs) for a person: FAServer.exe [client-settings.json]
// The optional JSON file holds the object that /json/clientSetting answers.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace FAServer
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var settings = args.Length > 0 ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(args[0])) : null;
            var server = new Server(settings);
            server.Start();
            Console.WriteLine("Listening on " + server.BaseAddress + "  (Enter stops)");
            Console.ReadLine();
            server.Stop();
        }
    }
}
