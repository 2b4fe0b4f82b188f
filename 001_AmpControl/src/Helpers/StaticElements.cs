namespace AmpControl.Helpers
{
    public static class StaticElements
    {
        /// <summary>
        /// Const values are compiled into callers, so changing them means rebuilding dependent
        /// assemblies.
        /// </summary>
        public const string ProgramName = "AXS Control";
        public const string UpdatesLink = "https://vendor.example/DOCz/update/AXS/";
    }
}
