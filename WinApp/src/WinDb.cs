using System;
using System.IO;
using TalriTia;

namespace WinApp
{
    /// <summary>
    /// The session's databases, ConfigDb (static data: objects) and MarketDb (quotes), and the
    /// configuration file they are read from.
    /// </summary>
    public static class WinDb
    {
        public static DataBaseXml ConfigDb { get; private set; }

        public static DataBase MarketDb { get; private set; }

        /// <summary>
        /// Opens the configuration's static and market databases. Only XML databases exist.
        /// </summary>
        public static void Connect(Config config)
        {
            ConfigDb = Open(config.StaticDatabase);
            MarketDb = Open(config.MarketDatabase);
        }

        private static DataBaseXml Open(DbConfig db)
        {
            if (db.Type != "XML") throw new Exception("Unsupported database type: " + db.Type);
            return new DataBaseXml(db.Path);
        }

        /// <summary>
        /// Configuration.xml in the user's application-data folder for this application.
        /// </summary>
        public static string ConfigurationFile()
        {
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            return Path.Combine(folder, App.AppName, "Configuration.xml");
        }

        /// <summary>
        /// The saved configuration; throws when there is none.
        /// </summary>
        public static Config Configuration()
        {
            string file = ConfigurationFile();
            if (!FileManager.FileExists(file)) throw new Exception("No configuration file " + file);
            return ReadConfigFromFile();
        }

        public static Config ReadConfigFromFile()
        {
            return XmlManager.Deserialize<Config>(ConfigurationFile());
        }

        public static void ExportToFile(Config config)
        {
            string file = ConfigurationFile();
            FileManager.CheckDirectory(FileManager.FolderPath(file));
            XmlManager.Serialize(file, config);
        }
    }
}
