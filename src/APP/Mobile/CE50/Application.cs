using System.Collections.Generic;

namespace APP.Mobile.CE50
{
    #region Class Application
    /// <summary>
    /// The application object of the Windows CE 5.0 build; Main() creates it before the main form.
    /// </summary>
    internal class Application : _Common.Survey.PELTELIN._Application
    {
        internal Application()
        {
            OBSPages = new List<string>();
            OBSRollPages = new List<string>();
            TapingPages = new List<string>();
            EFB_Version_String = APP.Mobile.CE50.Versioning.VersionInformation.FullVersion;
        }
    }
    #endregion Class Application
}
