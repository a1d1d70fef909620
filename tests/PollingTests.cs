/*
 * Tests key 9 on the HVD and axis test screens against a Python instrument script. The script runs
 * on a port path inside a temporary folder that belongs to each test. NewProject writes that port
 * and a timeout into the Polling node of the settings before opening a new project in the folder.
 * Poll presses 9 and pumps Windows Forms messages until the screen's Polling field reads null.
 * Dispose kills the script and deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Xunit;

/// <summary>
/// Key 9 on the HVD observation and axis test screens, with the instrument stand-in
/// (stubs/instrument/instrument.py) on a pseudo-terminal named in the settings' Polling node.
/// </summary>
public class PollingTests : IDisposable
{
    /// <summary>
    /// A new GUID in the folder name keeps the port and database of one test apart from any other.
    /// </summary>
    private readonly string dir = Path.Combine(Path.GetTempPath(), "efb-polling-" + Guid.NewGuid().ToString("N"));
    private Process instrument;

    public PollingTests()
    {
        Directory.CreateDirectory(dir);
    }

    public void Dispose()
    {
        // This is null when a test started no script, as in the no-port test.
        if (instrument != null)
        {
            instrument.Kill();
            instrument.WaitForExit();
        }
        Directory.Delete(dir, true);
    }

    /// <summary>Starts the stand-in on a port of this test's own; no measurement = it never answers.</summary>
    private string StartInstrument(params string[] measurement)
    {
        string port = Path.Combine(dir, "ts");
        string script = AppDomain.CurrentDomain.BaseDirectory;
        while (!File.Exists(Path.Combine(script, "stubs/instrument/instrument.py"))) script = Path.GetDirectoryName(script.TrimEnd('/'));
        instrument = Process.Start("python3", "\"" + Path.Combine(script, "stubs/instrument/instrument.py") + "\" \"" + port + "\" " + string.Join(" ", measurement));
        // Waits up to 100 × 50 ms for the script to create the port, then returns the path whether
        // or not it appeared.
        for (int i = 0; i < 100 && !File.Exists(port); i++) Thread.Sleep(50);
        return port;
    }

    /// <summary>A new project whose settings name the stand-in's port, opened on the switchboard's Data tab.</summary>
    private Efb NewProject(string port)
    {
        Efb efb = new Efb();
        XmlElement polling = (XmlElement)efb.App.Settings_XML.SelectSingleNode("/EFBMetaData/Polling");
        polling.SetAttribute("port", port);
        polling.SetAttribute("timeout", "500");
        // Answer supplies the database path that MNU_FILE_NEW asks for.
        efb.Answer(Path.Combine(dir, "poll.sdf")).Menu("MNU_FILE_NEW");
        efb.Keys("D");
        return efb;
    }

    /// <summary>Presses 9 and waits, pumping messages, until the screen's poll has finished.</summary>
    private static void Poll(Efb efb)
    {
        efb.Keys("9");
        // Allows up to 200 rounds of 20 ms. DoEvents lets the poll's result reach the form while
        // the test thread waits.
        for (int i = 0; i < 200 && Efb.Field(efb.Form.CurrentMobileControl, "Polling") != null; i++)
        {
            Thread.Sleep(20);
            Application.DoEvents();
        }
    }

    /// <summary>Saves a calibration and a setup on CP, then opens the HVD screen on the next P point.</summary>
    private static void OpenHvd(Efb efb)
    {
        efb.Keys("2B0\r4");
        efb.Type("txtPointName", "CP");
        efb.Type("txtInstrument", "5");
        efb.Keys("0\r5");
        efb.Type("txtPointName", "P");
        efb.Type("txtTarget", "5");
    }

    [Fact]
    public void HvdKey9ShowsTheMeasurementAndSaveStoresIt()
    {
        using (Efb efb = NewProject(StartInstrument("123.4506", "90.0010", "100.123")))
        {
            OpenHvd(efb);
            Poll(efb);
            // The script values 123.4506 and 90.0010 appear as 123 45 6 and 90 0 10, and the
            // distance is marked S.
            Assert.Equal(new[] { "123 45 6", "90 0 10", "100.123 S" }, new[] { efb.Text("txtHorizontal"), efb.Text("txtZenith"), efb.Text("txtDistance") });

            efb.Keys("0");
            // Reads the saved row back with the data layer's typed getters, then closes the
            // reader.
            System.Data.SqlServerCe.SqlCeDataReader reading = efb.App.Data.ObservationReadings.CreatePrimaryDataReader(efb.App.ActiveReadingID);
            Assert.True(efb.App.Data.Read(reading));
            Assert.Equal(123, efb.App.Data.ObservationReadings.GetInt32(reading, "HorizDeg"));
            Assert.Equal(10.0, efb.App.Data.ObservationReadings.GetDouble(reading, "VertSec"));
            Assert.Equal(100.123, efb.App.Data.ObservationReadings.GetDouble(reading, "Distance"));
            efb.App.Data.CloseAndDispose(reading);
        }
    }

    [Fact]
    public void AxisTestKey9ShowsHAndVAndTheFaceFollowsV()
    {
        using (Efb efb = NewProject(StartInstrument("123.4506", "269.5950", "100.123")))
        {
            // AA leaves the axis test pending, so saving the calibration lands on AxisTest.
            efb.Keys("2BAA0");
            Assert.Equal("AxisTest", efb.Form.CurrentMobileControlName);
            Poll(efb);
            // A vertical of 269 59 50 makes the face read R.
            Assert.Equal(new[] { "123 45 6", "269 59 50", "R" }, new[] { efb.Text("txtHorizontal"), efb.Text("txtVertical"), efb.Text("txtTelescopeFace") });
        }
    }

    [Fact]
    public void SilentInstrumentTimesOutAndASecond9PollsAgain()
    {
        using (Efb efb = NewProject(StartInstrument()))
        {
            OpenHvd(efb);
            Poll(efb);
            // A script given no measurement never answers, so the poll ends with this message. The
            // second poll shows that a timed-out poll does not block the next one, and the
            // horizontal stays empty.
            Assert.Equal("MSG> Gun Not Responding", efb.Text("txtMessageBar"));
            Poll(efb);
            Assert.Equal("MSG> Gun Not Responding", efb.Text("txtMessageBar"));
            Assert.Equal("", efb.Text("txtHorizontal"));
        }
    }

    [Fact]
    public void PollingLogGetsTheSentAndReceivedLines()
    {
        using (Efb efb = NewProject(StartInstrument("123.4506", "90.0010", "100.123")))
        {
            // The menu item switches on the polling log kept in Polling_Log_XML.
            efb.Menu("MNU_FILE_POLLINGLOG");
            OpenHvd(efb);
            Poll(efb);
            string log = efb.App.Polling_Log_XML.OuterXml;
            // The log records the request line sent and the reply words received.
            Assert.Contains("Sent=GET/M/WI21/WI22/WI31/WI32", log);
            Assert.Contains("Received=21.324+12345060 22.324+09000100 31..01+00100123 32..01+00100123", log);
        }
    }

    [Fact]
    public void HdModeInAMetricProjectShowsHorizontalMetresAndTheFaceFromV()
    {
        using (Efb efb = NewProject(StartInstrument("123.4506", "280.0000", "100.123")))
        {
            // 1U0 sets the units to METRIC and saves the header; \r returns to the switchboard.
            efb.Keys("1U0\r");
            Assert.Equal("METRIC", efb.App.Project_Units);
            OpenHvd(efb);
            efb.Keys("M");
            Assert.Equal("HD", efb.Text("cboMode"));
            Poll(efb);
            // In HD mode the zenith box stays empty and the distance is shown as horizontal,
            // marked H. The face still follows the vertical of 280.
            Assert.Equal(new[] { "123 45 6", "", "30.054 H", "R" }, new[] { efb.Text("txtHorizontal"), efb.Text("txtZenith"), efb.Text("txtDistance"), efb.Text("cboTelescopeFace") });
        }
    }

    [Fact]
    public void NoPortOrNoDeviceRefusesAtOnceAndLeavesTheGunFree()
    {
        // The port names a file that is never created, so 9 fails at once with a port error.
        using (Efb efb = NewProject(Path.Combine(dir, "none")))
        {
            OpenHvd(efb);
            efb.Keys("9");
            Assert.StartsWith("MSG> Gun Port Error: ", efb.Text("txtMessageBar"));
            // With the Polling node removed, 9 reports that no port is set.
            efb.App.Settings_XML.DocumentElement.RemoveChild(efb.App.Settings_XML.SelectSingleNode("/EFBMetaData/Polling"));
            efb.Keys("9");
            Assert.Equal("MSG> No Gun Port Set!", efb.Text("txtMessageBar"));
        }
    }
}
