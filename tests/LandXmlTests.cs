using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

/// <summary>
/// File > Export, Import and Merge LandXML of a project imported from sample.obs and sample.ctl.
/// </summary>
public class LandXmlTests
{
    /// <summary>A new project with sample.obs (and sample.ctl when asked) imported.</summary>
    private static Efb ImportedSample(bool with_ctl)
    {
        Efb efb = new Efb();
        efb.NewProject();
        efb.Answer(Efb.Sample("sample.obs")).Menu("MNU_OPEN_OBS");
        if (with_ctl) efb.Answer(Efb.Sample("sample.ctl")).Menu("MNU_OPEN_CTL");
        return efb;
    }

    /// <summary>Runs an export menu item into a new file and returns the file's lines.</summary>
    private static string[] Export(Efb efb, string item, string file_name)
    {
        string path = Path.Combine(Efb.TempDir(), file_name);
        efb.Answer(path).Menu(item);
        return File.ReadAllLines(path);
    }

    /// <summary>The LandXML export of the sample project, saved in a fresh folder.</summary>
    private static string ExportedSample()
    {
        using (Efb efb = ImportedSample(true))
        {
            string path = Path.Combine(Efb.TempDir(), "sample.xml");
            efb.Answer(path).Menu("MNU_SAVEAS_LANDXML");
            Assert.Empty(efb.Messages);
            return path;
        }
    }

    private static XmlNodeList Nodes(XmlDocument doc, string xpath)
    {
        XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
        ns.AddNamespace("lx", "http://www.landxml.org/schema/LandXML-1.2");
        return doc.SelectNodes(xpath, ns);
    }

    [Fact]
    public void ExportWritesTheSampleProjectAsLandXml12()
    {
        XmlDocument doc = new XmlDocument();
        doc.Load(ExportedSample());

        Assert.Equal("1.2", doc.DocumentElement.GetAttribute("version"));
        Assert.Equal(1, Nodes(doc, "/lx:LandXML/lx:Units/lx:Imperial").Count);
        Assert.Equal("SR45 SEGMENT A", ((XmlElement)Nodes(doc, "/lx:LandXML/lx:Project")[0]).GetAttribute("name"));
        Assert.Equal("EFB Ver3.1", ((XmlElement)Nodes(doc, "/lx:LandXML/lx:Application")[0]).GetAttribute("name"));
        // The taping calibration and the sample's calibration, with its axis and level tests.
        Assert.Equal(2, Nodes(doc, "/lx:LandXML/lx:Survey[@date][@startTime]").Count);
        Assert.Equal(3, Nodes(doc, "//lx:Survey/lx:ControlChecks/lx:RawObservation").Count);
        XmlNodeList readings = Nodes(doc, "//lx:Survey/lx:InstrumentSetup[@id][@stationName='CP1']/lx:RawObservation[@timeStamp]");
        Assert.Equal(6, readings.Count);
        // The first CP2 reading is HVD, the P2 reading SOR.
        XmlElement hvd = (XmlElement)readings[0];
        Assert.Equal("90.00100", hvd.GetAttribute("zenithAngle"));
        Assert.Equal("412.345", hvd.GetAttribute("slopeDistance"));
        Assert.Equal("true", hvd.GetAttribute("directFace"));
        Assert.Equal(new[] { "station", "offset", "upperHair", "middleHair", "lowerHair" },
            Nodes(doc, "//lx:RawObservation[lx:TargetPoint/@name='P2']/lx:Feature/lx:Property/@label").Cast<XmlNode>().Select(a => a.Value).Skip(1));
        Assert.Equal(1, Nodes(doc, "/lx:LandXML/lx:PlanFeatures/lx:PlanFeature[@name='CL1']").Count);
        Assert.Equal(new[] { "CP1", "CP2", "BM1" },
            Nodes(doc, "/lx:LandXML/lx:CgPoints/lx:CgPoint/@name").Cast<XmlNode>().Select(a => a.Value));
        // The sample's control points are on NAD83, whose ellipsoid is GRS80.
        Assert.Equal("GRS80", ((XmlElement)Nodes(doc, "/lx:LandXML/lx:CoordinateSystem[@horizontalDatum='NAD83']")[0]).GetAttribute("ellipsoidName"));
    }

    /// <summary>
    /// The OBS and CTL exports of the source and of its LandXML import agree. The export does not
    /// carry the calibration's weather code, the control file's own project name (the LandXML
    /// project name is the segment's) nor the control points' target (G 03), so those are left
    /// out of the comparison.
    /// </summary>
    [Fact]
    public void ImportGivesBackTheProjectOfTheExport()
    {
        string xml = ExportedSample();
        string[] obs, ctl;
        using (Efb efb = ImportedSample(true))
        {
            obs = Export(efb, "MNU_SAVEAS_OBS", "source.obs");
            ctl = Export(efb, "MNU_SAVEAS_CTL", "source.ctl");
        }
        using (Efb efb = new Efb())
        {
            efb.NewProject();
            efb.Answer(xml).Menu("MNU_OPEN_LANDXML");
            Assert.Empty(efb.Messages);
            Assert.Equal(obs.Select(WithoutWeatherCode), Export(efb, "MNU_SAVEAS_OBS", "import.obs").Select(WithoutWeatherCode));
            Assert.Equal(ctl.Where(CarriedCtlLine), Export(efb, "MNU_SAVEAS_CTL", "import.ctl").Where(CarriedCtlLine));
        }
    }

    private static string WithoutWeatherCode(string line)
    {
        return line.StartsWith("C 00") ? line.Remove(32, 6).Insert(32, "      ") : line;
    }

    private static bool CarriedCtlLine(string line)
    {
        return !line.StartsWith("G 00") && !line.StartsWith("G 03");
    }

    /// <summary>
    /// A file that is not XML, or XML that is not LandXML, is refused with a message, and so is an
    /// export that can't be written; the window works again after each.
    /// </summary>
    [Fact]
    public void FilesThatCantBeReadOrWrittenAreToldAndLeaveTheWindowWorking()
    {
        string settings = Path.Combine(Efb.TempDir(), "settings.xml");
        File.Copy(Path.Combine(Path.GetDirectoryName(typeof(Efb).Assembly.Location), "EFB_Settings.xml"), settings);
        string folder = Path.Combine(Efb.TempDir(), "folder.xml");
        Directory.CreateDirectory(folder);
        using (Efb efb = ImportedSample(false))
        {
            efb.Answer(Efb.Sample("sample.obs")).Menu("MNU_OPEN_LANDXML");
            Assert.True(efb.Form.Enabled);
            efb.Answer(settings).Menu("MNU_OPEN_LANDXML");
            Assert.True(efb.Form.Enabled);
            efb.Answer(folder).Menu("MNU_SAVEAS_LANDXML");
            Assert.True(efb.Form.Enabled);
            Assert.Equal(3, efb.Messages.Count);
            Assert.StartsWith("Data at the root level is invalid", efb.Messages[0]);
            Assert.Equal("Not a LandXML file: the root element is EFBMetaData.", efb.Messages[1]);
        }
    }

    /// <summary>
    /// Merging adds the file's calibration with its setup and the control points to the open
    /// project; values the project already holds (the CP1 comment, the control file's name) stay.
    /// </summary>
    [Fact]
    public void MergeAddsSetupsAndPoints()
    {
        string xml = ExportedSample();
        using (Efb efb = ImportedSample(false))
        {
            efb.Answer(xml).Menu("MNU_IMPORT_LANDXML");
            Assert.Empty(efb.Messages);
            string[] obs = Export(efb, "MNU_SAVEAS_OBS", "merged.obs");
            Assert.Equal(2, obs.Count(l => l.StartsWith("S 00 CP1")));
            Assert.Equal(2, obs.Count(l => l.StartsWith("O 07")));
            Assert.Equal(2, obs.Count(l => l.StartsWith("S 99 IRON ROD FOUND")));
            string[] ctl = Export(efb, "MNU_SAVEAS_CTL", "merged.ctl");
            Assert.StartsWith("G 00 Untitled", ctl[0]);
            Assert.Equal(3, ctl.Count(l => l.StartsWith("G 01")));
        }
    }
}
