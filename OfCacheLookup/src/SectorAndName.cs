/*
 * Result of a sector lookup: the sector code and its display name.
 */
namespace OfCacheLookup
{
    public class SectorAndName
    {
        public string Sector { get; set; }
        public string SectorName { get; set; }
    }
}
