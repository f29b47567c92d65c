using System;
using System.Collections.Generic;
using System.Linq;
using ExtensionMethods;

namespace OfCacheLookup
{
    public class TblIntRef
    {
        private class IntRefTextNumberComparer : IComparer<string>
        {

            public int Compare(string x, string y)
            {

                // Reverse ordinal order, so with equal leading digits a longer dial code comes
                // before its shorter prefix.
                return string.Compare(y, x, StringComparison.Ordinal);
            }

        }
        //Fields
        SortedDictionary<string, IntRef> _cache;


        public TblIntRef()
        {
            _cache = new SortedDictionary<string, IntRef>(new IntRefTextNumberComparer());
        }

        /// <summary>
        /// Tries each prefix length in turn and keeps the first length that gives a dial code the
        /// number begins with; the band returned is always "I".
        /// </summary>
        public (string, string) FindDistbandChargeGroupFromIntRef(string endpointNumber,IEnumerable<int> searchLengths)
        {
            
            string DistBand = "I";
            string ChargeGroup = "";
            List<IntRef> thisRowScanResult=null;
            //Search and return if found.
            foreach (int searchLength  in searchLengths )
            {
                thisRowScanResult = RowScanWithLike(searchLength, endpointNumber).ToList();
                if (thisRowScanResult.Any(x => endpointNumber.Left(x.DialCode.Length) == x.DialCode))
                {
                    break;
                }
            }
            
            //Goes here if not found, or if found but return result not assigned.
            IntRef thisCountry = thisRowScanResult.Where(x => endpointNumber.Left(x.DialCode.Length) == x.DialCode).FirstOrDefault();

            if (thisCountry != null)
            {
                ChargeGroup = thisCountry.Country;
            }


                return (DistBand, ChargeGroup); 
        }

        private IEnumerable<IntRef> RowScanWithLike(int length,string endpointNumber)
        {
            // Keeps codes whose first length digits begin with the number's first length digits,
            // so length 1 on "44..." keeps every code starting "4".
            return _cache.Where(x => x.Key.Left(length).StartsWith(endpointNumber.Left(length))).Select(x => x.Value);
        }

              

        public void Add(IntRef item)
        {
            // Duplicate dial codes are skipped, so the first row read wins.
            if (_cache.ContainsKey(item.DialCode) == false)
            {
                _cache.Add(item.DialCode, item);
            }
            else
            {
                Console.WriteLine("Duplicate DialCode detected: " + item.DialCode);
            }
        }
    }
}
