// Test helper entry: mono EdbMaker.exe <Ex2003|Ex2007|Ex2010|Ex2013> <out.edb> writes the demo mailbox (SampleEdb.Demo).
using System;

namespace ObleZo.Tests.EdbMaker
{
    static class Program
    {
        static int Main(string[] args)
        {
            EdbLayout layout;
            if (args.Length != 2 || !Enum.TryParse(args[0], true, out layout))
            {
                Console.Error.WriteLine("usage: EdbMaker.exe <Ex2003|Ex2007|Ex2010|Ex2013> <out.edb>");
                return 2;
            }
            SampleEdb.Write(args[1], layout, SampleEdb.Demo());
            return 0;
        }
    }
}
