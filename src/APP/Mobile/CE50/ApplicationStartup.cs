using System;

namespace APP.Mobile.CE50
{
    #region Class ApplicationStartup
    /// <summary>
    /// Contains the access to Main() function for Windows Mobile.
    /// </summary>
    static class ApplicationStartup
    {
        #region Class Members
        /// <summary>
        /// Entry Point for Windows Mobile Application.
        /// </summary>
        [MTAThread()]
        static void Main()
        {
            // The application object is created before the main form because the form's
            // constructor receives it.
            APP.Mobile.CE50.Application app =
                new APP.Mobile.CE50.Application();
            APP.Mobile.CE50.MainForm.MainForm mainform =
                new APP.Mobile.CE50.MainForm.MainForm(app);
            // The message loop runs until the main form closes.
            System.Windows.Forms.Application.Run(mainform);
        }
        #endregion Class Members

    }
    #endregion Class ApplicationStartup
}
