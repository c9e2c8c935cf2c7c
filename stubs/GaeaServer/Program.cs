// Stand-in for the content back end that CoolTVData calls. Start:
//   MONO_IOMAP=all mono GaeaServer.exe http://127.0.0.1:8090/ [data file]
// The data file defaults to data.json beside the program.
using System;
using System.Threading;

namespace GaeaServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8090/";
            string dataFile = args.Length > 1 ? args[1] : AppDomain.CurrentDomain.BaseDirectory + "data.json";
            new Server(prefix, dataFile).Start();
            Console.WriteLine("Listening on " + prefix + " with " + dataFile);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
