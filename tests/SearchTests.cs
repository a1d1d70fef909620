using System.Collections.Generic;
using System.Linq;
using Xunit;

public class SearchTests
{
    /// <summary>Sets the search on the Search screen (switchboard key 0), then pages once round
    /// with 2 from the segment header and returns the pages it stopped on.</summary>
    private static List<string> SearchAndWalk(Efb efb, string type, string name)
    {
        efb.Keys("D0");
        Assert.Equal("Search", efb.Form.CurrentMobileControlName);
        efb.Keys(type);
        if (name != null) efb.Type("txtSearchName", name);
        efb.Keys("O");
        Assert.Equal("Switchboard", efb.Form.CurrentMobileControlName);
        efb.Keys("1");
        List<string> seen = new List<string>();
        for (int i = 0; i < efb.App.OBSPages.Count; i++)
        {
            efb.Keys("2");
            seen.Add(efb.App.OBSPages[efb.App.OBSBookmark]);
        }
        efb.Keys("\r");
        return seen;
    }

    private static Efb ImportedSample()
    {
        Efb efb = new Efb();
        efb.NewProject();
        efb.Answer(Efb.Sample("sample.obs")).Menu("MNU_OPEN_OBS");
        return efb;
    }

    private static string Kind(string page) { return page.Split(':')[0]; }

    [Fact]
    public void SetupSearchStopsOnlyOnTheSegmentAndSetups()
    {
        using (Efb efb = ImportedSample())
        {
            List<string> seen = SearchAndWalk(efb, "S", null);
            Assert.Equal(new[] { "Segment", "Setup" }, seen.Select(Kind).Distinct().OrderBy(k => k));
            Assert.Equal("S", efb.App.SearchType);
        }
    }

    [Fact]
    public void NameAndPrefixSearchesStopOnTheirPointsAndAllTurnsTheFilterOff()
    {
        using (Efb efb = ImportedSample())
        {
            int all = efb.App.OBSPages.Count;
            List<string> named = SearchAndWalk(efb, "N", "p1");
            Assert.Equal("P1", efb.App.SearchName);
            Assert.Contains(named, p => Kind(p) != "Segment");
            Assert.All(named.Where(p => Kind(p) != "Segment"), p => Assert.Equal("Observation", Kind(p)));
            Assert.True(named.Distinct().Count() < all);

            List<string> prefixed = SearchAndWalk(efb, "P", "CP");
            Assert.Contains(prefixed, p => Kind(p) == "Setup");
            Assert.Empty(named.Where(p => Kind(p) != "Segment").Intersect(prefixed));

            // No point of the sample has a reference name: only the segment page matches.
            Assert.Equal(new[] { "Segment" }, SearchAndWalk(efb, "R", null).Select(Kind).Distinct());

            Assert.Equal(all, SearchAndWalk(efb, "A", null).Distinct().Count());
            Assert.Equal("", efb.App.SearchName);
        }
    }
}
