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

    [Fact]
    public void AboutShowsTheVersionAndExitAsksFirst()
    {
        using (Efb efb = new Efb())
        {
            efb.Menu("MNU_HELP_ABOUT");
            Assert.Equal("EFB.03.02.05 - build.2013.08.31.1700", efb.Messages[0]);

            efb.Answer(DialogResult.No).Menu("MNU_FILE_EXIT");
            Assert.Equal(new[] { "EFB.03.02.05 - build.2013.08.31.1700", "Are you sure you want to exit EFB?" }, efb.Messages);
            Assert.True(efb.Form.Visible);

            efb.Answer(DialogResult.Yes).Menu("MNU_FILE_EXIT");
            Assert.True(efb.Form.IsDisposed || !efb.Form.Visible);
        }
    }
}
