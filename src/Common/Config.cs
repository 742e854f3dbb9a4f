using System;
using System.Configuration;

namespace McBank.Common
{
    public static class Config
    {
        public static string RandString()
        {
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>A value of App.config's appSettings, or "" when it isn't there.</summary>
        public static string ReadStrSetting(string name)
        {
            return ConfigurationManager.AppSettings[name] ?? "";
        }
    }

    public enum AppVersion { McTestLite }

    /// <summary>The edition this build is.</summary>
    public static class CommForVersion
    {
        public static readonly AppVersion FullVersion = AppVersion.McTestLite;
    }
}
