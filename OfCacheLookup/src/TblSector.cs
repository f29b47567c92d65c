using System;
using System.Collections.Generic;
using System.Linq;
using ExtensionMethods;

namespace OfCacheLookup
{
    public class TblSector
    {
        private class SectorTextNumberComparer : IComparer<string>
        {

            /// <summary>
            /// Returns 1 for any unequal pair, so entries keep their load order, longest TelNo
            /// first, and a duplicate key is only caught when the search happens to reach it.
            /// </summary>
            public int Compare(string x, string y)
            {
                if (x.Equals(y))
                {

                    return 0;
                }

                return 1;
            }

        }
        //Fields
        SortedDictionary<string, Sector> _cache;

        
        public TblSector()
        {
            _cache = new SortedDictionary<string, Sector>(new SectorTextNumberComparer());
        }

        public void Add(Sector item)
        {
            _cache.Add(key:item.TelNo,value:item);
        }

        /// <summary>
        /// Tries 5 leading digits, then 4 when no 5-digit candidate's TelNo begins the number, and
        /// returns null when no sector's TelNo begins it.
        /// </summary>
        public SectorAndName FindSector(string endpointNumber)
        {
            //This could be either 5 or 4 digits, other exceptions exist in the data.

         
            var thisRowScanResult = RowScan(5, endpointNumber).ToList();

            if (thisRowScanResult.Any(x => endpointNumber.Left(x.TelNo.Length) == x.TelNo) == false) {            
                thisRowScanResult = RowScan(4, endpointNumber).ToList();            
            }


            // Rows come in longest-TelNo-first order, so the longest matching prefix wins.
            Sector thisSector = thisRowScanResult.Where(x => endpointNumber.Left(x.TelNo.Length) == x.TelNo).FirstOrDefault();

            if (thisSector != null)
            {
                return new SectorAndName() { Sector = thisSector.SectorCode, SectorName = thisSector.SectorName };
            }

            return null;
        }

        private IEnumerable<Sector> RowScan(int searchDepth, string endpointNumber)
        {
            return _cache.Where(x => x.Key.Left(searchDepth) == endpointNumber.Left(searchDepth)).Select(x => x.Value);
        }
    }
}
