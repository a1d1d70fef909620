/*
 * Drives the observation screens through an Efb wrapper by pressing keys and typing into boxes.
 * Each test then checks the current screen name, the message bar, the box texts and the columns
 * saved in the project's tables. Three builders stack up: NewProjectOnDataTab opens a new project
 * on the Data tab, Calibrated saves a calibration on top of it, and OnHvdFromCP1 adds a saved
 * setup and opens the HVD screen. Every test starts from one of these builders or from a new
 * project, and disposes the Efb at its end. AxisShots and Shoot type complete shots. Answer queues
 * a dialog reply before the key that raises the prompt, and Messages collects the prompt texts
 * shown.
 */
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Windows.Forms;
using Xunit;
using HVDObservation = _Common.Survey.PELTELIN.MainForm.MobileControls.HVDObservation;

/// <summary>
/// The observation screens of the switchboard's Data tab (header, calibration, axis and level
/// tests, setup, HVD observation), paging, the comment screen, the feature code builder and the
/// feature attribute prompt, driven by keys on a new project.
/// </summary>
public class ObservationScreenTests
{
    /// <summary>A new project with the switchboard on its Data tab.</summary>
    private static Efb NewProjectOnDataTab()
    {
        Efb efb = new Efb();
        efb.NewProject();
        // On the switchboard's Data tab the tests use the digit keys to open screens: 1 the
        // segment header, 2 calibration, 3 the axis test, 4 setup and 5 the HVD observation.
        efb.Keys("D");
        return efb;
    }

    /// <summary>A new project with a saved calibration (make MANUAL) in the given test-mode keys;
    /// "" leaves no test.</summary>
    private static Efb Calibrated(string test_mode_keys)
    {
        Efb efb = NewProjectOnDataTab();
        // 2 opens the calibration screen, B picks the make and 0 saves. Test-mode keys typed in
        // between (AA for the axis test, LL for the level test in these tests) make the save go on
        // to that test's screen.
        efb.Keys("2B" + test_mode_keys + "0");
        return efb;
    }

    /// <summary>A calibrated project with setup CP1 saved, left on the HVD screen.</summary>
    private static Efb OnHvdFromCP1()
    {
        Efb efb = Calibrated("");
        // \r returns to the switchboard and 4 opens Setup. Typing the bare prefix CP makes the
        // screen propose CP1.
        efb.Keys("\r4");
        efb.Type("txtPointName", "CP");
        efb.Type("txtInstrument", "5");
        // 0 saves the setup, then \r and 5 open the HVD observation screen.
        efb.Keys("0\r5");
        return efb;
    }

    [Fact]
    public void SegmentHeaderSavesNameUnitsAndRemarks()
    {
        using (Efb efb = NewProjectOnDataTab())
        {
            efb.Keys("1");
            Assert.Equal("SegmentHeader", efb.Form.CurrentMobileControlName);
            efb.Type("txtSegmentName", "job 12-A");
            // Lower-case letters are dropped as they are typed, so "job 12-A" keeps only " 12-A";
            // the name is then typed again in capitals.
            Assert.Equal(" 12-A", efb.Text("txtSegmentName"));
            efb.Type("txtSegmentName", "JOB 12-A");
            efb.Type("txtRemarks", "North road");
            // U sets the project units, checked below as METRIC, and 0 saves the header.
            efb.Keys("U0");
            Assert.Equal("MSG> Saved", efb.Bar());
            Assert.Equal("METRIC", efb.App.Project_Units);
            // Column reads one column of the row with the given ID, as text.
            Assert.Equal("JOB 12-A", efb.Column(efb.App.Data.Segments, efb.App.ActiveSegmentID, "ProjectName"));
            Assert.Equal("North road", efb.Column(efb.App.Data.Segments, efb.App.ActiveSegmentID, "Remarks"));
            Assert.Empty(efb.Messages);
        }
    }

    [Fact]
    public void CalibrationFillsTheInstrumentFromSettingsAndOpensTheAxisTestAfterTheSave()
    {
        using (Efb efb = NewProjectOnDataTab())
        {
            efb.Keys("2");
            Assert.Equal("Calibration", efb.Form.CurrentMobileControlName);
            // Saving before a make is chosen is refused with a bar message.
            efb.Keys("0");
            Assert.Equal("MSG> ERROR No Brand!", efb.Bar());
            // 130 is above the 0F to 120F range, so the box is cleared and the range is shown.
            efb.Type("txtTemperature", "130");
            Assert.Equal("", efb.Text("txtTemperature"));
            Assert.Equal("MSG> Range 0F to 120F", efb.Bar());
            efb.Type("txtTemperature", "72");
            // The keys step the make and model to GENERIC and TS2. The EDM error, ppm and stadia
            // boxes then read 2, 2 and 100.
            efb.Keys("BBM");
            Assert.Equal(new[] { "GENERIC", "TS2", "2", "2", "100" }, new[] { efb.Text("cboMake"), efb.Text("cboModel"),
                efb.Text("txtEDMError"), efb.Text("txtEDMppm"), efb.Text("txtStadia") });
            // AA leaves the axis test pending as AXIS, so the save lands on AxisTest; the chosen
            // make is also kept in TS_Make.
            efb.Keys("AA0");
            Assert.Equal("AxisTest", efb.Form.CurrentMobileControlName);
            Assert.Equal("AXIS", efb.App.ActiveTestModePending);
            Assert.Equal("GENERIC", efb.App.TS_Make);
            Assert.Equal("TS2", efb.Column(efb.App.Data.Calibrations, efb.App.ActiveCalibrationID, "Model"));
            Assert.Equal("72", efb.Column(efb.App.Data.Calibrations, efb.App.ActiveCalibrationID, "Temperature"));
        }
    }

    /// <summary>Saves two direct shots (10 0 0 and 10 0 2) and two reverse shots with the given
    /// horizontal angles on the Axis Test screen.</summary>
    private static void AxisShots(Efb efb, string reverse1, string reverse2)
    {
        string[] horizontal = { "10 0 0", "10 0 2", reverse1, reverse2 };
        // The first two verticals lie near 90 and the last two near 270. The screen therefore sees
        // two face D shots and then two face R shots, and only the reverse horizontals vary
        // between tests.
        string[] vertical = { "90 0 10", "90 0 8", "269 59 56", "269 59 54" };
        for (int i = 0; i < 4; i++)
        {
            efb.Type("txtHorizontal", horizontal[i]);
            efb.Type("txtVertical", vertical[i]);
            efb.Keys("0");
        }
    }

    [Fact]
    public void AxisTestSavesShotsInBothFacesAndWritesTheResultRemarkWhenTheyBalance()
    {
        using (Efb efb = Calibrated("AA"))
        {
            // \r leaves for the switchboard and 3 opens the axis test again.
            efb.Keys("\r3");
            Assert.Equal("AxisTest", efb.Form.CurrentMobileControlName);
            // The mean of the reverse horizontals less 180 degrees, 10 0 21, exceeds the direct
            // mean of 10 0 1 by 20 seconds. Half of that matches the COR H of 10.0 checked below,
            // and the balanced two and two shots complete the test and clear the pending mode.
            AxisShots(efb, "190 0 20", "190 0 22");
            Assert.Equal("MSG> Test Complete!", efb.Bar());
            Assert.Equal("", efb.App.ActiveTestModePending);
            Assert.Equal("R", efb.Column(efb.App.Data.AxisTests, efb.Form.HHAxisTestControl.LoadedAxisTestID, "TelescopeOrient"));
            // Only the start of the result remark is fixed; it is read back through
            // ActiveRemarkID.
            Assert.StartsWith("Axis Test;   N:  2 HD", efb.Column(efb.App.Data.Remarks, efb.App.ActiveRemarkID, "Comment"));
            Assert.Equal("COR  H: 10.0", ((Label)Efb.Field(efb.Form.CurrentMobileControl, "lblCorH")).Text);
        }
    }

    /// <summary>An axis test left unbalanced (D, D, R) does not carry its count into the axis
    /// test of the next calibration.</summary>
    [Fact]
    public void AxisTestOfANewCalibrationStartsFromAFreshCount()
    {
        using (Efb efb = Calibrated("AA"))
        {
            for (int i = 0; i < 3; i++)
            {
                efb.Type("txtHorizontal", "10 0 0");
                // The first two shots are face D and the third is face R, leaving the test
                // unbalanced.
                efb.Type("txtVertical", i < 2 ? "90 0 10" : "269 59 56");
                efb.Keys("0");
            }
            // \r leaves the test, 2 opens a new calibration and 0 saves it; the save lands on
            // AxisTest again, as checked next.
            efb.Keys("\r20");
            Assert.Equal("AxisTest", efb.Form.CurrentMobileControlName);
            efb.Type("txtHorizontal", "10 0 0");
            efb.Type("txtVertical", "90 0 10");
            efb.Keys("0");
            // The new shot is numbered 1 in face D rather than continuing the earlier count. Its
            // row belongs to the new ActiveCalibrationID.
            Assert.Equal(new[] { "MSG> Saved", "1", "D" }, new[] { efb.Bar(), efb.Text("txtNumber"), efb.Text("txtTelescopeFace") });
            Assert.Equal(efb.App.ActiveCalibrationID, efb.Column(efb.App.Data.AxisTests, efb.Form.HHAxisTestControl.LoadedAxisTestID, "Calibration_ID"));
        }
    }

    [Fact]
    public void LevelTestAnswersPegTestOkOrTheReadingToSet()
    {
        using (Efb efb = Calibrated("LL"))
        {
            Assert.Equal("LevelTest", efb.Form.CurrentMobileControlName);
            // 31 is above the rod range of 0 to 30.
            efb.Type("txtRodA", "31");
            Assert.Equal("MSG> Range 0 to 30", efb.Bar());
            foreach (string[] box in new[] { new[] { "txtRodA", "5.423" }, new[] { "txtRodB", "2.677" }, new[] { "txtRodC", "5.424" } })
                efb.Type(box[0], box[1]);
            efb.Keys("0");
            // With D still empty, the save is refused as incomplete.
            Assert.Equal("MSG> Incomplete Data!", efb.Bar());
            efb.Type("txtRodD", "2.646");
            efb.Keys("0");
            // A−B is 5.423−2.677 = 2.746 and C−D is 5.424−2.646 = 2.778. The screen asks for D =
            // 2.678, which makes C−D equal 2.746 too; the next 0 completes the test.
            Assert.Equal("MSG> Set D to 2.678", efb.Bar());
            efb.Keys("0");
            Assert.Equal("MSG> Test complete.", efb.Bar());

            // \r2 and 0 save another calibration that reopens the level test. With D typed as
            // 2.678 both differences are 2.746, and the peg test passes.
            efb.Keys("\r2");
            efb.Keys("0");
            foreach (string[] box in new[] { new[] { "txtRodA", "5.423" }, new[] { "txtRodB", "2.677" }, new[] { "txtRodC", "5.424" }, new[] { "txtRodD", "2.678" } })
                efb.Type(box[0], box[1]);
            efb.Keys("0");
            Assert.Equal("MSG> Peg Test OK", efb.Bar());
        }
    }

    [Fact]
    public void SetupProposesTheNextNameAndSavesModifiesReusesAndIncrements()
    {
        using (Efb efb = Calibrated(""))
        {
            efb.Keys("\r4");
            Assert.Equal("Setup", efb.Form.CurrentMobileControlName);
            // The bare prefix CP is completed to CP1, and the feature MON is filled in for the new
            // point.
            efb.Type("txtPointName", "CP");
            Assert.Equal(new[] { "CP1", "MON", "MSG> New Point name" }, new[] { efb.Text("txtPointName"), efb.Text("txtFeature"), efb.Bar() });
            efb.Type("txtReference", "REF 1");
            efb.Type("txtInstrument", "20");
            Assert.Equal("MSG> Range -12,15 ft", efb.Bar());
            efb.Keys("0");
            Assert.Equal("MSG> ERR No I: value!", efb.Bar());
            // 5.123 is stored rounded to two places, as 5.12.
            efb.Type("txtInstrument", "5.123");
            efb.Keys("0");
            Assert.Equal("MSG> Saved", efb.Bar());
            string first = efb.App.ActiveSetupID;
            Assert.Equal("5.12", efb.Column(efb.App.Data.Setups, first, "InstrumentHeight"));

            // The queued Yes answers the modify prompt raised by 6. The old row is flagged
            // Modified and a new row becomes ActiveSetupID.
            efb.Answer(DialogResult.Yes).Keys("6");
            Assert.Contains("Do you want to modify this record?", efb.Messages);
            Assert.NotEqual(first, efb.App.ActiveSetupID);
            Assert.Equal("True", efb.Column(efb.App.Data.Setups, first, "Modified"));

            // 8 moves to the next name, CP2, and empties the instrument height.
            efb.Keys("8");
            Assert.Equal(new[] { "CP2", "", "MSG> Next Setup Name" }, new[] { efb.Text("txtPointName"), efb.Text("txtInstrument"), efb.Bar() });
            // Typing an existing name loads its record: the reference comes back as REF_1, its
            // space shown as an underscore.
            efb.Type("txtPointName", "CP1");
            Assert.Equal(new[] { "REF_1", "MSG> Existing Name" }, new[] { efb.Text("txtReference"), efb.Bar() });
            efb.Type("txtInstrument", "4");
            // 7 reuses the setup shown and clears the instrument height typed for it.
            efb.Keys("7");
            Assert.Equal(new[] { "", "MSG> Reuse Setup" }, new[] { efb.Text("txtInstrument"), efb.Bar() });
            efb.Keys("8");
            Assert.Equal(new[] { "CP2", "MSG> Next Setup Name" }, new[] { efb.Text("txtPointName"), efb.Bar() });
        }
    }

    /// <summary>A modify answered No leaves the next save a plain one: no second prompt, the
    /// record is not flagged and a new setup is saved.</summary>
    [Fact]
    public void SetupSaveAfterAModifyAnsweredNoIsNoModify()
    {
        using (Efb efb = Calibrated(""))
        {
            efb.Keys("\r4");
            efb.Type("txtPointName", "CP");
            efb.Type("txtInstrument", "5");
            efb.Keys("0");
            string first = efb.App.ActiveSetupID;
            // Answering No leaves the loaded row unflagged. The following 0 then saves a new setup
            // without a second prompt, as the single entry in Messages shows.
            efb.Answer(DialogResult.No).Keys("6");
            efb.Keys("0");
            Assert.Equal(new[] { "Do you want to modify this record?" }, efb.Messages);
            Assert.Equal("False", efb.Column(efb.App.Data.Setups, first, "Modified"));
            Assert.NotEqual(first, efb.App.ActiveSetupID);
        }
    }

    [Fact]
    public void HvdObservationChecksTypedValuesAndSavesTheShot()
    {
        using (Efb efb = OnHvdFromCP1())
        {
            Assert.Equal("HVDObservation", efb.Form.CurrentMobileControlName);
            // The observed point may not have the same name as the setup point, CP1.
            efb.Type("txtPointName", "CP1");
            Assert.Equal("MSG> Same as Setup!!!", efb.Bar());
            // The prefix P is completed to P1, with feature EP.
            efb.Type("txtPointName", "P");
            Assert.Equal(new[] { "P1", "EP" }, new[] { efb.Text("txtPointName"), efb.Text("txtFeature") });
            // 60 minutes is out of range, and so are 60 seconds on the zenith next.
            efb.Type("txtHorizontal", "10 60 0");
            Assert.Equal("MSG> ERROR Horz. Min.", efb.Bar());
            efb.Type("txtZenith", "90 0 60");
            Assert.Equal("MSG> ERROR Vert. Sec.", efb.Bar());
            efb.Type("txtHorizontal", "10 20 30");
            // A zenith of 270 0 0 makes the face read R below.
            efb.Type("txtZenith", "270 0 0");
            // 100.123 is shown as 100.12 S and stored as 100.12, rounded to two places.
            efb.Type("txtDistance", "100.123");
            // An eccentricity of 31 is too large. 1.5L is then shown as 1.50 L and stored with
            // orientation L.
            efb.Type("txtEccentricity", "31");
            Assert.Equal("MSG> ERROR Too Large!", efb.Bar());
            efb.Type("txtEccentricity", "1.5L");
            // A save with no target height is refused.
            efb.Keys("0");
            Assert.Equal("MSG> No target height", efb.Bar());
            efb.Type("txtTarget", "5");
            Assert.Equal(new[] { "10 20 30", "270 0 0", "R", "100.12 S", "5.00", "1.50 L" }, new[] { efb.Text("txtHorizontal"),
                efb.Text("txtZenith"), efb.Text("cboTelescopeFace"), efb.Text("txtDistance"), efb.Text("txtTarget"), efb.Text("txtEccentricity") });
            efb.Keys("0");
            Assert.Equal("MSG> Saved", efb.Bar());
            string reading = efb.App.ActiveReadingID;
            // The horizontal angle is stored in parts: HorizMin holds the 20 of 10 20 30.
            Assert.Equal("20", efb.Column(efb.App.Data.ObservationReadings, reading, "HorizMin"));
            Assert.Equal("100.12", efb.Column(efb.App.Data.ObservationReadings, reading, "Distance"));
            Assert.Equal("L", efb.Column(efb.App.Data.ObservationReadings, reading, "EccentricOrientation"));
            Assert.Empty(efb.Messages);
        }
    }

    /// <summary>Saves a shot of the point on the HVD screen; save false leaves it typed only.</summary>
    private static void Shoot(Efb efb, string horizontal, string zenith = "90 0 0", string distance = "50", bool save = true)
    {
        efb.Type("txtHorizontal", horizontal);
        efb.Type("txtZenith", zenith);
        efb.Type("txtDistance", distance);
        // The target height is always typed, because a save without one is refused.
        efb.Type("txtTarget", "5");
        if (save) efb.Keys("0");
    }

    /// <summary>A point shot in face D, then again (7) in face R: the repetition check compares
    /// horizontal distances and heights reduced with the zenith that a reverse-face one stands
    /// for, from slope (P1) and from horizontal distances (P2); a repeat with a 1 longer rod
    /// on a point 1 higher shows no height difference (P3).</summary>
    [Fact]
    public void HvdRepetitionReducesAReverseFaceZenith()
    {
        using (Efb efb = OnHvdFromCP1())
        {
            efb.Type("txtPointName", "P");
            // Each entry holds the first distance, the repeat distance and the expected bar.
            // Slopes of 55.25 and 55.26 differ by 0.01 in D, while 55.23 H in both shots shows no
            // difference.
            foreach (string[] shot in new[] { new[] { "55.25", "55.26", "D0.01 Z0.00" }, new[] { "55.23 H", "55.23 H", "D0.00 Z0.00" } })
            {
                // Zenith 88 30 0 in face D and 271 30 0 in face R describe the same line of sight,
                // since 360 − 271 30 0 = 88 30 0.
                Shoot(efb, "10 0 0", "88 30 0", shot[0]);
                // 7 repeats the same point, so the repeat is compared with the saved shot while it
                // is still only typed.
                efb.Keys("7");
                Shoot(efb, "190 0 0", "271 30 0", shot[1], false);
                Assert.Equal("MSG> H000  " + shot[2], efb.Bar());
                // 0 saves the repeat and 8 moves to the next point name for the second pair.
                efb.Keys("08");
            }
            Shoot(efb, "10 0 0");
            efb.Keys("7");
            // 50 × tan(90° − 88 51 15) = 50 × tan(1 8 45) ≈ 1.00, so this repeat sees the point 1
            // higher than the level first shot.
            Shoot(efb, "10 0 0", "88 51 15", "50 H", false);
            // The rod 1 longer makes up for that height, so the bar shows no height difference.
            efb.Type("txtTarget", "6");
            Assert.Equal("MSG> H000  D0.00 Z0.00", efb.Bar());
        }
    }

    [Fact]
    public void HvdObservationDeletesModifiesReusesRollsAndSetsPositions()
    {
        using (Efb efb = OnHvdFromCP1())
        {
            efb.Type("txtPointName", "P");
            Shoot(efb, "10 0 0");
            // 7 keeps P1 and clears the angles for another turn.
            efb.Keys("7");
            Assert.Equal(new[] { "P1", "", "MSG> Multiple Turns" }, new[] { efb.Text("txtPointName"), efb.Text("txtHorizontal"), efb.Bar() });
            Shoot(efb, "10 0 5");
            // 8 moves on to P2.
            efb.Keys("8");
            Assert.Equal(new[] { "P2", "MSG> Next Point Name" }, new[] { efb.Text("txtPointName"), efb.Bar() });
            Shoot(efb, "20 0 0");
            string p2 = efb.App.ActiveReadingID;
            // No keeps the reading as saved, so the following plain save of the same values is
            // refused as already recorded.
            efb.Answer(DialogResult.No).Keys("6");
            efb.Keys("0");
            Assert.Equal("MSG> Already Recorded", efb.Bar());

            efb.Type("txtTarget", "6");
            // After the target height changes to 6, Yes flags P2 Modified and loads a new reading
            // with height 6.
            efb.Answer(DialogResult.Yes).Keys("6");
            Assert.Equal("True", efb.Column(efb.App.Data.ObservationReadings, p2, "Modified"));
            string modified = efb.Form.HHHVDObservationControl.LoadedReadingID;
            Assert.Equal("6", efb.Column(efb.App.Data.ObservationReadings, modified, "TargetHeight"));

            // Yes to the delete prompt of 3 flags the loaded reading Deleted and removes its page
            // from OBSPages.
            efb.Answer(DialogResult.Yes).Keys("3");
            Assert.Equal("True", efb.Column(efb.App.Data.ObservationReadings, modified, "Deleted"));
            Assert.DoesNotContain(efb.App.OBSPages, p => p.EndsWith("ReadingID=" + modified));
            // P1 shot again after P2 leaves P2 the only roll entry of prefix P.
            efb.Type("txtPointName", "P1");
            Shoot(efb, "30 0 0");

            // 4 rolls back to P2 with the angles emptied, and 5 keeps that name.
            efb.Keys("4");
            Assert.Equal(new[] { "P2", "" }, new[] { efb.Text("txtPointName"), efb.Text("txtHorizontal") });
            efb.Keys("5");
            Assert.Equal("P2", efb.Text("txtPointName"));

            // Yes to the prompt raised by P increments the position set to 2.
            efb.Answer(DialogResult.Yes).Keys("P");
            Assert.Equal(2, efb.App.Position_Set);
            Assert.Contains("Do you want to Increment Position Set?", efb.Messages);
        }
    }

    [Fact]
    public void PagingWalksTheSavedPagesInOrder()
    {
        using (Efb efb = OnHvdFromCP1())
        {
            efb.Type("txtPointName", "P");
            Shoot(efb, "10 0 0");
            List<string> walked = new List<string>();
            // 1 pages back and 2 pages forward through the saved pages. Back from the HVD page
            // comes setup, calibration and segment header, then it wraps to the HVD page; forward
            // wraps to the header and walks the same pages in order.
            foreach (char key in "11112222")
            {
                efb.Keys(key.ToString());
                walked.Add(efb.Form.CurrentMobileControlName);
            }
            Assert.Equal(new[] { "Setup", "Calibration", "SegmentHeader", "HVDObservation", "SegmentHeader", "Calibration", "Setup", "HVDObservation" }, walked);
        }
    }

    [Fact]
    public void CefbModeOpensTheAttributePromptWhoseAnswerReachesTheSetup()
    {
        using (Efb efb = Calibrated(""))
        {
            efb.Keys("\r4");
            efb.Type("txtPointName", "CP");
            // TREE typed on a name of prefix CP opens the attribute prompt.
            efb.Type("txtFeature", "TREE");
            Assert.Equal("FeatureAttribPrompt", efb.Form.CurrentMobileControlName);
            // BO ends the prompt back on Setup, where the name becomes TR1 with attribute F.
            efb.Keys("BO");
            Assert.Equal("Setup", efb.Form.CurrentMobileControlName);
            Assert.Equal(new[] { "TR1", "F", "TREE" }, new[] { efb.Text("txtPointName"), efb.Text("cboAttribute"), efb.Text("txtFeature") });

            // The menu item toggles CEFB mode off. A new feature then leaves the name and
            // attribute as they are, and no prompt appears.
            efb.Menu("MNU_FILE_CEFBMODE");
            Assert.False(efb.App.CEFB_Mode);
            efb.Type("txtFeature", "MON");
            Assert.Equal(new[] { "Setup", "TR1", "F" }, new[] { efb.Form.CurrentMobileControlName, efb.Text("txtPointName"), efb.Text("cboAttribute") });
        }
    }

    [Fact]
    public void CommentReachesTheShotAndIsSavedWithIt()
    {
        using (Efb efb = OnHvdFromCP1())
        {
            efb.Type("txtPointName", "P");
            // C opens the comment screen and \r returns to the HVD screen. The comment is stored
            // on the point list row when the next shot is saved.
            efb.Keys("C");
            Assert.Equal("Comment", efb.Form.CurrentMobileControlName);
            efb.Type("txtComment", "Gate post");
            efb.Keys("\r");
            Assert.Equal("HVDObservation", efb.Form.CurrentMobileControlName);
            Shoot(efb, "10 0 0");
            Assert.Equal("Gate post", efb.Column(efb.App.Data.PointList, efb.App.ActivePointListID, "Comment"));
        }
    }

    [Fact]
    public void FeatureCodeBuilderBuildsTheCodeOnQAndOnDashAndTheSetupSavesIt()
    {
        using (Efb efb = Calibrated(""))
        {
            efb.Keys("\r4");
            efb.Type("txtPointName", "CP");
            // Q starts the builder, and S twice takes the first code and its first choice, giving
            // MON-IRON.
            efb.Keys("Q");
            Assert.Equal("FCBStart", efb.Form.CurrentMobileControlName);
            efb.Keys("S");
            Assert.Equal("FCBCase1", efb.Form.CurrentMobileControlName);
            efb.Keys("S");
            Assert.Equal(new[] { "Setup", "MON-IRON" }, new[] { efb.Form.CurrentMobileControlName, efb.Text("txtFeature") });

            // Typing the prefix TR fills the feature TREE.
            efb.Type("txtPointName", "TR");
            Assert.Equal("TREE", efb.Text("txtFeature"));
            // - opens the builder straight at FCBCase1 on the feature already there. The value 12
            // typed on FCBCase2 is appended as D12.
            efb.Keys("-");
            Assert.Equal("FCBCase1", efb.Form.CurrentMobileControlName);
            efb.Keys("S");
            Assert.Equal("FCBCase2", efb.Form.CurrentMobileControlName);
            efb.Type("textBox1", "12");
            efb.Keys("S");
            Assert.Equal(new[] { "Setup", "TREE-OAK D12" }, new[] { efb.Form.CurrentMobileControlName, efb.Text("txtFeature") });
            efb.Type("txtInstrument", "5");
            efb.Keys("0");
            Assert.Equal("TREE-OAK D12", efb.Column(efb.App.Data.PointList, efb.App.ActivePointListID, "FeatureCode"));

            // With CEFB mode off, TREE- is typed; the mode is turned back on, and - still opens
            // the builder at FCBCase1.
            efb.Menu("MNU_FILE_CEFBMODE");
            efb.Type("txtFeature", "TREE-");
            efb.Menu("MNU_FILE_CEFBMODE");
            efb.Keys("-");
            Assert.Equal("FCBCase1", efb.Form.CurrentMobileControlName);
        }
    }

    [Fact]
    public void ModifyReplacesTheModifiedRecordsOwnPageWhereverTheBookmarkStands()
    {
        using (Efb efb = OnHvdFromCP1())
        {
            efb.Type("txtPointName", "P");
            Shoot(efb, "10 0 0");
            // The page count is taken after the first shot, to compare it after both modifies.
            int pages = efb.App.OBSPages.Count;
            efb.Keys("\r4");
            efb.Type("txtInstrument", "4");
            efb.Answer(DialogResult.Yes).Keys("6");
            // 1 pages back from the setup before \r5 returns to the HVD screen. The shot is
            // therefore modified while the bookmark is not on the last page.
            efb.Keys("1\r5");
            efb.Type("txtTarget", "6");
            efb.Answer(DialogResult.Yes).Keys("6");
            HVDObservation hvd = efb.Form.HHHVDObservationControl;
            // Each modify replaces its own page in place: the last two entries name the new setup
            // and the new reading, and the count is unchanged.
            Assert.Equal(new[] { "Setup:SetupID=" + efb.App.ActiveSetupID, "Observation:ObservationID=" + hvd.LoadedObservationID + ",ReadingID=" + hvd.LoadedReadingID },
                efb.App.OBSPages.GetRange(pages - 2, 2));
            Assert.Equal(pages, efb.App.OBSPages.Count);
        }
    }

    [Fact]
    public void AxisTestAsksToCheckTheResultsForACollimationErrorOfEitherSign()
    {
        using (Efb efb = Calibrated("AA"))
        {
            // The reverse readings less 180 average 9 59 21, 40 seconds short of the direct mean
            // 10 0 1. Half of that gives the COR H of -20.0, and this also asks to check the
            // results.
            AxisShots(efb, "189 59 20", "189 59 22");
            Assert.Equal("COR  H: -20.0", ((Label)Efb.Field(efb.Form.CurrentMobileControl, "lblCorH")).Text);
            Assert.Equal("MSG> CHECK RESULTS!", efb.Bar());
        }
    }

    [Fact]
    public void SetupRefusesBadPointNamesAndWaitsForThePendingAxisTest()
    {
        using (Efb efb = Calibrated("AA"))
        {
            efb.Keys("\r4");
            // Each bad name is cleared from the box and its reason shown on the bar.
            foreach (string[] name in new[] { new[] { "A1B", "Invalid Point Name" }, new[] { "ABCDEFGH", "Prefix Too Long!" }, new[] { "CP7", "Doesn't exist!" } })
            {
                efb.Type("txtPointName", name[0]);
                Assert.Equal(new[] { "", "MSG> " + name[1] }, new[] { efb.Text("txtPointName"), efb.Bar() });
            }
            efb.Type("txtPointName", "CP");
            efb.Type("txtInstrument", "5");
            // The axis test still pending from the calibration blocks the setup save.
            efb.Keys("0");
            Assert.Equal("MSG> Do Axis Test!", efb.Bar());
        }
    }

    [Fact]
    public void HvdRefusesValuesOutOfRangeAndFieldsItsModeLacks()
    {
        using (Efb efb = OnHvdFromCP1())
        {
            efb.Type("txtPointName", "P");
            // 360 degrees, a distance of 1000000 and a target of 150 each fall outside their
            // ranges and are cleared.
            foreach (string[] entry in new[] { new[] { "txtHorizontal", "360 0 0", "ERROR Horz. Deg." },
                new[] { "txtDistance", "1000000", "Distance Too Big" }, new[] { "txtTarget", "150", "Range -30 to 100" } })
            {
                efb.Type(entry[0], entry[1]);
                Assert.Equal(new[] { "", "MSG> " + entry[2] }, new[] { efb.Text(entry[0]), efb.Bar() });
            }
            // M switches the mode to HD, which accepts only a horizontal distance.
            efb.Keys("M");
            efb.Type("txtDistance", "100 S");
            Assert.Equal(new[] { "HD", "MSG> H distance only!" }, new[] { efb.Text("cboMode"), efb.Bar() });
            // MM moves the mode on to H. There E and D are refused, and a save asks for the
            // missing H.
            efb.Keys("MME");
            Assert.Equal(new[] { "H", "MSG> Wrong mode!" }, new[] { efb.Text("cboMode"), efb.Bar() });
            efb.Keys("D");
            Assert.Equal("MSG> Can't Modify D:", efb.Bar());
            efb.Type("txtTarget", "5");
            efb.Keys("0");
            Assert.Equal("MSG> Missing H", efb.Bar());
        }
    }
}
