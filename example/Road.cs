using System.IO;

namespace Example
{
    public static partial class Program
    {
        private static int Road(string[] args, TextWriter output)
        {
            return Usage(output);
        }
    }
}
