using System;
using System.Collections.Generic;
using System.Linq;
using Foundations.CommonPlatform.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;

namespace ValtaTo.DataLayer
{
    /// <summary>
    /// The customers that send data (Customers: their storage bucket, and the secret and address that their
    /// external sources present) and their data listeners (DataLoadListeners), each served by one node.
    /// </summary>
    public class CustomerDAL : BaseDAL
    {
        public static void Initialize()
        {
            SchemaInitHelper.check_create_table("Customers", @"CREATE TABLE [Customers] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [CustomerGuid] NVARCHAR(64) NOT NULL,
                [Name] NVARCHAR(256) NULL,
                [BucketName] NVARCHAR(256) NULL,
                [Crypto] NVARCHAR(512) NULL,
                [SecretKey] NVARCHAR(256) NULL,
                [IPAddress] NVARCHAR(64) NULL,
                [Available] BIT NOT NULL DEFAULT (1))");
            SchemaInitHelper.check_create_table("DataLoadListeners", @"CREATE TABLE [DataLoadListeners] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [Guid] NVARCHAR(64) NOT NULL,
                [Name] NVARCHAR(256) NULL,
                [CustomerId] INT NOT NULL,
                [Type] NVARCHAR(64) NULL,
                [Node] NVARCHAR(256) NULL,
                [Available] BIT NOT NULL DEFAULT (1))");
        }

        /// <summary>
        /// The id of the customer with the guid; -1 when there is none.
        /// </summary>
        public int IsValidCustomer(string customerGuid)
        {
            return Query<int?>("SELECT [Id] FROM [Customers] WHERE [CustomerGuid] = @customerGuid AND [Available] = 1",
                new Dictionary<string, object> { { "customerGuid", customerGuid } }).FirstOrDefault() ?? -1;
        }

        /// <summary>
        /// The id of the listener with the guid that belongs to the customer (by id, or by guid when the id is -1); -1 when there is none.
        /// </summary>
        public int IsValidListener(string listenerGuid, int customerId, string customerGuid)
        {
            if (customerId == -1)
                customerId = IsValidCustomer(customerGuid);
            return Query<int?>("SELECT [Id] FROM [DataLoadListeners] WHERE [Guid] = @listenerGuid AND [CustomerId] = @customerId AND [Available] = 1",
                new Dictionary<string, object> { { "listenerGuid", listenerGuid }, { "customerId", customerId } }).FirstOrDefault() ?? -1;
        }

        /// <summary>
        /// The listeners that the node serves (and those that name no node).
        /// </summary>
        public List<DTO_DataLoadListener> GetListeners(string node)
        {
            return Query<DTO_DataLoadListener>("SELECT [Id], [Name], [Guid], [Available], [Type] FROM [DataLoadListeners] WHERE [Node] = @node OR [Node] IS NULL ORDER BY [Id]",
                new Dictionary<string, object> { { "node", node } });
        }
    }
}
