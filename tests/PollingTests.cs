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
    private readonly string dir = Path.Combine(Path.GetTempPath(), "efb-polling-" + Guid.NewGuid().ToString("N"));
    private Process instrument;

    public PollingTests()
    {
        Directory.CreateDirectory(dir);
    }

    public void Dispose()
    {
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
        efb.Answer(Path.Combine(dir, "poll.sdf")).Menu("MNU_FILE_NEW");
        efb.Keys("D");
        return efb;
    }

    /// <summary>Presses 9 and waits, pumping messages, until the screen's poll has finished.</summary>
    private static void Poll(Efb efb)
    {
        efb.Keys("9");
        for (int i = 0; i < 200 && Efb.Field(efb.Form.CurrentMobileControl, "Polling") != null; i++)
        {
            Thread.Sleep(20);
            Application.DoEvents();
        }
    }

    private static string Text(Efb efb, string field)
    {
        return ((Control)Efb.Field(efb.Form.CurrentMobileControl, field)).Text;
    }

    [Fact]
    public void HvdKey9ShowsTheMeasurementAndSaveStoresIt()
    {
        using (Efb efb = NewProject(StartInstrument("123.4506", "90.0010", "100.123")))
        {
            efb.Keys("2B0\r4");
            efb.Type("txtPointName", "CP");
            efb.Type("txtInstrument", "5");
            efb.Keys("0\r5");
            efb.Type("txtPointName", "P");
            efb.Type("txtTarget", "5");
            Poll(efb);
            Assert.Equal(new[] { "123 45 6", "90 0 10", "100.123 S" }, new[] { Text(efb, "txtHorizontal"), Text(efb, "txtZenith"), Text(efb, "txtDistance") });

            efb.Keys("0");
            System.Data.SqlServerCe.SqlCeDataReader reading = efb.App.Data.ObservationReadings.CreatePrimaryDataReader(efb.App.ActiveReadingID);
            Assert.True(efb.App.Data.Read(reading));
            Assert.Equal(123, efb.App.Data.ObservationReadings.GetInt32(reading, "HorizDeg"));
            Assert.Equal(10.0, efb.App.Data.ObservationReadings.GetDouble(reading, "VertSec"));
            Assert.Equal(100.123, efb.App.Data.ObservationReadings.GetDouble(reading, "Distance"));
            efb.App.Data.CloseAndDispose(reading);
        }
    }
}
