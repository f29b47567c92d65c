using Xunit;

namespace OfCacheLookup.Tests
{
    public class FindDistanceBandTests : IClassFixture<TablesFixture>
    {
        // Each engine loads TblBand2 through its own STR; a key that did not match would answer N.
        [Theory]
        [InlineData(TablesFixture.SqlServerOdbc)]
        [InlineData(TablesFixture.AccessOdbc)]
        [InlineData(TablesFixture.SqlServerOleDb)]
        public void EachEngineLoadsTheTables(string connectionString)
        {
            Assert.Equal("L,Bangor", new FindDistanceBand(connectionString).FindDistanceBandChargeGroup("02890111111", "02891222222"));
        }

        [Fact]
        public void UnknownEngineAnswersComma()
        {
            Assert.Equal(",", new FindDistanceBand("Driver={PostgreSQL};Server=127.0.0.1").FindDistanceBandChargeGroup("02890111111", "02890222222"));
        }

        [Fact]
        public void ReturnVersion()
        {
            Assert.Equal("105", new FindDistanceBand().ReturnVersion());
        }

        [Theory]
        [InlineData("02890111111", "02890222222", "L,Belfast")]           // same sector
        [InlineData("02890711111", "02890722222", "L,Belfast East")]      // longest TelNo prefix wins
        [InlineData("01000111111", "01000222222", "N,Unassigned")]        // sector 0 is not local by matching
        [InlineData("02890111111", "01232222222", "N,Armagh")]            // TblBand2 band 2
        [InlineData("02890111111", "01514222222", "N,Liverpool")]         // pair missing from TblBand2
        [InlineData("02890111111", "01999222222", "N,")]                  // unknown sector
        [InlineData("02890111111", "01132222222", "N,Leeds")]             // no 5-digit TelNo begins it: 4 digits
        [InlineData("02890111111", "00441234567", "I,United Kingdom")]    // country by dial code
        [InlineData("02890111111", "0018765551234", "I,Jamaica")]         // the "1" case
        [InlineData("02890111111", "007842123456", "I,Russia")]           // no 3-digit code begins it: shorter codes
        [InlineData("02890111111", "0035312345", "N,Dublin")]             // Northern Ireland landline to Ireland
        [InlineData("07700900123", "0035312345", "I,Ireland")]            // mobile caller to Ireland
        [InlineData("02890111111", "003538712345", "I,Ireland mbl")]      // landline to an Irish mobile
        [InlineData("02890111111", "008001234567", "X,Intnatl Freephone")]
        [InlineData("02890111111", "00870123456", "S,Inmarsat")]
        [InlineData("02890111111", "00881123456", "S,Iridium")]           // excluded from international
        [InlineData("02890111111", "08001234567", "F,Freephone")]         // TblSp first length: leading digits
        [InlineData("02890111111", "08451234567", "N,Lo-call")]           // TblSp later length: exact number
        [InlineData("02890111111", "08001999999", "N,Non-geographic")]    // first length begins no match: later lengths
        [InlineData("02890111111", "09991234567", ",")]                   // not in TblSp
        public void FindDistanceBandChargeGroupRules(string calling, string called, string expected)
        {
            Assert.Equal(expected, new FindDistanceBand(TablesFixture.SqlServerOdbc).FindDistanceBandChargeGroup(calling, called));
        }

        [Fact]
        public void TblSpLookupGetBand()
        {
            var lookup = new TblSpLookup(TablesFixture.SqlServerOleDb);
            Assert.Equal("N", lookup.GetBand("0845"));
            Assert.Null(lookup.GetBand("0845123"));
            // As a COM client creates it: the first GetBand loads the table.
            Assert.Equal("N", new TblSpLookup { ConnectionString = TablesFixture.SqlServerOleDb }.GetBand("0845"));
        }
    }
}
