/*
 * Holds one TblIntRef row, a dial code and its country, comma-joined by ToString.
 */
namespace OfCacheLookup
{
    public class IntRef
    {
         public string DialCode { get; set; }
         public string Country { get; set; }

        public override string ToString()
        {
            return this.DialCode + "," + this.Country;
        }
    }
}
