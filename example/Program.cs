using System;
using System.IO;

namespace Example
{
    /// <summary>
    /// The host's part: creates the stand-in host objects, calls the project's entry classes the way
    /// the office program and the field program do, and prints what comes back. One sub-command a job.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            return Run(args, Console.Out);
        }

        public static int Run(string[] args, TextWriter output)
        {
            if (args.Length == 0)
            {
                return Usage(output);
            }
            switch (args[0])
            {
                default:
                    return Usage(output);
            }
        }

        private static int Usage(TextWriter output)
        {
            output.WriteLine("usage: dotnet run --project example -- COMMAND ARGS");
            output.WriteLine("commands: none yet");
            return 1;
        }
    }
}
