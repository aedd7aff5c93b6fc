using TalriTia;

namespace WinApp
{
    /// <summary>
    /// The application's settings, kept in the configuration file (see WinDb). A new one holds the
    /// defaults: dark theme, Turquoise accent, large font, system date 28/09/2012, both databases
    /// XML on the desktop, start page shown.
    /// </summary>
    public class Config
    {
        public bool ShowStartPage { get; set; } = true;
        public string AccentColor { get; set; } = "Turquoise";
        public string Theme { get; set; } = "Dark";
        public string FontSize { get; set; } = "Large";
        public Date SystemDate { get; set; } = new Date("28/09/2012");
        public DbConfig StaticDatabase { get; set; } = new DbConfig();
        public DbConfig MarketDatabase { get; set; } = new DbConfig();
    }

    /// <summary>
    /// Where a database is: Type "XML" is a folder (Path); Name and Server are for other types.
    /// </summary>
    public class DbConfig
    {
        public string Type { get; set; } = "XML";
        public string Path { get; set; } = FileManager.DesktopPath();
        public string Name { get; set; } = "";
        public string Server { get; set; } = "";
    }
}
