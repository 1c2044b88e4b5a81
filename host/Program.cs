// Console start: dotnet run --project host -- DATA_FOLDER [--fast]; reads commands from standard input.
using System;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: host DATA_FOLDER [--fast]");
                Console.Error.WriteLine("commands: wait SECONDS | touch NAME | type NAME TEXT | back | send OBJECT METHOD TEXT | show | quit");
                return 2;
            }
            GameHost host = new GameHost(Console.Out);
            // RealTime stays on unless "--fast" appears among any of the arguments; in fast mode,
            // game time may run ahead of the clock while no real work is pending.
            host.RealTime = Array.IndexOf(args, "--fast") < 0;
            host.Start(args[0]);
            string line;
            // The loop ends at the end of input or when Quit is set, either by the quit command or
            // by the game quitting during frames.
            while (!host.Quit && (line = Console.ReadLine()) != null)
            {
                if (!host.Run(line))
                {
                    break;
                }
            }
            host.Stop();
            return 0;
        }
    }
}
