/*
 * Drives the chain, taping, control point file and control point screens through an Efb object:
 * menu commands, key strings and text typed into named fields. Each test then checks field texts,
 * the message bar, the Messages list, or rows read back through the application's data layer.
 * Project builds a project with control points and leaves it on the switchboard. Directory opens
 * the chain directory, keeps its rows and returns to the chain screen, so a test can read the
 * directory and then go on typing. Each test disposes its Efb through using.
 */
using System.Data;
using System.Data.SqlServerCe;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using Xunit;

public class ChainTapingControlTests
{
    /// <summary>Text of a field (or of the message bar) on the current screen.</summary>
    /// <summary>A new project whose control point file has units, state plane, NAD and NGVD set
    /// (Ctrl_Pnts > Ctrl Pnt Settings, first item of each list, 0), with a control point for each
    /// name (Ctrl_Pnts > Add Point, name, 0); ends on the switchboard.</summary>
    private static Efb Project(params string[] points)
    {
        Efb efb = new Efb();
        efb.NewProject();
        efb.Menu("MNU_CTL_SETTINGS");
        efb.Keys("USNV0");
        foreach (string name in points)
        {
            efb.Menu("MNU_CTL_ADD");
            efb.Type("txtPointName", name);
            efb.Keys("0");
            // Each Add Point must report Saved, so a point that fails to save stops the build here
            // and not later in the test that relies on it.
            Assert.Equal("MSG> Saved", efb.Bar());
        }
        efb.Keys("\r");
        // Requiring no messages here lets tests read Messages from index 0 and know that every
        // entry came from the test itself.
        Assert.Empty(efb.Messages);
        return efb;
    }

    /// <summary>The rows of the chain directory (chain screen key 7); Enter, pressed in the grid,
    /// returns to the chain.</summary>
    private static DataView Directory(Efb efb)
    {
        efb.Keys("7");
        Assert.Equal("ChainDirectory", efb.Form.CurrentMobileControlName);
        DataGrid grid = (DataGrid)Efb.Field(efb.Form.CurrentMobileControl, "dataGrid1");
        DataView rows = (DataView)grid.DataSource;
        // Enter reaches the grid as a message passed through its PreProcessMessage, as a key press
        // in the grid would. The assert after it confirms that this took the screen back to the
        // chain.
        Message enter = Message.Create(grid.Handle, 0x100, (System.IntPtr)Keys.Enter, System.IntPtr.Zero);
        grid.PreProcessMessage(ref enter);
        Assert.Equal("Chain", efb.Form.CurrentMobileControlName);
        // The DataView is returned after the screen has left the directory, and the tests still
        // read its rows afterward.
        return rows;
    }

    [Fact]
    public void ChainPrefixMakesAChainWhoseListAndStationAreCheckedAndKept()
    {
        using (Efb efb = Project("P1", "P2", "P3"))
        {
            efb.Keys("D8");
            Assert.Equal("Chain", efb.Form.CurrentMobileControlName);
            // Typing only the prefix "CL" yields the next name, CL1, and fills the feature,
            // attribute and zone defaults checked below.
            efb.Type("txtChainName", "CL");
            Assert.Equal("CL1", efb.Text("txtChainName"));
            Assert.Equal("EPL", efb.Text("txtFeature"));
            Assert.Equal("G", efb.Text("cboAttribute"));
            Assert.Equal("1", efb.Text("cboZone"));

            // The point prefix is set before the list, and the list's shorthand is resolved
            // against it.
            efb.Type("txtPoint", "P");
            efb.Type("txtList", "P1-3");
            Assert.Equal("P1-3", efb.Text("txtList"));
            // The chain row is read straight from the database by LoadedChainID, so the expanded
            // list and ActiveEdit flag are already written when the list is typed, with no save
            // key pressed.
            SqlCeDataReader chain = efb.App.Data.Chains.CreatePrimaryDataReader(efb.Form.HHChainControl.LoadedChainID);
            Assert.True(efb.App.Data.Read(chain));
            Assert.Equal("P1,P2,P3", efb.App.Data.Chains.GetString(chain, "ExpandedList"));
            Assert.True(efb.App.Data.Chains.GetBoolean(chain, "ActiveEdit"));
            efb.App.Data.CloseAndDispose(chain);

            // P1-5 names P4 and P5, which the project lacks (it has only P1-P3). It is refused
            // with a message, and the field goes back to the last accepted list.
            efb.Type("txtList", "P1-5");
            Assert.StartsWith("Not all the requested points exist:  P1-5", efb.Messages[0]);
            Assert.Equal("P1-3", efb.Text("txtList"));
            // The two bad entries add Messages[1] and [2]. "5,6" carries no letter prefix, which
            // is the case reported as "No prefix defined".
            efb.Type("txtList", "A1-B5");
            efb.Type("txtList", "5,6");
            Assert.Equal(new[] { "Bad shorthand entry: A1-B5", "No prefix defined" }, efb.Messages.GetRange(1, 2));
            Assert.Equal("P1-3", efb.Text("txtList"));

            // "12+345" is rejected and clears the station, while "12+34.56" is accepted as typed.
            efb.Type("txtStation", "12+345");
            Assert.Equal("MSG> Syntax Error!", efb.Bar());
            Assert.Equal("", efb.Text("txtStation"));
            efb.Type("txtStation", "12+34.56");
            // CL1 is the only chain here, and key 5 keeps it: station and list stay shown, and no
            // fourth message is raised.
            efb.Keys("5");
            Assert.Equal("12+34.56", efb.Text("txtStation"));
            Assert.Equal("P1-3", efb.Text("txtList"));
            Assert.Equal(3, efb.Messages.Count);
        }
    }

    [Fact]
    public void ChainsAreFinishedDeletedRolledAndFollowedByTheNextAndListedInTheDirectory()
    {
        using (Efb efb = Project("P1"))
        {
            efb.Keys("D8");
            efb.Type("txtChainName", "CL");
            efb.Type("txtPoint", "P");
            efb.Type("txtList", "P1");
            // Key 8 finishes CL1 and opens CL2, carrying over the point prefix and feature and
            // leaving the list empty.
            efb.Keys("8");
            Assert.Equal("CL2", efb.Text("txtChainName"));
            Assert.Equal("P", efb.Text("txtPoint"));
            Assert.Equal("EPL", efb.Text("txtFeature"));
            Assert.Equal("", efb.Text("txtList"));
            efb.Type("txtList", "P1");

            // Typing an existing name loads that chain, with its saved list.
            efb.Type("txtChainName", "CL1");
            Assert.Equal("P1", efb.Text("txtList"));
            // Key 5 steps to the next chain and key 4 to the previous one.
            efb.Keys("5");
            Assert.Equal("CL2", efb.Text("txtChainName"));
            efb.Keys("4");
            Assert.Equal("CL1", efb.Text("txtChainName"));

            // Saving CL1 moves on to CL2, which is why the name changes after key 0.
            efb.Keys("0");
            Assert.Equal("CL2", efb.Text("txtChainName"));
            DataView rows = Directory(efb);
            Assert.Equal(2, rows.Count);
            Assert.Equal("CL1", rows[0]["Name"].ToString());

            // Answer queues the reply to the confirmation before key 3 asks for it. The question
            // text is recorded as Messages[0], and the screen is cleared.
            efb.Answer(DialogResult.Yes).Keys("3");
            Assert.Equal("Do you want to delete this record?", efb.Messages[0]);
            Assert.Equal("", efb.Text("txtChainName"));
            // Only CL1 is left, so the deleted row was CL2, the chain loaded when key 3 was
            // pressed.
            rows = Directory(efb);
            Assert.Single(rows);
            Assert.Equal("CL1", rows[0]["Name"].ToString());
            // With no chain loaded, deleting again reports No Record Selected.
            efb.Keys("3");
            Assert.Equal("MSG> No Record Selected!", efb.Bar());
        }
    }

    [Fact]
    public void ChainNamesCountOnFromAnUnsavedChainAndAPrefixBelongsToOneActiveChain()
    {
        using (Efb efb = Project())
        {
            efb.Keys("D8");
            efb.Type("txtChainName", "CL");
            // The second "CL" gives CL2 even though CL1 was never saved, so names already given
            // out count as taken.
            efb.Type("txtChainName", "CL");
            Assert.Equal("CL2", efb.Text("txtChainName"));
            // A full name that does not exist is refused, and the current name stays.
            efb.Type("txtChainName", "CL9");
            Assert.Equal("MSG> Does not exist!", efb.Bar());
            Assert.Equal("CL2", efb.Text("txtChainName"));

            efb.Type("txtPoint", "P");
            efb.Type("txtChainName", "CL");
            Assert.Equal("CL3", efb.Text("txtChainName"));
            // P already belongs to CL2, so giving it to CL3 is refused and the field is cleared.
            efb.Type("txtPoint", "P");
            Assert.Equal("MSG> ERROR Duplicate Point Prefixes!", efb.Bar());
            Assert.Equal("", efb.Text("txtPoint"));
            int active = 0;
            // Counting ActiveEdit over every directory row checks that exactly one chain is
            // active, without naming which one.
            foreach (DataRowView row in Directory(efb)) if (System.Convert.ToBoolean(row["ActiveEdit"])) active++;
            Assert.Equal(1, active);
        }
    }

    [Fact]
    public void AChainNameLeftEmptyPutsBackTheLoadedChain()
    {
        using (Efb efb = Project("P1"))
        {
            efb.Keys("D8");
            efb.Type("txtChainName", "CL");
            efb.Type("txtPoint", "P");
            efb.Type("txtList", "P1");
            string loaded = efb.Form.HHChainControl.LoadedChainID;
            // An empty name puts back the chain loaded before, with the same ID, so no new chain
            // is started. A save of it then still succeeds.
            efb.Type("txtChainName", "");
            Assert.Equal("CL1", efb.Text("txtChainName"));
            Assert.Equal("P1", efb.Text("txtList"));
            Assert.Equal(loaded, efb.Form.HHChainControl.LoadedChainID);
            efb.Keys("0");
            Assert.Equal("MSG> Saved", efb.Bar());
        }
    }

    [Fact]
    public void TapesAreSavedAsTapingSetupsThenModifiedShiftedIncrementedAndPaged()
    {
        using (Efb efb = Project("CP1", "CP2"))
        {
            efb.Keys("D9");
            Assert.Equal("Taping", efb.Form.CurrentMobileControlName);
            efb.Type("txtPointName", "T");
            Assert.Equal("T1", efb.Text("txtPointName"));
            efb.Type("txtOccupied", "CP1");
            efb.Type("txtBacksight", "CP2");
            // Keys H then 0 try to save without a distance, which is refused.
            efb.Keys("H0");
            Assert.Equal("MSG> No Distance!", efb.Bar());
            efb.Type("txtDistance", "12.345");
            // 12.345 is kept to two decimals as 12.34.
            Assert.Equal("12.34", efb.Text("txtDistance"));
            efb.Keys("0");
            Assert.Equal("MSG> Saved", efb.Bar());

            _Common.Survey.ApplicationData.ApplicationData data = efb.App.Data;
            SqlCeDataReader setup = data.Setups.CreatePrimaryDataReader(efb.Form.HHTapingControl.LoadedSetupID);
            Assert.True(data.Read(setup));
            // The saved setup is tied to the application's taping calibration.
            Assert.Equal(efb.App.TapingCalibrationID, data.Setups.GetString(setup, "Calibration_ID"));
            data.CloseAndDispose(setup);
            SqlCeDataReader obs = data.Observations.CreateDataReader("IDX_Setup_ID", efb.Form.HHTapingControl.LoadedSetupID);
            string types = "";
            // Readings of every observation of the setup are gathered in reader order. Exactly one
            // H and one HD reading were written.
            while (data.Read(obs))
            {
                SqlCeDataReader reading = data.ObservationReadings.CreateDataReader("IDX_Observation_ID", data.Observations.GetString(obs, "ID"));
                while (data.Read(reading)) types += data.ObservationReadings.GetString(reading, "Type") + ";";
            }
            Assert.Equal("H;HD;", types);

            efb.Type("txtDistance", "20");
            // Key 6 saves a change to the loaded tape; T1 later shows 20, so it replaced the first
            // distance rather than adding a tape.
            efb.Keys("6");
            Assert.Equal("MSG> Saved", efb.Bar());
            // Key 7 shifts the setup forward: the occupied point becomes the backsight, the point
            // becomes occupied, and the name is cleared for the next point.
            efb.Keys("7");
            Assert.Equal("CP1", efb.Text("txtBacksight"));
            Assert.Equal("T1", efb.Text("txtOccupied"));
            Assert.Equal("", efb.Text("txtPointName"));
            efb.Type("txtPointName", "T");
            efb.Type("txtDistance", "5");
            // Key 0 saves T2, and key 9 shifts as 7 does while also stepping the name, which gives
            // T1/T2/T3.
            efb.Keys("09");
            Assert.Equal("T1", efb.Text("txtBacksight"));
            Assert.Equal("T2", efb.Text("txtOccupied"));
            Assert.Equal("T3", efb.Text("txtPointName"));
            efb.Type("txtDistance", "7");
            // After T3 is saved, key 8 advances the name to T4 and reports it on the bar.
            efb.Keys("08");
            Assert.Equal("T4", efb.Text("txtPointName"));
            Assert.Equal("MSG> Next Point Name!", efb.Bar());

            // Each 1 pages back one saved tape: two presses from the unsaved T4 reach T2, with its
            // own occupied point, backsight and distance.
            efb.Keys("11");
            Assert.Equal("T2", efb.Text("txtPointName"));
            Assert.Equal("T1", efb.Text("txtOccupied"));
            Assert.Equal("CP1", efb.Text("txtBacksight"));
            Assert.Equal("5", efb.Text("txtDistance"));
            efb.Keys("1");
            Assert.Equal("T1", efb.Text("txtPointName"));
            Assert.Equal("20", efb.Text("txtDistance"));
            Assert.Equal("F", efb.Text("cboAngle"));
            // Key 2 pages forward again.
            efb.Keys("2");
            Assert.Equal("T2", efb.Text("txtPointName"));
        }
    }

    [Fact]
    public void TapeDistancesAreRoundedToCentsWrittenWithAPointAndKeptWithinRange()
    {
        CultureInfo culture = Thread.CurrentThread.CurrentCulture;
        // Under de-DE the comma is the decimal separator. The finally block restores the thread's
        // culture, so later tests on the thread are not affected.
        Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            using (Efb efb = Project("CP1", "CP2"))
            {
                efb.Keys("D9");
                // 10001 is over the limit, but 10000.004 is accepted and shown as 10000 once kept
                // to two decimals.
                efb.Type("txtDistance", "10001");
                Assert.Equal("MSG> ERROR Too Large!", efb.Bar());
                efb.Type("txtDistance", "1.2.3");
                Assert.Equal("MSG> INVALID VALUE!", efb.Bar());
                efb.Type("txtDistance", "10000.004");
                Assert.Equal("10000", efb.Text("txtDistance"));

                efb.Type("txtPointName", "T");
                efb.Type("txtOccupied", "CP1");
                efb.Type("txtBacksight", "CP2");
                efb.Type("txtDistance", "12.345");
                // The distance is still written with a point, not a comma, under de-DE.
                Assert.Equal("12.34", efb.Text("txtDistance"));
                efb.Keys("H0");
                Assert.Equal("MSG> Saved", efb.Bar());
                // Paging back to the saved tape shows 12.34 again, so the stored value reads back
                // the same way under this culture.
                efb.Keys("1");
                Assert.Equal("12.34", efb.Text("txtDistance"));
                Assert.Empty(efb.Messages);
            }
        }
        finally
        {
            Thread.CurrentThread.CurrentCulture = culture;
        }
    }

    [Fact]
    public void ControlPointSettingsAreSavedInTheControlPointFileOnlyWithUnits()
    {
        using (Efb efb = new Efb())
        {
            efb.NewProject();
            efb.Keys("CH");
            Assert.Equal("ControlPointFile", efb.Form.CurrentMobileControlName);
            // Saving before any units are chosen is refused.
            efb.Keys("0");
            Assert.Equal("MSG> Units Not Set!", efb.Bar());
            efb.Type("txtProjectName", "JOB 7");
            efb.Keys("USNV0");
            Assert.Equal("MSG> Saved", efb.Bar());

            SqlCeDataReader file = efb.App.Data.ControlPointFiles.CreatePrimaryDataReader();
            Assert.True(efb.App.Data.Read(file));
            // The first item of each list is stored as these codes, next to the typed project
            // name.
            foreach (string[] pair in new[] { new[] { "ProjectName", "JOB 7" }, new[] { "Units", "F" },
                new[] { "StatePlaneCode", "0901" }, new[] { "NAD", "NAD27" }, new[] { "NGVD", "NGVD29" } })
                Assert.Equal(pair[1], efb.App.Data.ControlPointFiles.GetString(file, pair[0]));
            // The file holds a single settings row.
            Assert.False(efb.App.Data.Read(file));
            efb.App.Data.CloseAndDispose(file);

            // An empty control point file leaves no settings row: the first save inserts one and
            // a second save on the same page updates it.
            string empty = System.IO.Path.Combine(Efb.TempDir(), "EMPTY.ctl");
            System.IO.File.WriteAllText(empty, "");
            // Answer supplies the path that the open dialog of MNU_OPEN_CTL returns.
            efb.Answer(empty).Menu("MNU_OPEN_CTL");
            efb.Menu("MNU_CTL_SETTINGS");
            efb.Keys("USNV0");
            efb.Type("txtProjectName", "JOB 8");
            efb.Keys("0");
            file = efb.App.Data.ControlPointFiles.CreatePrimaryDataReader();
            Assert.True(efb.App.Data.Read(file));
            Assert.Equal("JOB 8", efb.App.Data.ControlPointFiles.GetString(file, "ProjectName"));
            // The second save kept one row and wrote the new name into it.
            Assert.False(efb.App.Data.Read(file));
            efb.App.Data.CloseAndDispose(file);
        }
    }

    [Fact]
    public void ControlPointsAreSavedLoadedBackByNameRolledAndRemoved()
    {
        using (Efb efb = Project())
        {
            efb.Keys("CA");
            Assert.Equal("ControlPoint", efb.Form.CurrentMobileControlName);
            efb.Type("txtPointName", "CP");
            Assert.Equal("CP1", efb.Text("txtPointName"));
            efb.Type("txtEasting", "1000.5");
            efb.Type("txtNorthing", "2000.25");
            efb.Type("txtElevation", "10");
            efb.Type("txtErrX", "0.01");
            efb.Type("txtErrY", "0.02");
            efb.Type("txtErrZ", "0.03");
            efb.Type("txtFeature", "MON");
            // Key C opens the comment entry, and Enter returns to the point before 0 saves it.
            efb.Keys("C");
            efb.Type("txtComment", "IRON ROD");
            efb.Keys("\r0");
            Assert.Equal("MSG> Saved", efb.Bar());

            efb.Menu("MNU_CTL_ADD");
            Assert.Equal("", efb.Text("txtEasting"));
            // Add Point starts blank, and typing an existing name loads every saved value of that
            // point, including the comment and the geometry never set here.
            efb.Type("txtPointName", "CP1");
            Assert.Equal("1000.5", efb.Text("txtEasting"));
            Assert.Equal("2000.25", efb.Text("txtNorthing"));
            Assert.Equal("10", efb.Text("txtElevation"));
            Assert.Equal("0.02", efb.Text("txtErrY"));
            Assert.Equal("MON", efb.Text("txtFeature"));
            Assert.Equal("P", efb.Text("cboGeometry"));
            Assert.Equal("IRON ROD", efb.Form.HHControlPointControl.ControlPointComment);

            efb.Menu("MNU_CTL_ADD");
            efb.Type("txtPointName", "CP");
            efb.Type("txtEasting", "5");
            efb.Keys("0");
            // Keys 4 and 5 step to the previous and next control point.
            efb.Keys("4");
            Assert.Equal("CP1", efb.Text("txtPointName"));
            efb.Keys("5");
            Assert.Equal("CP2", efb.Text("txtPointName"));

            // After the confirmed removal of CP2, the screen shows CP1.
            efb.Answer(DialogResult.Yes).Menu("MNU_CTL_REMOVE");
            Assert.Equal("Do you want to delete the Control Point: CP2?", efb.Messages[0]);
            Assert.Equal("CP1", efb.Text("txtPointName"));
            // With CP2 gone, key 5 and the keys after it leave CP1 loaded, and the table holds
            // exactly one point.
            efb.Keys("5\rP");
            Assert.Equal("CP1", efb.Text("txtPointName"));
            SqlCeDataReader points = efb.App.Data.ControlPoints.CreatePrimaryDataReader();
            Assert.True(efb.App.Data.Read(points));
            Assert.False(efb.App.Data.Read(points));
            efb.App.Data.CloseAndDispose(points);
        }
    }
}
