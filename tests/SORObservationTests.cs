/*
 * Tests the SOR observation screen: saves in its SOR, SO and R modes, the stored columns and the
 * OBS export lines, paging onto an imported reading, modify and delete, and the return from the
 * comment and feature screens. AfterSetup builds the starting state, and Enter types pairs of box
 * name and value. Reading opens a primary data reader on one reading row, applies a getter and
 * closes the reader; Flag and Number are its bool and double forms. ExportObs writes the OBS file
 * and returns its lines, which the tests cut at fixed columns.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

public class SORObservationTests
{
    /// <summary>File > New, the Data tab (D), a calibration (2, make, 0) and a setup on CP1 (4, 0), then switchboard
    /// key 6: the SOR screen.</summary>
    private static Efb AfterSetup()
    {
        Efb efb = new Efb();
        efb.NewProject();
        efb.Keys("D2B0\r4");
        efb.Type("txtPointName", "CP");
        efb.Type("txtInstrument", "5.25");
        efb.Keys("0\r6");
        // Stops at once if 6 did not open the SOR screen, so every test using this builder starts
        // there.
        Assert.Equal("SORObservation", efb.Form.CurrentMobileControlName);
        return efb;
    }

    private static void Enter(Efb efb, params string[] fields_and_values)
    {
        // The arguments must come in pairs, a box name followed by its value.
        for (int i = 0; i < fields_and_values.Length; i += 2)
            efb.Type(fields_and_values[i], fields_and_values[i + 1]);
    }

    /// <summary>A value of an ObservationReadings row, read with the data layer's own getter.</summary>
    private static T Reading<T>(Efb efb, string reading_id, System.Func<System.Data.SqlServerCe.SqlCeDataReader, T> get)
    {
        var reader = efb.App.Data.ObservationReadings.CreatePrimaryDataReader(reading_id);
        Assert.True(efb.App.Data.Read(reader));
        T value = get(reader);
        // The reader is closed before the value is returned, so the getter must take out
        // everything it needs.
        efb.App.Data.CloseAndDispose(reader);
        return value;
    }

    private static bool Flag(Efb efb, string reading_id, string column)
    {
        return Reading(efb, reading_id, r => efb.App.Data.ObservationReadings.GetBoolean(r, column));
    }

    private static double Number(Efb efb, string reading_id, string column)
    {
        return Reading(efb, reading_id, r => efb.App.Data.ObservationReadings.GetDouble(r, column));
    }

    /// <summary>File > Export > OBS into a fresh folder; the lines of the file.</summary>
    private static string[] ExportObs(Efb efb)
    {
        string path = Path.Combine(Efb.TempDir(), "OUT.obs");
        // Answer supplies the save path that the export menu asks for.
        efb.Answer(path).Menu("MNU_SAVEAS_OBS");
        return File.ReadAllLines(path);
    }

    [Fact]
    public void SorReadingIsSavedAndExportedAsAnO07Line()
    {
        using (Efb efb = AfterSetup())
        {
            // 12+34.50 is stored as station 1234.5, and 12.30 L as an offset of -12.3.
            Enter(efb, "txtPointName", "P", "txtStation", "12+34.50", "txtOffset", "12.30 L",
                  "txtUpper", "5.23", "txtMiddle", "4.11", "txtLower", "2.99");
            efb.Keys("0");
            Assert.Equal("MSG> Saved", efb.Bar());

            string reading = efb.App.ActiveReadingID;
            Assert.Equal("SOR", efb.Column(efb.App.Data.ObservationReadings, reading, "Type"));
            Assert.Equal(1234.5, Number(efb, reading, "Station"), 6);
            Assert.Equal(-12.3, Number(efb, reading, "Offset"), 6);
            Assert.Equal(5.23, Number(efb, reading, "UpperHair"), 6);
            Assert.Equal(2.99, Number(efb, reading, "LowerHair"), 6);
            Assert.Contains("Observation:ObservationID=" + efb.App.ActiveObservationID + ",ReadingID=" + reading, efb.App.OBSPages);

            // Single requires exactly one O 07 line. Its fields sit at fixed columns: station from
            // 16, offset from 26, and the upper, middle and lower hairs from 59, 66 and 73.
            string line = ExportObs(efb).Single(l => l.StartsWith("O 07"));
            Assert.Equal("1234.50", line.Substring(16, 9).Trim());
            Assert.Equal("-12.30", line.Substring(26, 7).Trim());
            Assert.Equal(new[] { "5.230", "4.110", "2.990" }, new[] { line.Substring(59, 6).Trim(), line.Substring(66, 6).Trim(), line.Substring(73, 6).Trim() });
        }
    }

    [Fact]
    public void SoAndRModesSaveTheirOwnRecordsAndABadRodSetIsRefused()
    {
        using (Efb efb = AfterSetup())
        {
            // M switches to SO mode, where the hair boxes are closed: U is refused, and the saved
            // row has no UpperHair.
            efb.Keys("M");
            Enter(efb, "txtPointName", "P", "txtStation", "12+84.50", "txtOffset", "15.75");
            efb.Keys("U");
            Assert.Equal("MSG> Can't Modify U:", efb.Bar());
            efb.Keys("0");
            string so = efb.App.ActiveReadingID;
            Assert.Equal("SO", efb.Column(efb.App.Data.ObservationReadings, so, "Type"));
            Assert.Equal("", efb.Column(efb.App.Data.ObservationReadings, so, "UpperHair"));

            // 8 moves to the next point and M moves on to mode R.
            efb.Keys("8M");
            Enter(efb, "txtUpper", "3.50", "txtMiddle", "3.60");
            // The upper 3.50 and middle 3.60 are refused with the message ValidateRodReadings
            // gives for that set, and the middle box is cleared. The following 0 therefore saves
            // nothing, and ActiveReadingID stays on the SO row.
            Assert.Equal("MSG> " + efb.App.ValidateRodReadings("X", "3.50", "3.60", ""), efb.Bar());
            Assert.Equal("", efb.Text("txtMiddle"));
            efb.Keys("0");
            Assert.Equal(so, efb.App.ActiveReadingID);

            Enter(efb, "txtMiddle", "2.75", "txtLower", "2.00");
            efb.Keys("0");
            // A valid middle and lower complete the set; the R row is saved with no station.
            Assert.Equal("R", efb.Column(efb.App.Data.ObservationReadings, efb.App.ActiveReadingID, "Type"));
            Assert.Equal("", efb.Column(efb.App.Data.ObservationReadings, efb.App.ActiveReadingID, "Station"));

            string[] lines = ExportObs(efb);
            // The SO offset appears in the O 08 line and the R middle hair in the O 09 line, at
            // the same columns as O 07.
            Assert.Equal("15.75", lines.Single(l => l.StartsWith("O 08")).Substring(26, 7).Trim());
            Assert.Equal("2.750", lines.Single(l => l.StartsWith("O 09")).Substring(66, 6).Trim());
        }
    }

    [Fact]
    public void PagingShowsAnImportedSorReadingThatModifyAndDeleteActOn()
    {
        using (Efb efb = new Efb())
        {
            efb.NewProject();
            // Answer supplies the sample file that the OBS open menu asks for.
            efb.Answer(Efb.Sample("sample.obs")).Menu("MNU_OPEN_OBS");
            var screen = efb.App.MainForm.HHSORObservationControl;
            efb.Keys("D6");
            // The first page that brings this screen back is the first SOR-type reading, P2's.
            for (int i = 0; i == 0 || (efb.Form.CurrentMobileControl != screen && i < efb.App.OBSPages.Count); i++)
                efb.Keys("2");
            Assert.Same(screen, efb.Form.CurrentMobileControl);
            Assert.Equal(new[] { "P2", "SOR", "12+34.50", "12.30 L", "5.230" }, new[] { efb.Text("txtPointName"), efb.Text("cboMode"), efb.Text("txtStation"), efb.Text("txtOffset"), efb.Text("txtUpper") });
            string imported = screen.LoadedReadingID;

            efb.Type("txtStation", "12+40.00");
            // Yes to the modify flags the imported reading and saves a new one with the new
            // station and the old offset.
            efb.Answer(DialogResult.Yes).Keys("6");
            Assert.True(Flag(efb, imported, "Modified"));
            string modified = screen.LoadedReadingID;
            Assert.Equal(1240.0, Number(efb, modified, "Station"), 6);
            Assert.Equal(-12.3, Number(efb, modified, "Offset"), 6);

            // Yes to the delete prompt flags the new reading Deleted and removes its page.
            efb.Answer(DialogResult.Yes).Keys("3");
            Assert.True(Flag(efb, modified, "Deleted"));
            Assert.DoesNotContain(efb.App.OBSPages, p => p.EndsWith("ReadingID=" + modified));
        }
    }

    [Fact]
    public void CommentBuilderAndAttributePromptReturnTheirResultToThisScreen()
    {
        using (Efb efb = AfterSetup())
        {
            var screen = efb.App.MainForm.HHSORObservationControl;
            efb.Type("txtPointName", "P");
            efb.Keys("C");
            efb.Type("txtComment", "NEAR CURB");
            efb.Keys("\r");
            Assert.Equal("SORObservation", efb.Form.CurrentMobileControlName);
            // The text typed on the comment screen is held on this screen's ObservationComment
            // after \r.
            Assert.Equal("NEAR CURB", screen.ObservationComment);

            // Q, MON (first code), IRON (first choice): MON's prefix CP differs from P, so the
            // attribute prompt follows; B takes its prefix and attributes.
            efb.Keys("QSS");
            Assert.Equal("FeatureAttribPrompt", efb.Form.CurrentMobileControlName);
            efb.Keys("BO");
            Assert.Equal("SORObservation", efb.Form.CurrentMobileControlName);
            Assert.Equal("MON-IRON", efb.Text("txtFeature"));
            Assert.StartsWith("CP", efb.Text("txtPointName"));
            // The comment survives the round trip through the feature builder and the attribute
            // prompt.
            Assert.Equal("NEAR CURB", screen.ObservationComment);
        }
    }
}
