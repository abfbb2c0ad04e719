using System;
using System.Collections.Generic;
using System.Linq;
using Foundations.CommonPlatform.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;

namespace ValtaTo.DataLayer
{
    /// <summary>
    /// The OpenID identity providers that users may sign in with (OpenIDProviders).
    /// </summary>
    public class ExternalAuthenticationDAL : BaseDAL
    {
        public static void Initialize()
        {
            SchemaInitHelper.check_create_table("OpenIDProviders", @"CREATE TABLE [OpenIDProviders] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [OpenIdProvider] NVARCHAR(128) NOT NULL,
                [OpenIdClientId] NVARCHAR(256) NULL,
                [OpenIdClientSecret] NVARCHAR(512) NULL,
                [OpenIDISS] NVARCHAR(512) NULL,
                [OpenIdTokenURL] NVARCHAR(512) NULL,
                [OpenIdRedirectURL] NVARCHAR(512) NULL,
                [Available] BIT NOT NULL DEFAULT (1))");
        }

        public static List<DTO_OpenIDProvider> GetOpenIDProviders()
        {
            return Query<DTO_OpenIDProvider>(@"SELECT [Id], [OpenIdProvider], [OpenIdClientId], [OpenIdClientSecret], [OpenIDISS], [OpenIdTokenURL], [OpenIdRedirectURL]
                                               FROM [OpenIDProviders] WHERE [Available] = 1 ORDER BY [Id]");
        }
    }
}
