// Stand-in for the Android device (not on this machine): the host's command line.
using System;

namespace Talreren.Host
{
    public static class Program
    {
        // Talreren.Host <brand> <device folder> <server address>
        public static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: Talreren.Host <" + string.Join("|", ConsoleHost.Heads.Keys) + "> <device folder> <server address, e.g. http://127.0.0.1:5080/>");
                Console.Error.WriteLine("commands: " + ConsoleHost.Commands);
                return 2;
            }
            try
            {
                ConsoleHost.Configure(args[1], args[2]);
                var head = ConsoleHost.LoadHead(args[0]);
                return new ConsoleHost(Console.In, Console.Out, Console.IsInputRedirected).Run(head);
            }
            catch (ArgumentException e)
            {
                Console.Error.WriteLine(e.Message);
                return 2;
            }
        }
    }
}
