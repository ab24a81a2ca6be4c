namespace Subversion
{
    /// <summary>
    /// The client's version and revision, joined by Utils.GetVersion as "Version.Revision".
    /// </summary>
    public static class Info
    {
        public const string Version = "0.9.3";
        public const string Revision = "0";
    }
}
