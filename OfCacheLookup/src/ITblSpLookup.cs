/*
 * COM-visible contract for fetching a TblSp band by its number key.
 */
using System.Runtime.InteropServices;

namespace OfCacheLookup
{
    [ComVisible(true)]
    public interface ITblSpLookup
    {
         string GetBand(string key);
    }
}
