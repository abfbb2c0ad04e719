using System;
using System.Collections.Generic;
using System.Linq;
using Foundations.CommonPlatform.DataLayer;
using Newtonsoft.Json.Linq;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;

namespace ValtaTo.DataLayer
{
    /// <summary>
    /// The object context viewer's data: the stored procedures that its settings (OCVSettings) and sections
    /// (OCVDisplayConfig) name, run with the object's key or parameters. Each result set comes back as its column
    /// names, its rows, and the positions of its number and date columns.
    /// </summary>
    public class GenericObjectViewerDAL : BaseDAL
    {
        /// <summary>
        /// Nothing to create: OCVSettings and OCVDisplayConfig come with the metadata schema (MetaDataDAL.Initialize).
        /// </summary>
        public static void Initialize()
        {
        }

        public static Dictionary<string, Tuple<List<string>, List<List<object>>, List<int>, List<int>>> getObject(int mdsColumnID, object key)
        {
            return ToObjects(RunStoredProcedure(StoredProcedureOfColumn(mdsColumnID), new Dictionary<string, object> { { "key", key } }));
        }

        public static Dictionary<string, Tuple<List<string>, List<List<object>>, List<int>, List<int>>> getSmartObjectData(int mdsColumnID, JObject storedProcParams)
        {
            return ToObjects(RunStoredProcedure(StoredProcedureOfColumn(mdsColumnID), ToParameters(storedProcParams)));
        }

        public static Dictionary<string, Tuple<List<string>, List<List<object>>, List<int>, List<int>>> getSmartDataFromStoredProcedure(string storedProcedureName, JObject storedProcedureParams)
        {
            return ToObjects(RunStoredProcedure(storedProcedureName, ToParameters(storedProcedureParams)));
        }

        public static List<DTO_OCVSections> GetSectionsListByOcvId(int ocvId)
        {
            return Query<DTO_OCVSections>(@"SELECT [id], [fk_ocvid], [OCVType], [SectionDisplayOrder], [SectionName], [ProcName], [ProcPars], [FixedSection]
                                            FROM [OCVDisplayConfig] WHERE [fk_ocvid] = @ocvId AND [Available] = 1 ORDER BY [SectionDisplayOrder]",
                new Dictionary<string, object> { { "ocvId", ocvId } });
        }

        public static StoredProcResults getSectionalDataFromStoredProc(int sectionId, int key)
        {
            return RunStoredProcedure(ProcedureOfSection(sectionId), new Dictionary<string, object> { { "key", key } });
        }

        public static StoredProcResults getSectionalDataFromStoredProcWithParams(int sectionId, JObject storedProcParams)
        {
            return RunStoredProcedure(ProcedureOfSection(sectionId), ToParameters(storedProcParams));
        }

        private static string StoredProcedureOfColumn(int mdsColumnId)
        {
            string procedure = Query<string>(@"SELECT COALESCE(o.[StoredProcedure], c.[storedProcedureToFetchTargetObject]) FROM [MetaDataDrillThruSetColumn] c
                                               LEFT JOIN [OCVSettings] o ON o.[Id] = c.[fk_ocvid] WHERE c.[Id] = @id",
                new Dictionary<string, object> { { "id", mdsColumnId } }).FirstOrDefault();
            return procedure ?? throw new FoundationsException("No object viewer procedure for drill-through column " + mdsColumnId + ".", "Please check your configuration.", false);
        }

        private static string ProcedureOfSection(int sectionId)
        {
            string procedure = Query<string>("SELECT [ProcName] FROM [OCVDisplayConfig] WHERE [id] = @id AND [Available] = 1",
                new Dictionary<string, object> { { "id", sectionId } }).FirstOrDefault();
            return procedure ?? throw new FoundationsException("No object viewer section " + sectionId + ".", "Please check your configuration.", false);
        }

        private static Dictionary<string, object> ToParameters(JObject parameters)
        {
            return (parameters ?? new JObject()).Properties().ToDictionary(property => property.Name, property => property.Value is JValue value ? value.Value ?? DBNull.Value : (object)property.Value.ToString());
        }

        private static Dictionary<string, Tuple<List<string>, List<List<object>>, List<int>, List<int>>> ToObjects(StoredProcResults results)
        {
            var objects = new Dictionary<string, Tuple<List<string>, List<List<object>>, List<int>, List<int>>>();
            foreach (var resultSet in results)
            {
                List<string> columns = resultSet.Value.FirstOrDefault()?.Keys.ToList() ?? new List<string>();
                List<List<object>> rows = resultSet.Value.Select(row => columns.Select(column => row[column]).ToList()).ToList();
                List<int> numbers = Enumerable.Range(0, columns.Count).Where(i => rows.Any(row => row[i] is int || row[i] is long || row[i] is decimal || row[i] is double)).ToList();
                List<int> dates = Enumerable.Range(0, columns.Count).Where(i => rows.Any(row => row[i] is DateTime)).ToList();
                objects[resultSet.Key] = Tuple.Create(columns, rows, numbers, dates);
            }
            return objects;
        }
    }
}
