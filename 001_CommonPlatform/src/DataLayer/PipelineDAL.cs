using System.Collections.Generic;
using System.Linq;
using Foundations.CommonPlatform.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;

namespace ValtaTo.DataLayer
{
    /// <summary>
    /// The pipelines: stored procedures that the node runs again and again, each after its delay (PipelineProcedures).
    /// </summary>
    public class PipelineDAL : BaseDAL
    {
        public static void Initialize(string initContext)
        {
            SchemaInitHelper.check_create_table("PipelineProcedures", @"CREATE TABLE [PipelineProcedures] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [ProcedureName] NVARCHAR(256) NOT NULL,
                [ThreadDelay] INT NOT NULL DEFAULT (60000),
                [Available] BIT NOT NULL DEFAULT (1))");
        }

        public static List<DTO_PipelineProcedures> GetPipelineProcedures()
        {
            return Query<DTO_PipelineProcedures>("SELECT [ProcedureName], [ThreadDelay] FROM [PipelineProcedures] WHERE [Available] = 1 ORDER BY [Id]");
        }

        public static DTO_PipelineProcedures GetPipelineProcedure(string procedureName)
        {
            return Query<DTO_PipelineProcedures>("SELECT [ProcedureName], [ThreadDelay] FROM [PipelineProcedures] WHERE [Available] = 1 AND [ProcedureName] = @name",
                new Dictionary<string, object> { { "name", procedureName } }).FirstOrDefault();
        }

        public static int RunPipelineStoredProcedure(string procedureName)
        {
            return Execute("EXEC [" + procedureName + "]", null, 3600);
        }
    }
}
