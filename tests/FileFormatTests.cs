/*
 * Runs the OBS and CTL/XYZ import, merge and export jobs on a new project through Efb, then checks
 * the outcome by querying the project's SQL Server CE tables or by comparing the written files
 * with the samples. Each test opens its own Efb in a using block and calls NewProject before the
 * first menu item, and hands a file path to Answer before running each menu item by name. Query
 * flattens a result set into one string so that a whole table is compared in one Assert.Equal.
 * WriteLines builds altered copies of the sample files for a job to read.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>
/// File > Import, Merge and Export of OBS files (observations and chains) and CTL/XYZ files
/// (control points), driven through the main form's menu.
/// </summary>
public class FileFormatTests
{
    #region Jobs

    [Fact]
    public void ImportObsReadsSegmentCalibrationSetupReadingsChainAndRemarks()
    {
        using (Efb efb = new Efb())
        {
            efb.NewProject();
            efb.Answer(Efb.Sample("sample.obs")).Menu("MNU_OPEN_OBS");

            Assert.Empty(efb.Messages);
            // Query joins columns with '|' and rows with ';', so each expected string is the whole
            // table in row order.
            Assert.Equal("SR45 SEGMENT A|ENGLISH|SAMPLE SEGMENT FOR TESTING", Query(efb, "SELECT ProjectName, Units, Remarks FROM Segments"));
            // The leading space of the comment is part of the stored value, and the Make IS NOT
            // NULL filter leaves calibration rows without a make out of the result.
            Assert.Equal(" CALIBRATION COMMENT|GENERIC|5|3|100", Query(efb, "SELECT Comment, Make, EDMError, EDMppm, StadiaFactor FROM Calibrations WHERE Make IS NOT NULL"));
            Assert.Equal("D|0|5|90|10;R|180|15|269|56", Query(efb, "SELECT TelescopeOrient, HorizDeg, HorizSec, VertDeg, VertSec FROM AxisTests"));
            Assert.Equal("5.42|2.68|5.42|2.65", Query(efb, "SELECT Setup1RodA, Setup1RodB, Setup2RodA, Setup2RodB FROM LevelTests"));
            Assert.Equal("CP1|5.25", Query(efb, "SELECT p.PointName, s.InstrumentHeight FROM Setups s JOIN PointList p ON p.ID = s.Point_ID"));
            // Empty fields between bars are NULL columns, which Convert.ToString turns into empty
            // strings; the P2 SOR row, for example, has no Distance but does have a Station,
            // Offset and MiddleHair.
            Assert.Equal("CP2|HVD|412.345|||;CP2|HVD|412.347|||;P1|HVD|125.5|||;P2|SOR||1234.5|-12.3|4.11;P3|SO||1284.5|15.75|;P4|R||||2.75",
                Query(efb, "SELECT p.PointName, r.Type, r.Distance, r.Station, r.Offset, r.MiddleHair FROM ObservationReadings r " +
                           "JOIN Observations o ON o.ID = r.Observation_ID JOIN PointList p ON p.ID = o.Point_ID ORDER BY r.ID"));
            Assert.Equal("CL1|1200|P1-3|P1,P2,P3| EDGE OF PAVEMENT LEFT", Query(efb, "SELECT Name, Station, ShorthandList, ExpandedList, Comment FROM Chains"));
            Assert.Equal("IRON ROD FOUND;EDGE AT DRIVEWAY", Query(efb, "SELECT Comment FROM PointList WHERE Comment IS NOT NULL ORDER BY ID"));

            // The OD99 line before any reading belongs to the CP2 observation, the R 00/R 99 pair
            // to its second reading.
            string obs = efb.App.Data.Observations.TableID + Query(efb, "SELECT MIN(ID) FROM Observations");
            // The expected XRef_ID values are each row's ID prefixed by its table's TableID, the
            // same form the Remarks table stores.
            string reading = efb.App.Data.ObservationReadings.TableID + Query(efb, "SELECT ID FROM ObservationReadings WHERE Distance = 412.347");
            Assert.Equal("BACKSIGHT CHECKED|" + obs + ";" + " SECOND FACE TAKEN IN WIND|" + reading,
                Query(efb, "SELECT Comment, XRef_ID FROM Remarks ORDER BY ID"));
        }
    }

    [Fact]
    public void MergeObsAddsTheSecondFilesCalibrationSetupsAndReadings()
    {
        using (Efb efb = new Efb())
        {
            efb.NewProject();
            efb.Answer(Efb.Sample("sample.obs")).Menu("MNU_OPEN_OBS");
            // Both replacement strings are 16 characters wide, the same width as the text they
            // replace, so every fixed column of the copied lines stays in place. Keeping only the
            // first 20 lines means the second file holds just part of the sample's readings.
            string second = WriteLines(File.ReadAllLines(Efb.Sample("sample.obs")).Take(20)
                .Select(l => l.Replace("SR45 SEGMENT A  ", "OTHER NAME      ").Replace("06/03/24", "06/04/24")));

            efb.Answer(second).Menu("MNU_IMPORT_OBS");

            Assert.Empty(efb.Messages);
            // The merge leaves the segment's project name as the first file gave it.
            Assert.Equal("SR45 SEGMENT A", Query(efb, "SELECT ProjectName FROM Segments"));
            Assert.Equal("2", Query(efb, "SELECT COUNT(*) FROM Calibrations WHERE Make = 'GENERIC'"));
            Assert.Equal("4", Query(efb, "SELECT COUNT(*) FROM AxisTests"));
            Assert.Equal("5.25;5.25", Query(efb, "SELECT InstrumentHeight FROM Setups"));
            Assert.Equal("9", Query(efb, "SELECT COUNT(*) FROM ObservationReadings"));
            Assert.Equal("CP1|2;CP2|2;P1|2;P2|1;P3|1;P4|1", Query(efb, "SELECT PointName, Count FROM PointList ORDER BY ID"));
        }
    }

    [Fact]
    public void ExportObsWritesBackTheImportedRecords()
    {
        using (Efb efb = new Efb())
        {
            efb.NewProject();
            string sample = Efb.Sample("sample.obs");
            efb.Answer(sample).Menu("MNU_OPEN_OBS");
            string export = Path.Combine(Efb.TempDir(), "OUT.obs");

            efb.Answer(export).Menu("MNU_SAVEAS_OBS");

            Assert.Empty(efb.Messages);
            // A round trip must give back the sample line for line, columns and order included.
            Assert.Equal(File.ReadAllLines(sample), File.ReadAllLines(export));
        }
    }

    [Fact]
    public void ImportCtlAndXyzReadPointsWithTheirRole()
    {
        using (Efb efb = new Efb())
        {
            efb.NewProject();
            efb.Answer(Efb.Sample("sample.ctl")).Menu("MNU_OPEN_CTL");

            Assert.Empty(efb.Messages);
            Assert.Equal("DEMO CONTROL|0901|NAD83|F|NAVD88", Query(efb, "SELECT ProjectName, StatePlaneCode, NAD, Units, NGVD FROM ControlPointFiles"));
            Assert.Equal("CP1|control point|IRON ROD WITH CAP|612345.123|1234567.89|45.12|0.01|0.02|CP2|45|30|20|2|G;" +
                         "CP2|control point||612745.5|1234967.25|44.87|0.01|0.02||||||;" +
                         "BM1|control point||612100|1234000|50||0.005||||||", ControlPoints(efb));

            // A new project is started so that the XYZ job meets no points left over from the CTL
            // job. The points it reads come back with the role "calculated" instead of "control
            // point".
            efb.NewProject();
            efb.Answer(WriteLines(File.ReadAllLines(Efb.Sample("sample.ctl")), ".xyz")).Menu("MNU_OPEN_XYZ");

            Assert.Empty(efb.Messages);
            Assert.Equal("CP1|calculated;CP2|calculated;BM1|calculated", Query(efb, "SELECT PointName, Role FROM PointList ORDER BY ID"));
        }
    }

    [Fact]
    public void MergeCtlAndXyzFillOnlyEmptyFieldsAndAddNewPoints()
    {
        using (Efb efb = new Efb())
        {
            efb.NewProject();
            string sample = Efb.Sample("sample.ctl");
            efb.Answer(sample).Menu("MNU_OPEN_CTL");
            // CP1 carries new coordinates and errors, BM1 carries all three errors, and CP9 is a
            // point that no earlier file holds.
            string xyz = WriteLines(new[]
            {
                "G 00 OTHER FILE",
                "G 01 CP1                       P G1 MON                      0902 27M29",
                "G 02        1.0000       2.0000     3.0000   0.5000   0.5000   0.5000",
                "G 01 BM1                       P G1 MON",
                "G 02        4.0000       5.0000     6.0000   0.0070   0.0080   0.0090",
                "G 01 CP9                       P G1 MON",
                "G 02        7.0000       8.0000     9.0000",
            }, ".xyz");

            // Merging the same CTL file a second time must neither duplicate its points nor change
            // them.
            efb.Answer(sample).Menu("MNU_IMPORT_CTL");
            efb.Answer(xyz).Menu("MNU_IMPORT_XYZ");

            Assert.Empty(efb.Messages);
            // The header of the XYZ file, OTHER FILE, does not replace the existing control-file
            // header.
            Assert.Equal("DEMO CONTROL|0901|NAD83|F|NAVD88", Query(efb, "SELECT ProjectName, StatePlaneCode, NAD, Units, NGVD FROM ControlPointFiles"));
            // Only empty fields are filled: CP1 keeps its coordinates, and BM1 gains ErrX 0.007
            // while keeping its ErrZ 0.005. CP9 is added with the role "calculated", its
            // coordinates 7, 8 and 9, and all its other fields empty.
            Assert.Equal("CP1|control point|IRON ROD WITH CAP|612345.123|1234567.89|45.12|0.01|0.02|CP2|45|30|20|2|G;" +
                         "CP2|control point||612745.5|1234967.25|44.87|0.01|0.02||||||;" +
                         "BM1|control point||612100|1234000|50|0.007|0.005||||||;" +
                         "CP9|calculated||7|8|9||||||||", ControlPoints(efb));
        }
    }

    [Fact]
    public void ExportCtlAndXyzWriteTheGRecordsOfEveryControlPoint()
    {
        using (Efb efb = new Efb())
        {
            efb.NewProject();
            string sample = Efb.Sample("sample.ctl");
            efb.Answer(sample).Menu("MNU_OPEN_CTL");
            string dir = Efb.TempDir();

            efb.Answer(Path.Combine(dir, "OUT.ctl")).Menu("MNU_SAVEAS_CTL");
            efb.Answer(Path.Combine(dir, "OUT.xyz")).Menu("MNU_SAVEAS_XYZ");

            Assert.Empty(efb.Messages);
            Assert.Equal(File.ReadAllLines(sample), File.ReadAllLines(Path.Combine(dir, "OUT.ctl")));
            // Saving as CTL also writes an OUT.ccc file with the same text beside OUT.ctl.
            Assert.Equal(File.ReadAllText(Path.Combine(dir, "OUT.ctl")), File.ReadAllText(Path.Combine(dir, "OUT.ccc")));
            // The XYZ export is byte-for-byte the same text as the CTL export.
            Assert.Equal(File.ReadAllText(Path.Combine(dir, "OUT.ctl")), File.ReadAllText(Path.Combine(dir, "OUT.xyz")));
        }
    }

    #endregion Jobs

    #region Reader and writer rules

    [Fact]
    public void ImportObsReportsTheLineOfABadColumn()
    {
        using (Efb efb = new Efb())
        {
            efb.NewProject();
            string[] sample = File.ReadAllLines(Efb.Sample("sample.obs"));
            // Turning " 72 " into " 7X " makes a numeric column of the third line unreadable.
            efb.Answer(WriteLines(new[] { sample[0], sample[1], sample[2].Replace(" 72 ", " 7X ") })).Menu("MNU_OPEN_OBS");

            // Single also proves that exactly one message was raised. The line number in it counts
            // from 1.
            Assert.EndsWith("Error in input file at line: 3", efb.Messages.Single());
        }
    }

    [Fact]
    public void RemarksOfTheSegmentAndOfASetupWithoutS01ComeBackOnExport()
    {
        using (Efb efb = new Efb())
        {
            efb.NewProject();
            string[] sample = File.ReadAllLines(Efb.Sample("sample.obs"));
            // H 00, H 99, a segment remark, C 00, then a setup whose S 01 line is missing.
            string obs = WriteLines(new[] { sample[0], sample[1], "R 00 08:16:00 06/03/24", "R 99 SEGMENT NOTE", sample[2], sample[8], sample[11], sample[13] });
            efb.Answer(obs).Menu("MNU_OPEN_OBS");
            string export = Path.Combine(Efb.TempDir(), "OUT.obs");

            efb.Answer(export).Menu("MNU_SAVEAS_OBS");

            // Trailing padding is trimmed so the checks below compare only the visible text.
            string[] lines = File.ReadAllLines(export).Select(l => l.TrimEnd()).ToArray();
            // The segment remark comes back right after the two H lines, that is, at indexes 2 and
            // 3.
            Assert.Equal(new[] { "R 00 08:16:00 06/03/24", "R 99 SEGMENT NOTE" }, lines.Skip(2).Take(2));
            // The export supplies an S 01 line for the setup, with a timestamp and a zero height,
            // and follows it with an RD00/RD99 remark that tells about the added record.
            Assert.Matches(@"^S 01 \d\d:\d\d:\d\d \d\d/\d\d/\d\d  0\.000$", lines[7]);
            Assert.StartsWith("RD00 ", lines[8]);
            Assert.Equal("RD99 ABOVE SD01 RECORD WAS ADDED FOR EFB 3 EXPORTING PURPOSES", lines[9]);
        }
    }

    #endregion Reader and writer rules

    #region Helpers

    /// <summary>Rows of a query on the open project, columns joined by '|', rows by ';'.</summary>
    private static string Query(Efb efb, string sql)
    {
        // The adapter runs the SQL on the application's own connection, which stays open for the
        // rest of the test. Only the first table of the DataSet is read.
        DataSet data = new DataSet();
        SqlCeDataAdapter adapter = new SqlCeDataAdapter(sql, efb.App.Data.Connection);
        adapter.Fill(data, "Rows");
        adapter.Dispose();
        return string.Join(";", data.Tables[0].Rows.Cast<DataRow>().Select(row =>
            string.Join("|", row.ItemArray.Select(value => Convert.ToString(value, CultureInfo.InvariantCulture)))));
    }

    private static string ControlPoints(Efb efb)
    {
        // Ordering by the ControlPoints ID keeps the rows in the order they were inserted, so
        // merged points come last.
        return Query(efb, "SELECT p.PointName, p.Role, p.Comment, c.X, c.Y, c.Z, c.ErrX, c.ErrZ, c.TargetName, c.HorizDeg, c.HorizMin, " +
                          "c.HorizSec, c.ErrHorizSec, c.AzimuthType FROM ControlPoints c JOIN PointList p ON p.ID = c.Point_ID ORDER BY c.ID");
    }

    /// <summary>Writes the lines to a new file in a fresh folder.</summary>
    private static string WriteLines(System.Collections.Generic.IEnumerable<string> lines, string extension = ".obs")
    {
        // The name is always IN plus the extension, so the folder from Efb.TempDir is what keeps
        // one call's file apart from another's.
        string path = Path.Combine(Efb.TempDir(), "IN" + extension);
        File.WriteAllLines(path, lines);
        return path;
    }

    #endregion Helpers
}
