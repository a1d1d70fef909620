/*
 * Drives File > New, Open, Save As and Seed New Segment, remarks and the polling log through an
 * Efb object. It then checks results in the files themselves or through DataTableAccess. Query
 * opens its own connection to a project file, so it sees what has been written there.
 * SqlCeResultSet writes Insert and Update to the table at once, so rows written through result
 * sets are visible to Query and to other readers right away. AddPoints and Names let the
 * data-layer tests insert PointList rows and print a reader's rows with their IDs.
 */
using System;
using System.Data.SqlServerCe;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using _Common.Survey.ApplicationData;
using Xunit;

/// <summary>
/// Projects: File > New, Open, Save As and Seed New Segment, a remark of a new project and the
/// polling log, each driven through the main form; then the data layer rules they rest on.
/// </summary>
public class DataLayerTests
{
    /// <summary>The first value of a query on a project file, read apart from the program.</summary>
    private static string Query(string path, string sql)
    {
        using (SqlCeConnection connection = new SqlCeConnection("Data Source=" + path))
        {
            connection.Open();
            SqlCeDataReader reader = new SqlCeCommand(sql, connection).ExecuteReader();
            reader.Read();
            return reader.GetString(0);
        }
    }

    /// <summary>Types a remark on the Data tab's Remarks screen and saves it.</summary>
    private static void Remark(Efb efb, string text)
    {
        efb.Keys("D7");
        efb.Type("txtRemarks", text);
        efb.Keys("0\r");
    }

    [Fact]
    public void FileNewMakesAProjectWhoseSwitchboardKeysOpenScreens()
    {
        using (Efb efb = new Efb())
        {
            string path = Path.Combine(Efb.TempDir(), "JOB");
            // The answered path has no extension: the project is stored with ".sdf" added, and the
            // form's title shows only the file name.
            efb.Answer(path).Keys("FN");
            Assert.Equal(path + ".sdf", efb.Form.EFB_Filepath);
            Assert.Equal("JOB.sdf", efb.Form.Text);

            efb.Keys("D1");
            Assert.Equal("SegmentHeader", efb.Form.CurrentMobileControlName);
            Assert.Equal("Untitled", efb.Text("txtSegmentName"));
            Assert.Empty(efb.Messages);
        }
    }

    [Fact]
    public void FileOpenOpensAProjectAndRefusesAFileThatIsNoneLeavingTheOpenOne()
    {
        using (Efb efb = new Efb())
        {
            string first = efb.NewProject();
            string second = efb.NewProject();
            Remark(efb, "second project");
            string notes = Path.Combine(Efb.TempDir(), "NOTES.sdf");
            // A text file with an .sdf name is refused with this exact message, and the second
            // project stays open, with its remark still readable.
            File.WriteAllText(notes, "not a database");

            efb.Answer(notes).Keys("FO");
            Assert.Equal(new[] { "Selected file is not a valid EFB database." }, efb.Messages);
            Assert.Equal(second, efb.Form.EFB_Filepath);
            Assert.True(efb.App.Data.Read(efb.App.Data.Remarks.CreatePrimaryDataReader()));

            // Opening the first project switches to it. It has no remarks, and its segment is
            // still Untitled.
            efb.Answer(first).Keys("O");
            Assert.Equal(first, efb.Form.EFB_Filepath);
            Assert.False(efb.App.Data.Read(efb.App.Data.Remarks.CreatePrimaryDataReader()));
            efb.Keys("D1");
            Assert.Equal("Untitled", efb.Text("txtSegmentName"));
            Assert.Single(efb.Messages);
        }
    }

    [Fact]
    public void SaveAsMovesTheProjectToTheCopyAndLeavesTheOldFileAsItWas()
    {
        using (Efb efb = new Efb())
        {
            string old_path = efb.NewProject();
            string new_path = Path.Combine(Efb.TempDir(), "COPY.sdf");

            efb.Answer(new_path).Keys("FS");
            Assert.Equal(new_path, efb.Form.EFB_Filepath);
            Assert.Equal("COPY.sdf", efb.Form.Text);

            // The remark is written to the copy only, and the old file still has no remarks.
            Remark(efb, "after the copy");
            Assert.Equal("1", Query(new_path, "SELECT COUNT(*) FROM Remarks"));
            Assert.Equal("0", Query(old_path, "SELECT COUNT(*) FROM Remarks"));
            Assert.Empty(efb.Messages);
        }
    }

    [Fact]
    public void SeedNewSegmentKeepsTheSegmentAndItsUnitsAndStartsTheRestAfresh()
    {
        using (Efb efb = new Efb())
        {
            string old_path = efb.NewProject();
            // These keys edit the segment screens before the seed; afterward the seeded Segments
            // row shows METRIC.
            efb.Keys("D1U0\r2B0\r");
            Remark(efb, "old segment");
            string seed = Path.Combine(Efb.TempDir(), "SEED.sdf");

            efb.Answer(seed).Menu("MNU_FILE_SEED");
            Assert.Equal(seed, efb.Form.EFB_Filepath);
            // The seed keeps one segment, with its name and units, and starts with no remarks.
            Assert.Equal("1 Untitled METRIC", Query(seed, "SELECT COUNT(*) || ' ' || ProjectName || ' ' || Units FROM Segments"));
            Assert.Equal("0", Query(seed, "SELECT COUNT(*) FROM Remarks"));
            // The seed's Calibrations table yields just the taping calibration's ID, "3", while
            // the old file still has 2 calibrations and its 1 remark.
            Assert.Equal(efb.App.TapingCalibrationID, Query(seed, "SELECT group_concat(ID) FROM Calibrations"));
            Assert.Equal("3", efb.App.TapingCalibrationID);
            Assert.Equal("Untitled", Query(seed, "SELECT group_concat(ProjectName) FROM ControlPointFiles"));
            Assert.Equal("2 1", Query(old_path, "SELECT (SELECT COUNT(*) FROM Calibrations) || ' ' || COUNT(*) FROM Remarks"));
            Assert.Empty(efb.Messages);
        }
    }

    [Fact]
    public void RemarkOfANewProjectReferencesItsSegment()
    {
        using (Efb efb = new Efb())
        {
            string path = efb.NewProject();
            Remark(efb, "gate locked");
            // XRef_ID is the Segments TableID followed by the active segment's ID.
            Assert.Equal(efb.App.Data.Segments.TableID + efb.App.ActiveSegmentID,
                Query(path, "SELECT XRef_ID FROM Remarks WHERE Comment = 'gate locked'"));
            Assert.Empty(efb.Messages);
        }
    }

    [Fact]
    public void PollingLogTakesPollingEntriesOnlyWhileItIsOn()
    {
        using (Efb efb = new Efb())
        {
            efb.NewProject();
            // An entry added before MNU_FILE_POLLINGLOG turns the log on is dropped. Only the
            // later entry is written, typed "Polling" with text "Received=" plus the value.
            efb.App.PollingLog_AddReceiveLog("Stand-in", "ObservePoint", "Read", "while off");
            efb.Menu("MNU_FILE_POLLINGLOG");
            efb.App.PollingLog_AddReceiveLog("Stand-in", "ObservePoint", "Read", "while on");

            XmlDocument log = new XmlDocument();
            log.Load(efb.App.Polling_Log_Path);
            XmlNodeList entries = log.SelectNodes("/PollingLog/LogEntries/*");
            Assert.Single(entries);
            Assert.Equal("Received=while on", entries[0].InnerText);
            Assert.Equal("Polling", entries[0].Attributes["type"].Value);
        }
    }

    /// <summary>Inserts PointList rows named prefix + number through one result set.</summary>
    private static void AddPoints(DataTableAccess points, params string[] names)
    {
        // Each Insert writes its row at once and positions the result set on it. IDs therefore
        // follow the order of the names, starting at 1 in a new project.
        SqlCeResultSet rs = points.CreatePrimaryResultSet();
        foreach (string name in names)
        {
            SqlCeUpdatableRecord record = rs.CreateRecord();
            points.SetString(record, "PointName", name);
            points.SetString(record, "Prefix", name.Substring(0, 1));
            // Suffix takes the text after the first character, so "P10" has prefix "P" and suffix
            // "10".
            points.SetInteger(record, "Suffix", name.Substring(1));
            rs.Insert(record, DbInsertOptions.PositionOnInsertedRow);
        }
    }

    /// <summary>The rows of a PointList reader as "name/ID name/ID ...".</summary>
    private static string Names(Efb efb, SqlCeDataReader reader)
    {
        string names = "";
        while (efb.App.Data.Read(reader))
        {
            names += efb.App.Data.PointList.GetString(reader, "PointName") + "/" + efb.App.Data.PointList.GetString(reader, "ID") + " ";
        }
        return names.Trim();
    }

    [Fact]
    public void IndexReadersRunInKeyOrderThenInsertionOrderAndRangesIncludeBothEnds()
    {
        using (Efb efb = new Efb())
        {
            efb.NewProject();
            DataTableAccess points = efb.App.Data.PointList;
            // The IDs come out as P10/1, Q1/2, P5/3, P7/4 and P5/5.
            AddPoints(points, "P10", "Q1", "P5", "P7", "P5");

            // The range includes both ends and orders by numeric suffix (5 < 7 < 10, not text
            // order where "10" precedes "5"). Equal keys follow ID order, and Q1 is outside the
            // range.
            Assert.Equal("P5/3 P5/5 P7/4 P10/1", Names(efb, points.CreateDataReader("IDX_PrefixAndSuffix", new object[] { "P", 5 }, new object[] { "P", 10 })));
            // The suffix given as the string "5" matches the rows stored with 5.
            Assert.Equal("P5/3 P5/5", Names(efb, points.CreateDataReader("IDX_PrefixAndSuffix", new object[] { "P", "5" })));
            // All P rows share the one key, so they come in insertion order.
            Assert.Equal("P10/1 P5/3 P7/4 P5/5", Names(efb, points.CreateDataReader("IDX_Prefix", new object[] { "P" })));
        }
    }

    [Fact]
    public void AReaderStaysUsableWhileItsRowsAreRewrittenAndOtherReadersAreLeftOpen()
    {
        using (Efb efb = new Efb())
        {
            efb.NewProject();
            DataTableAccess points = efb.App.Data.PointList;
            AddPoints(points, "P1", "P2", "P3");

            SqlCeDataReader reader = points.CreatePrimaryDataReader();
            while (efb.App.Data.Read(reader))
            {
                // A second result set rewrites each row by ID while the outer reader is still
                // reading. The reader keeps its own rows, so the loop visits all three rows.
                SqlCeResultSet row = points.CreatePrimaryResultSet(points.GetString(reader, "ID"));
                Assert.True(efb.App.Data.Read(row));
                points.SetString(row, "PointName", "Q" + points.GetString(reader, "Suffix"));
                row.Update();
                // A Segments reader is opened on each pass and left open, and reading still works.
                Assert.True(efb.App.Data.Read(efb.App.Data.Segments.CreatePrimaryDataReader()));
            }
            efb.App.Data.CloseAndDispose(reader);
            // Closing the same reader twice raises nothing.
            efb.App.Data.CloseAndDispose(reader);

            Assert.Equal("Q1/1 Q2/2 Q3/3", Names(efb, points.CreatePrimaryDataReader()));
        }
    }

    [Fact]
    public void BlankValuesAreStoredAsNullAndReadBackAsTheCallersDefaults()
    {
        using (Efb efb = new Efb())
        {
            string path = efb.NewProject();
            DataTableAccess readings = efb.App.Data.ObservationReadings;
            SqlCeResultSet rs = readings.CreatePrimaryResultSet();
            SqlCeUpdatableRecord record = rs.CreateRecord();
            readings.SetString(record, "Type", "");
            readings.SetInteger(record, "HorizDeg", "");
            // Whitespace counts as blank, like "", so all four columns are stored as NULL.
            readings.SetDouble(record, "Distance", "  ");
            readings.SetDateTime(record, "TimeStamp", "");
            rs.Insert(record, DbInsertOptions.PositionOnInsertedRow);

            Assert.Equal("1", Query(path, "SELECT COUNT(*) FROM ObservationReadings WHERE Type IS NULL AND HorizDeg IS NULL AND Distance IS NULL AND TimeStamp IS NULL"));
            // The result set is still positioned on the inserted row, so values are read without a
            // Read call. Each null comes back as the default the caller passes, or as "", false or
            // DateTime.MinValue.
            Assert.Equal("", readings.GetString(rs, "Type"));
            Assert.Equal(999, readings.GetInt32(rs, "HorizDeg", 999));
            Assert.Equal(-1d, readings.GetDouble(rs, "Distance", -1d));
            Assert.False(readings.GetBoolean(rs, "Deleted"));
            Assert.Equal(DateTime.MinValue, readings.GetDateTime(rs, "TimeStamp"));
        }
    }
}
