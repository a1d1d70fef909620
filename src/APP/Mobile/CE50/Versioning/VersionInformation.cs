namespace APP.Mobile.CE50.Versioning
{
    /// <summary>
    /// Summary description for VersionInformation.
    /// </summary>
    public class VersionInformation
    {
        public VersionInformation() { }
        /// <summary>
        /// This is a static field rather than a const, so it is read at run time.
        /// </summary>
        public static string FullVersion = "EFB.03.02.05 - build.2013.08.31.1700";
    }
}
