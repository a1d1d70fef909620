using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

public class StartupTests
{
    [Fact]
    public void StartOpensTheSwitchboardOnItsFileTabWithNoErrorBox()
    {
        using (Efb efb = new Efb())
        {
            Assert.Empty(efb.Messages);
            Assert.Equal("Switchboard", efb.Form.CurrentMobileControlName);
            Assert.Equal("tabPageFile", ((TabControl)Efb.Field(efb.Form.CurrentMobileControl, "tabControlSB")).SelectedTab.Name);
            string log = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "EFB/Startup_Log.xml");
            Assert.Contains("<LogEntries", File.ReadAllText(log));
        }
    }

    /// <summary>The screens made at start keep the widths their designers give (a field each), and
    /// the Search screen's OK button stands above its message bar.</summary>
    [Fact]
    public void ScreensKeepTheirDesignerLayout()
    {
        using (Efb efb = new Efb())
        {
            var f = efb.Form;
            foreach (object[] field in new[] {
                new object[] { f.HHChainControl, "txtStation", 220 }, new object[] { f.HHChainDirectory, "dataGrid1", 236 },
                new object[] { f.HHControlPointControl, "txtEasting", 107 }, new object[] { f.HHFCBCase1, "listBox1", 232 },
                new object[] { f.HHFCBCase3, "textBox1", 192 } })
            {
                Control control = (Control)Efb.Field(field[0], (string)field[1]);
                Assert.Equal(field[1] + " " + field[2], field[1] + " " + control.Width);
            }
            Control ok = (Control)Efb.Field(f.HHSearchControl, "btnOK");
            Assert.True(ok.Bottom <= ((Control)Efb.Field(f.HHSearchControl, "txtMessageBar")).Top);
        }
    }

    [Fact]
    public void AboutShowsTheVersionAndExitAsksFirst()
    {
        using (Efb efb = new Efb())
        {
            efb.Menu("MNU_HELP_ABOUT");
            Assert.Equal("EFB Mobile\nEFB.03.02.05 - build.2013.08.31.1700", efb.Messages[0]);

            efb.Answer(DialogResult.No).Menu("MNU_FILE_EXIT");
            Assert.Equal(new[] { "EFB Mobile\nEFB.03.02.05 - build.2013.08.31.1700", "Are you sure you want to exit EFB?" }, efb.Messages);
            Assert.True(efb.Form.Visible);

            efb.Answer(DialogResult.Yes).Menu("MNU_FILE_EXIT");
            Assert.True(efb.Form.IsDisposed || !efb.Form.Visible);
        }
    }
}
