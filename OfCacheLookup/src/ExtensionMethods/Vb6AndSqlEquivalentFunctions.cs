/*
 * Provides Left, which returns a string's first length characters, or the whole string if it is
 * shorter: Left(3) gives "012" from "01234" and "01" from "01".
 */
namespace ExtensionMethods
{
    public static class Vb6AndSqlEquivalentFunctions
    {
        public static string Left(this string thisString,int length)
        {
            if (thisString.Length >= length)
            {
                return thisString.Substring(0, length);
            }
            else
            {
                return thisString.Substring(0, thisString.Length);
            }
        }
    }
}
