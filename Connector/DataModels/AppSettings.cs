namespace Connector.DataModels
{
    /// <summary>
    /// Section "AppSettings" of the application's appsettings.json.
    /// </summary>
    public class AppSettings
    {
        public string AppName { get; set; }
        public string DevelopmentStage { get; set; }
        public string Environment { get; set; }
        public string Version { get; set; }
        public string FullIconPath { get; set; }
    }

    /// <summary>
    /// Section "CustomSettings" of the application's appsettings.json. ApiURL ends with "/".
    /// </summary>
    public class CustomSettings
    {
        public string ApiURL { get; set; }
    }
}
