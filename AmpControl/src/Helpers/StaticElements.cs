namespace AmpControl.Helpers
{
    using System;

    public static class StaticElements
    {
        /// <summary>
        /// ProgramName is a const, compiled into callers, so changing it means rebuilding dependent
        /// assemblies. UpdatesLink, the folder the update list and firmware files are fetched from,
        /// is read once at start: the environment variable AMPCONTROL_UPDATES_LINK where it is set,
        /// else the update server.
        /// </summary>
        public const string ProgramName = "AXS Control";
        public static readonly string UpdatesLink = Environment.GetEnvironmentVariable("AMPCONTROL_UPDATES_LINK") ?? "https://updates.example/DOCz/update/AXS/";
    }
}
