/*
 * Exposes to COM the lookup of a call's band and charge group, together with setup and version.
 */
using System.Runtime.InteropServices;

namespace OfCacheLookup
{
 [ComVisible(true)]
    public interface IFindDistanceBand
    {
        string FindDistanceBandChargeGroup(string callingNumber, string calledNumber);
        void SetConnectionString(string connectionString);
        string ReturnVersion();
        
    }
}
