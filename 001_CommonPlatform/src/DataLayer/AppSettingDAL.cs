using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;

namespace Foundations.CommonPlatform.DataLayer
{
    /// <summary>
    /// The application settings kept in the AppSettings table, cached in appSettingList.
    /// </summary>
    public class AppSettingDAL : BaseDAL
    {
        public static List<DTO_AppSetting> appSettingList = new List<DTO_AppSetting>();
        private static readonly object cacheLock = new object();

        public static void Initialize()
        {
            SchemaInitHelper.check_create_table("AppSettings", @"CREATE TABLE [AppSettings] (
                                    [Id] INT IDENTITY(1,1) PRIMARY KEY,
                                    [Name] NVARCHAR(256) NOT NULL,
                                    [Value] NVARCHAR(MAX) NULL,
                                    [Description] NVARCHAR(1024) NULL)");
            List<DTO_AppSetting> settings = Query<DTO_AppSetting>("SELECT [Name], [Value], [Description] FROM [AppSettings]");
            lock (cacheLock)
            {
                appSettingList = settings;
            }
        }

        /// <summary>
        /// The configured culture (setting CultureName), or the machine's own when it names none that exists.
        /// </summary>
        public static CultureInfo SafeConfiguredCulture
        {
            get
            {
                try
                {
                    return CultureInfo.GetCultureInfo(AppSettingValue("CultureName", CultureInfo.CurrentCulture.Name));
                }
                catch (CultureNotFoundException)
                {
                    return CultureInfo.CurrentCulture;
                }
            }
        }

        /// <summary>
        /// A setting's value; the default when it has none, which force also writes as the setting's value.
        /// </summary>
        public static string AppSettingValue(string name, string defaultValue = "", bool force = false)
        {
            DTO_AppSetting setting = FindSetting(name);
            if (setting != null && setting.Value != null)
                return setting.Value;
            if (force)
                return CheckAndUpdateAppSetting(name, defaultValue);
            return defaultValue;
        }

        /// <summary>
        /// Writes a setting's value, adding the setting when it doesn't exist; gives the value back.
        /// </summary>
        public static string CheckAndUpdateAppSetting(string name, string value)
        {
            var parameters = new Dictionary<string, object> { { "name", name }, { "value", value } };
            if (Execute("UPDATE [AppSettings] SET [Value] = @value WHERE [Name] = @name", parameters) == 0)
                Execute("INSERT INTO [AppSettings] ([Name], [Value]) VALUES (@name, @value)", parameters);
            lock (cacheLock)
            {
                DTO_AppSetting setting = appSettingList.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
                if (setting == null)
                    appSettingList.Add(new DTO_AppSetting { Name = name, Value = value });
                else
                    setting.Value = value;
            }
            return value;
        }

        private static DTO_AppSetting FindSetting(string name)
        {
            lock (cacheLock)
            {
                DTO_AppSetting cached = appSettingList.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
                if (cached != null)
                    return cached;
            }
            DTO_AppSetting stored = Query<DTO_AppSetting>("SELECT [Name], [Value], [Description] FROM [AppSettings] WHERE [Name] = @name",
                new Dictionary<string, object> { { "name", name } }).FirstOrDefault();
            if (stored != null)
            {
                lock (cacheLock)
                {
                    appSettingList.Add(stored);
                }
            }
            return stored;
        }
    }
}
