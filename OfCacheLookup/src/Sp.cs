/*
 * Holds one TblSp row, a number prefix with its band and category, comma-joined by ToString.
 */
namespace OfCacheLookup
{
    public class Sp
    {
        public string Number { get; set; }
        public string Band { get; set; }
        public string Category { get; set; }

        public override string ToString()
        {
            return Number + "," + Band + "," + Category;
        }
    }
}
