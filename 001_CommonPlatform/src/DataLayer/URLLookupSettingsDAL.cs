using Foundations.CommonPlatform.DataLayer;
using ValtaTo.Utilities;

namespace ValtaTo.DataLayer
{
    /// <summary>
    /// The addresses that the mobile app and the content guide look up by name (URLLookupSettings).
    /// </summary>
    public class URLLookupSettingsDAL : BaseDAL
    {
        public static void Initialize()
        {
            SchemaInitHelper.check_create_table("URLLookupSettings", @"CREATE TABLE [URLLookupSettings] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [Name] NVARCHAR(256) NOT NULL,
                [URL] NVARCHAR(2048) NOT NULL)");
        }
    }
}
