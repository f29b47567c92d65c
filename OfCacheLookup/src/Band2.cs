/*
 * Holds one TblBand2 row, a sector pair and its integer band; ToString joins them with commas.
 */
namespace OfCacheLookup
{
    public class Band2
    {
        public string SectorA { get; set; }
        public string SectorB { get; set; }
        public int Band { get; set; }

        public override string ToString()
        {
            return this.SectorA + "," + this.SectorB + "," + Band.ToString();
        }
    }
}
