using System;
using OfCacheLookup;

namespace OfCacheLookupExample
{
    /// <summary>
    /// Does the COM caller's part: "connectionString calling called [calling called ...]" prints the
    /// version and "band,group" for each pair; "--tblsp connectionString number [number ...]" prints
    /// the TblSp band of each number.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            if (args[0] == "--tblsp")
            {
                ITblSpLookup lookup = new TblSpLookup { ConnectionString = args[1] };
                for (int i = 2; i < args.Length; i++)
                {
                    Console.WriteLine(args[i] + " " + lookup.GetBand(args[i]));
                }
                return;
            }

            IFindDistanceBand finder = new FindDistanceBand();
            finder.SetConnectionString(args[0]);
            Console.WriteLine("Version " + finder.ReturnVersion());
            for (int i = 1; i + 1 < args.Length; i += 2)
            {
                Console.WriteLine(args[i] + " " + args[i + 1] + " " + finder.FindDistanceBandChargeGroup(args[i], args[i + 1]));
            }
        }
    }
}
