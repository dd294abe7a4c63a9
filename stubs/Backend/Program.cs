// Starts the backend stand-in: Backend.exe --port 5000 --package app.zip --version 3 --group Stable
using System;
using System.Threading;

namespace Backend
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string Option(string name)
            {
                int index = Array.IndexOf(args, "--" + name);
                if (index < 0 || index + 1 >= args.Length)
                {
                    throw new ArgumentException("Usage: Backend.exe --port PORT --package FILE --version N --group GROUP");
                }
                return args[index + 1];
            }

            var server = new BackendServer(int.Parse(Option("port")), Option("package"), int.Parse(Option("version")), Option("group"));
            server.Start();
            Console.WriteLine("Backend stand-in listening on " + server.Url + ", publishing " + server.PackageUrl);
            new ManualResetEvent(false).WaitOne();
        }
    }
}
