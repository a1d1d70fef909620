/*
 * Pins down the parsing, rounding and formatting rules of FormatMethods and ConversionMethods,
 * reached through one Application. Most tests are xUnit theories whose InlineData rows each give
 * an input with the exact string or numbers expected, so every row is a worked example of a rule.
 * The feature-code test loads its own settings XML into the application first. The culture test
 * switches the thread to a decimal-comma culture and puts the old culture back in a finally block.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Xml;
using _Common.Survey.Methods;
using Xunit;

/// <summary>
/// Rules of FormatMethods and ConversionMethods that the screens and file jobs rest on.
/// </summary>
public class FormatMethodsTests
{
    /// <summary>
    /// xUnit builds a new class instance for each test, so each test gets its own Application and
    /// its own settings.
    /// </summary>
    private readonly APP.Mobile.CE50.Application app = new APP.Mobile.CE50.Application();

    private FormatMethods FM { get { return app.FormatMethods; } }

    // The whole-second form feeds ValidateHorizontalAngle/ValidateVerticalAngle, which
    // range-check the parts: they must come back uncarried ("10 60 0" -> "ERROR Horz. Min.").
    [Theory]
    [InlineData("10 60 0", 10, 60, 0)]
    [InlineData("90 0 60", 90, 0, 60)]
    [InlineData("360 0 0", 360, 0, 0)]
    [InlineData("45", 45, 0, 0)]
    [InlineData("5  7 9", 5, 7, 9)]
    public void AngleComponents_are_split_without_carry(string text, int deg, int min, int sec)
    {
        int d, m, s;
        // The last argument is false in every row. Repeated spaces are accepted, and "45" gives 0
        // for the missing minutes and seconds.
        FM.DisplayAngleToComponents(text, out d, out m, out s, false);
        Assert.Equal(new[] { deg, min, sec }, new[] { d, m, s });
    }

    [Theory]
    [InlineData("10 60 0", "11 0 0")]
    [InlineData("5 7 9.25", "5 7 9.3")]
    [InlineData("359 59 59.96", "0 0 0")]
    [InlineData("90 0 10", "90 0 10")]
    public void ValidAngleDisplay_rounds_and_carries(string text, string expected)
    {
        // Seconds are rounded to one decimal and then carried: 59.96 s rounds to 60 s, which
        // carries up to 360 degrees and wraps to "0 0 0".
        Assert.Equal(expected, FM.GetValidAngleDisplay(text));
    }

    [Theory]
    [InlineData("90 0 10", "D")]
    [InlineData("179 59 59", "D")]
    [InlineData("180 0 0", "R")]
    [InlineData("269 59 56", "R")]
    [InlineData("", "D")]
    public void TelescopeFace_follows_the_zenith(string zenith, string face)
    {
        // A zenith angle under 180 degrees gives the direct face D, 180 or more gives R, and an
        // empty angle gives D.
        Assert.Equal(face, FM.GetTelescopeFaceFromAngle(zenith));
    }

    // _MobileControl splits the result on ' ' and needs "number flag".
    [Theory]
    [InlineData("412.3456S", 3, "", "412.346 S")]
    [InlineData("100", 3, "H", "100.000 H")]
    [InlineData("100 s", 2, "H", "100.00 S")]
    [InlineData("72", 0, "", "72")]
    [InlineData("-12.3", 3, "L", "-12.300 L")]
    [InlineData("", 3, "S", "")]
    [InlineData("S", 3, "S", "")]
    public void DistanceAndType_gives_number_space_flag(string text, int decimals, string default_type, string expected)
    {
        // The number is rounded to the given number of decimals, and any typed flag is uppercased
        // and takes the place of the default. Without a number the result is empty. "72" with 0
        // decimals and no flag gives "72" alone.
        Assert.Equal(expected, FM.DisplayDistanceAndType(text, decimals, default_type));
    }

    [Theory]
    [InlineData("412.345 S", 412.345, "S")]
    [InlineData("0.50 R", 0.5, "R")]
    [InlineData("7", 7.0, "")]
    public void DistanceDisplay_splits_back_to_value_and_suffix(string display, double value, string suffix)
    {
        double v;
        string s;
        // This reverses DisplayDistanceAndType. A display without a suffix gives an empty suffix.
        FM.SplitDisplayToDistanceAndSuffix(display, out v, out s);
        Assert.Equal(value, v, 6);
        Assert.Equal(suffix, s);
    }

    [Theory]
    [InlineData("-12.3 L", "12.30 L")]
    [InlineData("12.3", "12.30 R")]
    [InlineData("-5", "5.00 L")]
    public void OffsetDisplay_gives_size_and_side(string text, string expected)
    {
        // A negative offset becomes its size with the side L, while an offset with no side and no
        // sign gets R.
        Assert.Equal(expected, FM.GetValidOffsetDisplay(text, 2));
    }

    [Theory]
    [InlineData("AB", 5, false, "AB   ")]
    [InlineData("AB", 5, true, "   AB")]
    [InlineData("ABCDEF", 3, false, "ABC")]
    [InlineData("123456", 4, true, "1234")]
    [InlineData(null, 2, true, "  ")]
    public void FixedLength_pads_or_cuts(string text, int length, bool right, string expected)
    {
        // FixedLengthRight pads on the left, and both forms keep the first characters when
        // cutting. Null gives padding only.
        Assert.Equal(expected, right ? FM.FixedLengthRight(text, " ", length) : FM.FixedLengthLeft(text, " ", length));
    }

    [Fact]
    public void FixedLength_untrimmed_keeps_the_columns_of_a_file_line()
    {
        // Passing false keeps the leading space, so the column positions are kept; by default the
        // text is trimmed first.
        Assert.Equal(" X  ", FM.FixedLengthLeft(" X", " ", 4, false));
        Assert.Equal("X   ", FM.FixedLengthLeft(" X", " ", 4));
    }

    [Theory]
    [InlineData("12+34.56", 1234.56)]
    [InlineData("12+3.5", 1203.5)]
    [InlineData("1234.5", 1234.5)]
    [InlineData("", 0.0)]
    public void StationText_gives_its_value(string text, double value)
    {
        // The part before '+' counts hundreds: "12+3.5" is 12 * 100 + 3.5 = 1203.5.
        Assert.Equal(value, FM.ConvertStationTextToValue(text), 6);
    }

    [Theory]
    [InlineData(1234.56, "12+34.56")]
    [InlineData(5.5, "0+05.50")]
    [InlineData(1234.999, "12+35.00")]
    public void StationValue_gives_its_text(double value, string text)
    {
        // The part after '+' always has two whole digits and two decimals: 5.5 gives "0+05.50",
        // and 1234.999 rounds to 1235.00, giving "12+35.00".
        Assert.Equal(text, FM.ConvertStationValueToText(value));
    }

    [Theory]
    [InlineData("TREE-OAK", "TREE", "OAK")]
    [InlineData("MON", "MON", "")]
    [InlineData("MON-{See Comment}", "MON", "{See Comment}")]
    [InlineData("EP-A-B", "EP", "A-B")]
    public void FeatureDescription_splits_at_the_first_dash(string text, string code, string desc)
    {
        string c, d;
        FM.ParseFeatureDescription(text, out c, out d);
        Assert.Equal(new[] { code, desc }, new[] { c, d });
        // ParseFeatureCode with "desc" gives the same description that ParseFeatureDescription
        // does.
        Assert.Equal(desc, FM.ParseFeatureCode(text, "desc"));
    }

    [Theory]
    [InlineData("CM-IRON", "P", true, "MON-IRON")]
    [InlineData("EL", "P", true, "EL")]
    [InlineData("EL", "C", true, "EPL")]
    [InlineData("free-x", "P", true, "FREE-x")]
    [InlineData("TOOLONGCO", "P", false, null)]
    [InlineData("-X", "P", false, null)]
    [InlineData("A_B", "P", false, null)]
    public void FeatureCode_validation_translates_aliases_of_its_type(string text, string geometry, bool valid, string new_text)
    {
        // MON has the alias CM for type P, and EPL has the alias EL for type C. An alias is
        // translated only for a geometry of its own type, so EL with P stays EL. The code is
        // uppercased, but its description keeps its case.
        app.Settings_XML = new XmlDocument();
        app.Settings_XML.LoadXml(
            "<EFBMetaData><FeatureCodes>" +
            "<FeatureCode feature='MON' alias='CM' fc_type='P'/>" +
            "<FeatureCode feature='EPL' alias='EL' fc_type='C'/>" +
            "</FeatureCodes></EFBMetaData>");
        string result, msg;
        Assert.Equal(valid, FM.ValidateFeatureCode(text, geometry, "ENGLISH", out result, out msg));
        // The result is checked only for accepted codes.
        if (valid)
            Assert.Equal(new_text, result);
    }

    [Theory]
    [InlineData("06/03/24 08:20:00", true)]
    [InlineData("12/31/99 00:00:00", true)]
    [InlineData(" 08:20:00", false)]
    [InlineData("13/45/24 08:20:00", false)]
    public void OBSDateTime_parses_only_with_a_date(string text, bool ok)
    {
        DateTime value;
        // A time without a date is refused, and so is an impossible month such as 13.
        Assert.Equal(ok, FM.DateTimeTryParse(text, out value));
    }

    // A decimal-comma culture must change neither the OBS forms nor '.' decimals.
    [Fact]
    public void Parsing_and_formatting_ignore_the_machine_culture()
    {
        CultureInfo saved = Thread.CurrentThread.CurrentCulture;
        // de-DE writes decimals with a comma, so any parse or format that follows the thread
        // culture would fail here.
        Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            double d;
            Assert.True(FM.DoubleTryParse("1.5", out d));
            Assert.Equal(1.5, d);
            Assert.Equal("5.26", FM.RoundString("5.256", 2));
            Assert.Equal("1.50 S", FM.DisplayDistanceAndType("1.5S", 2));
            DateTime t;
            Assert.True(FM.DateTimeTryParse("06/03/24 08:20:00", out t));
            Assert.Equal(new DateTime(2024, 6, 3, 8, 20, 0), t);
            Assert.Equal("06/03/24 08:20:00", FM.DateTimeToOBSDate(t) + " " + FM.DateTimeToOBSTime(t));
            // The display form is degrees, then two digits of minutes and the seconds: 90, 0 and
            // 10.5 give "90.00105".
            Assert.Equal("90.00105", FM.AngleComponentsToDisplay("90", "0", "10.5"));
        }
        finally
        {
            // Restoring the culture even after a failed assert keeps other tests on this thread
            // unaffected.
            Thread.CurrentThread.CurrentCulture = saved;
        }
    }

    // The axis test averages in seconds and the HVD checks reduce shots by the zenith angle.
    [Fact]
    public void Conversions_reduce_angles_and_distances()
    {
        ConversionMethods cm = app.ConversionMethods;
        // 90 * 3600 + 10.5 = 324010.5 seconds, and 1295999 = 359 * 3600 + 59 * 60 + 59 seconds.
        Assert.Equal(324010.5, cm.DisplayAngleToSeconds("90 0 10.5"), 6);
        Assert.Equal("359 59 59", FM.DisplayAngleFromSeconds(1295999));
        // At a zenith of 90 the horizontal distance equals the slope distance of 100, and at a
        // zenith of 60 the vertical distance is 100 * cos 60 = 50. From a horizontal distance of
        // 100 at a zenith of 135 the vertical distance is -100.
        Assert.Equal(100.0, cm.Calc_HorizDistance(90, 0, 0, 100), 6);
        Assert.Equal(50.0, cm.Calc_VertDistance(60, 0, 0, 100), 6);
        Assert.Equal(-100.0, cm.Calc_VertDistanceFromHorz(135, 0, 0, 100), 6);
        int deg, min;
        double sec;
        // The input is in decimal degrees: 0.5025 * 60 = 30.15 minutes, and 0.15 * 60 = 9 seconds.
        cm.AngleComponentsFromDouble(89.5025, out deg, out min, out sec);
        Assert.Equal(new[] { 89, 30 }, new[] { deg, min });
        Assert.Equal(9.0, sec, 6);
    }

    // A settings list copied out as combo box XML keeps texts with markup characters whole.
    [Fact]
    public void ComboBoxXml_escapes_its_texts()
    {
        XmlDocument settings = new XmlDocument();
        settings.LoadXml("<List selected='A&amp;B'><Item v='&quot;1&quot;'><Name>x &lt; y</Name></Item></List>");
        XmlDocument combo = new XmlDocument();
        // The item's v attribute becomes value, its Name child becomes displaytext, and the list's
        // selected attribute is kept. Texts holding &, < or " must come back whole after the XML
        // is parsed again.
        combo.LoadXml(_Common.Survey.Helpers.XmlHelper.GetComboBoxXml(settings.DocumentElement, "v", "Name"));
        Assert.Equal("A&B", combo.DocumentElement.GetAttribute("selected"));
        XmlElement item = (XmlElement)combo.DocumentElement.FirstChild;
        Assert.Equal(new[] { "x < y", "\"1\"" }, new[] { item.GetAttribute("displaytext"), item.GetAttribute("value") });
    }
}
