/*
 * Holds one TblSector row, a number prefix with its sector name and code, comma-joined by
 * ToString.
 */
namespace OfCacheLookup
{
    public class Sector
    {
        public string TelNo { get; set; }
        public string SectorName { get; set; }
        public string SectorCode { get; set; }

        public override string ToString()
        {
            return TelNo + "," + SectorName + "," + SectorCode;
        }
    }
}
