using System;
using System.Collections.Generic;
using System.Linq;
using ExtensionMethods;

namespace OfCacheLookup
{
    public class TblSp
    {
        private class SpTextNumberComparer : IComparer<string>
        {

            /// <summary>
            /// Returns 1 for any unequal pair, so entries keep their load order, longest numbers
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
        SortedDictionary<string, Sp> _cache;


        public TblSp()
        {
            _cache = new SortedDictionary<string, Sp>(new SpTextNumberComparer());
        }

        public void Add(Sp item)
        {
            _cache.Add(item.Number, item);
        }

        /// <summary>
        /// The first length is matched on leading digits; later lengths need an exact number match.
        /// The next length is tried until a number that the called number begins with is found; with
        /// no match both parts are empty.
        /// </summary>
        public (string, string) FindDistbandChargeGroupFromSp(string endpointNumber,IEnumerable<int> searchLengths)
        {
            string DistBand = "";
            string ChargeGroup = "";
            List<Sp> thisRowScanResult = null;
            //Search and return if found.
            bool isFirstSearchLength = true;
            foreach (int searchLength in searchLengths)
            {
                //First hit on the database need to restrict Left search to the number of digits.
                //Subsequent searches are as is.
                if (isFirstSearchLength)
                {
                    thisRowScanResult = RowScan(searchLength, endpointNumber,true).ToList();
                    isFirstSearchLength = false;
                }
                else
                {
                    thisRowScanResult = RowScan(searchLength, endpointNumber,false).ToList();
                }
                if (thisRowScanResult.Any(x => endpointNumber.Left(x.Number.Length) == x.Number))
                {
                    break;
                }
            }
           
            //Goes here if not found, or if found but return result not assigned.
            Sp thisFound = thisRowScanResult.Where(x => endpointNumber.Left(x.Number.Length) == x.Number).FirstOrDefault();

            if (thisFound != null)
            {
                DistBand = thisFound.Band;
                ChargeGroup = thisFound.Category;
                
            }

            return (DistBand, ChargeGroup);
        }

        private IEnumerable<Sp> RowScan(int searchDepth, string endpointNumber,bool leftFieldRestricted)
        {
            //Nasty! Mixed use of Left(,). Looking for 00353 Country Code but 00353XXX has exact match so always true!
            //**Restrict the more called number digits**
            if (leftFieldRestricted)   
            {
                // Keeps numbers that share the first searchDepth digits with the called number, of
                // any length.
                return _cache.Where(x => x.Key.Left(searchDepth) == endpointNumber.Left(searchDepth)).Select(x => x.Value);
            }
            else
            {
                // Keeps only numbers exactly equal to the called number's first searchDepth
                // digits.
                return _cache.Where(x => x.Key == endpointNumber.Left(searchDepth)).Select(x => x.Value);
            }
        }
    }
}
