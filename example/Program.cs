// The start: plays Grasshopper's and Rhino's part for selreTo. Loads selreTo.gha by path, registers its objects,
// opens the canvas, the document editor and an empty Rhino document, then runs a definition file (see README).
using System;
using System.IO;

namespace SelreToExample
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: SelreToExample.exe DEFINITION [selreTo.gha]");
                return 2;
            }
            string gha = args.Length > 1 ? args[1] : Host.DefaultGhaPath;
            var host = new Host(Console.Out);
            host.Load(gha);
            host.RunFile(args[0]);
            return host.Failed ? 1 : 0;
        }
    }
}
