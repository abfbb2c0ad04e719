using System;
using System.Collections.Generic;
using Foundations.CommonPlatform.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;

namespace ValtaTo.DataLayer
{
    /// <summary>
    /// On the master node: the nodes configured (Nodes), where each was last discovered, and the resource statistics they report (NodeResourceStatistics).
    /// </summary>
    public class MasterNodeMonitorDAL : BaseDAL
    {
        public static void initialize(bool isMasterNode)
        {
            if (!isMasterNode)
                return;
            SchemaInitHelper.check_create_table("Nodes", @"CREATE TABLE [Nodes] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [NodeGUID] NVARCHAR(64) NOT NULL,
                [NodeName] NVARCHAR(256) NULL,
                [IPAddress] NVARCHAR(64) NULL,
                [LastDiscoveredOn] DATETIME NULL)");
            SchemaInitHelper.check_create_table("NodeResourceStatistics", @"CREATE TABLE [NodeResourceStatistics] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [NodeGUID] NVARCHAR(64) NOT NULL,
                [StatisticName] NVARCHAR(128) NOT NULL,
                [StatisticValue] FLOAT NOT NULL,
                [RecordedOn] DATETIME NOT NULL)");
        }

        /// <summary>
        /// The configured node of the guid, now discovered at the address given; empty when no node has the guid.
        /// </summary>
        public static List<DTO_NodeDetails> DiscoverNode(Guid nodeGuid, string ipAddress)
        {
            var parameters = new Dictionary<string, object> { { "guid", nodeGuid.ToString() }, { "ip", ipAddress }, { "now", DateTime.Now } };
            Execute("UPDATE [Nodes] SET [IPAddress] = @ip, [LastDiscoveredOn] = @now WHERE [NodeGUID] = @guid", parameters);
            return Query<DTO_NodeDetails>("SELECT [NodeGUID], [NodeName], [IPAddress], [LastDiscoveredOn] FROM [Nodes] WHERE [NodeGUID] = @guid", parameters);
        }

        public static bool AddNodeResourceStatistic(DTO_NodeStatistics statistic)
        {
            return Execute("INSERT INTO [NodeResourceStatistics] ([NodeGUID], [StatisticName], [StatisticValue], [RecordedOn]) VALUES (@guid, @name, @value, @recordedOn)",
                new Dictionary<string, object> { { "guid", statistic.NodeGUID }, { "name", statistic.StatisticName }, { "value", statistic.StatisticValue },
                    { "recordedOn", statistic.RecordedOn == default ? DateTime.Now : statistic.RecordedOn } }) > 0;
        }
    }
}
