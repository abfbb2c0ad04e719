using System;
using System.Collections.Generic;
using System.Linq;
using Foundations.CommonPlatform.DataLayer;
using Newtonsoft.Json;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;

namespace ValtaTo.DataLayer
{
    /// <summary>
    /// The temporary storage tokens vended to customers' listeners and download clients (TemporaryTokens),
    /// each valid for an hour, on the customers and listeners of CustomerDAL.
    /// </summary>
    public class TokenVendorDAL : BaseDAL
    {
        private const int TokenLifetimeMinutes = 60;

        public static void Initialize()
        {
            CustomerDAL.Initialize();
            ListenerDAL.Initialize();
            SchemaInitHelper.check_create_table("TemporaryTokens", @"CREATE TABLE [TemporaryTokens] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [CustomerId] INT NOT NULL,
                [ListenerId] INT NULL,
                [UserName] NVARCHAR(64) NOT NULL,
                [IPAddress] NVARCHAR(64) NULL,
                [IssuedOn] DATETIME NOT NULL,
                [ExpiresOn] DATETIME NOT NULL)");
        }

        /// <summary>
        /// A token for a listener of the customer to upload with; statuscode 1 when both are known, else 0.
        /// </summary>
        public static DTO_TemporaryTokenInfo getTemporaryToken(DTO_HLClientInfo info)
        {
            var tokenInfo = new DTO_TemporaryTokenInfo();
            var customer = GetCustomer(info.CustomerGuid);
            int listenerId = customer == null ? -1 : new CustomerDAL().IsValidListener(info.ListenerGuid, customer.Id, info.CustomerGuid);
            if (listenerId == -1)
                return tokenInfo;
            tokenInfo.username = VendToken(customer.Id, listenerId, info.ListenerGuid, info.IPAddress);
            tokenInfo.bucket = customer.BucketName;
            tokenInfo.crypto = customer.Crypto;
            tokenInfo.statuscode = 1;
            return tokenInfo;
        }

        /// <summary>
        /// A token for the customer's download client, with the customer's listeners; statuscode 1 when the customer is known, else 0.
        /// </summary>
        public static DTO_TemporaryTokenInfo getDownloadTemporaryToken(DtoSend info)
        {
            var tokenInfo = new DTO_TemporaryTokenInfo();
            var customer = GetCustomer(info.customerGuid);
            if (customer == null)
                return tokenInfo;
            tokenInfo.username = VendToken(customer.Id, null, info.customerGuid, info.ip);
            tokenInfo.bucket = customer.BucketName;
            tokenInfo.listenerinfo = JsonConvert.SerializeObject(Query<DTO_DataLoadListener>(
                "SELECT [Id], [Name], [Guid], [Available], [Type] FROM [DataLoadListeners] WHERE [CustomerId] = @customerId ORDER BY [Id]",
                new Dictionary<string, object> { { "customerId", customer.Id } }));
            tokenInfo.statuscode = 1;
            return tokenInfo;
        }

        /// <summary>
        /// Removes the tokens that have expired.
        /// </summary>
        public static bool Cleanup()
        {
            Execute("DELETE FROM [TemporaryTokens] WHERE [ExpiresOn] < @now", new Dictionary<string, object> { { "now", DateTime.Now } });
            return true;
        }

        /// <summary>
        /// Whether a customer accepts the external source's secret from its address.
        /// </summary>
        public static bool checkExternalSourceConfigExists(DTO_HLClientInfo info)
        {
            return Query<int>("SELECT COUNT(*) FROM [Customers] WHERE [SecretKey] = @secretKey AND ([IPAddress] IS NULL OR [IPAddress] = @ipAddress) AND [Available] = 1",
                new Dictionary<string, object> { { "secretKey", info.SecretKey }, { "ipAddress", info.IPAddress } }).First() > 0;
        }

        private static CustomerRow GetCustomer(string customerGuid)
        {
            return Query<CustomerRow>("SELECT [Id], [BucketName], [Crypto] FROM [Customers] WHERE [CustomerGuid] = @customerGuid AND [Available] = 1",
                new Dictionary<string, object> { { "customerGuid", customerGuid } }).FirstOrDefault();
        }

        // the federated user name: the guid's 32 hex digits
        private static string VendToken(int customerId, int? listenerId, string guid, string ipAddress)
        {
            string userName = new string((guid ?? "").Where(char.IsLetterOrDigit).Take(32).ToArray());
            Execute(@"INSERT INTO [TemporaryTokens] ([CustomerId], [ListenerId], [UserName], [IPAddress], [IssuedOn], [ExpiresOn])
                      VALUES (@customerId, @listenerId, @userName, @ipAddress, @issuedOn, @expiresOn)",
                new Dictionary<string, object>
                {
                    { "customerId", customerId }, { "listenerId", listenerId }, { "userName", userName }, { "ipAddress", ipAddress },
                    { "issuedOn", DateTime.Now }, { "expiresOn", DateTime.Now.AddMinutes(TokenLifetimeMinutes) }
                });
            return userName;
        }

        private class CustomerRow
        {
            public int Id { get; set; }
            public string BucketName { get; set; }
            public string Crypto { get; set; }
        }
    }
}
