/*
 * Caches TblBand2 rows and returns the band for a sector pair, or 0 when the pair is absent.
 * Lookups scan every entry with plain string equality rather than using the dictionary's comparer.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace OfCacheLookup
{
    public class TblBand2
    {
        private class Band2TextNumberComparer : IComparer<string>
        {

            /// <summary>
            /// Answers -1 for any unequal pair, so each new key is placed before all earlier ones
            /// and enumeration runs in reverse load order.
            /// </summary>
            public int Compare(string x, string y)
            {
                if (x.Equals(y))
                {

                    return 0;
                }

                return -1;
            }

        }

        //Fields
        SortedDictionary<string, Band2> _cache;


        public TblBand2()
        {
            _cache = new SortedDictionary<string, Band2>(new Band2TextNumberComparer());
        }

        public void Add(Band2 item)
        {
            // For example, sectors "12" and "34" are stored under the key "12|34".
            _cache.Add(item.SectorA+"|"+item.SectorB,item);
        }

        public int GetSectorToSectorBand(string sectorA, string sectorB)
        {

            KeyValuePair<string, Band2> thisExists;

            thisExists = _cache.Where(x => x.Key == sectorA+"|"+ sectorB).FirstOrDefault();

            //Found
            if (thisExists.Key != null)
            {
                return thisExists.Value.Band;
            }
            else
            {
                return 0;
            }
        }
    }
}
