/*
 * Reads and writes the metadata tables that describe fields, fact tables, table relations,
 * drill-through sets, role-based implicit filters and filter definitions. It relies on the Query,
 * Execute and ExecuteAndReturnIdentity helpers of the base data-access class, and on
 * SchemaInitHelper for raw SQL. Most readers build a SQL string, bind named values through a
 * dictionary and map the rows to strings, ints or DTOs, returning the first match or a
 * null/default value when nothing matches. The insert and update methods for fields, tables and
 * relations log any exception through the error handler and then rethrow it, so callers still see
 * the failure.
 */
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Linq;

namespace Foundations.CommonPlatform.DataLayer
{
    public partial class MetaDataDAL : BaseDAL
    {
        /// <summary>
        /// Gets the MDS Render metadata JSON.
        /// </summary>
        /// <param name="DrillThruSetId">The drill thru set id.</param>
        /// <param name="MeasureId">The measure id.</param>
        /// <returns></returns>
        public static Dictionary<string, object> getMDSRenderMetadataJSON(int DrillThruSetId, int MeasureId)
        {
            // The WHERE picks the set by its id. When the id is zero or negative it instead picks
            // default sets whose drill-through type is linked to the field with key MeasureId.
            // Example: DrillThruSetId 0 and MeasureId 12 match rows with isDefault = 1 that join
            // to MetadataField FieldKey 12. The LEFT JOIN to MetadataField can repeat one set once
            // per field that shares its drill-through type.
            var query = @"SELECT mds.RenderMode as renderMode,
                                  mds.AdditionalButtons as additionalButtons,
                                  mds.IsSearchAllowed as isSearchAllowed,   
                                  mds.isColumnSearchAllowed as isColumnSearchAllowed,
                                  MDFG.FactGroupName as FactGroupName
                            FROM 
                                 MetaDataDrillThruSet mds
                                 INNER JOIN MetaDataTable MT ON MT.Id= mds.fk_factTable
                                 Left JOIN MetaDataFactGroup MDFG on MDFG._key = MT.fk_FactGroup
                                 LEFT JOIN MetadataField MDF on mds.fk_drillthruType = MDF.[fk_DrillThruTypeId] 

                            WHERE mds.Id = " + DrillThruSetId.ToString() + @"
                                  OR ( " + DrillThruSetId.ToString() + @" <= 0
                                      AND mds.isDefault = 1
                                      AND MDF.FieldKey = " + MeasureId.ToString() + @")";


            // This query binds no parameters, so the whole result comes back as a DataSet and is
            // read row by row below.
            DataSet dt = Query(query);

            Dictionary<string, object> result_JSON = new Dictionary<string, object>();

            // Each row overwrites the same five keys, so with several matching rows the last row's
            // values win. With no rows the dictionary comes back empty rather than null, so
            // callers must allow for missing keys.
            foreach (DataRow row in Helper.GetDataSetRows(dt))
            {
                result_JSON["renderMode"] = Helper.ConvertToString(Helper.GetDataRowFieldValue(row, "renderMode")).Trim();
                // Unlike the other four values, additionalButtons is not trimmed, so its
                // surrounding whitespace is kept.
                result_JSON["additionalButtons"] = Helper.ConvertToString(Helper.GetDataRowFieldValue(row, "additionalButtons"));
                result_JSON["isSearchAllowed"] = Helper.ConvertToString(Helper.GetDataRowFieldValue(row, "isSearchAllowed")).Trim();
                result_JSON["isColumnSearchAllowed"] = Helper.ConvertToString(Helper.GetDataRowFieldValue(row, "isColumnSearchAllowed")).Trim();
                result_JSON["FactGroupName"] = Helper.ConvertToString(Helper.GetDataRowFieldValue(row, "FactGroupName")).Trim();
            }

            return result_JSON;
        }

        /// <summary>
        /// Gets the Foreign Key name.
        /// </summary>
        /// <param name="tableName">The FK table name.</param>
        /// <param name="RelatedTableName">The primary table name.</param>
        /// <returns></returns>
        public static string getFK_NamebyTableandRelatedTableName(string tableName, string RelatedTableName)
        {
            var Query = @"select FK_Name,* from MetadataTableRelation where TableName = @tableName and RelatedTableName = @RelatedTableName";

            Dictionary<string, object> Param = new Dictionary<string, object>()
            {
                { "tableName", tableName},
                { "RelatedTableName",RelatedTableName}
            };

            // FirstOrDefault yields null when no relation row matches the table pair. If several
            // rows match, the first one returned wins; there is no ORDER BY to fix which one that
            // is.
            return Query<string>(Query, Param).FirstOrDefault();
        }

        /// <summary>
        /// Gets the primary key.
        /// </summary>
        /// <param name="tableName">Name of the table.</param>
        /// <returns></returns>
        public static string getPrimaryKey(string tableName)
        {
            // Only the stored TableName is trimmed before the comparison, not the argument, so a
            // tableName passed with leading or trailing spaces finds nothing.
            var selectPrimaryKey = "Select distinct PrimaryKeyName from MetadataTable where LTRIM(RTRIM(TableName))=@tableName";
            var Param = new Dictionary<string, object>
                                {
                                    {"tableName", tableName}
                                };
            string result = null;
            var lstResult = Query<string>(selectPrimaryKey, Param);
            // The loop keeps the last value, so if the table has several distinct primary key
            // names the last one returned is kept. When there are none the result stays null.
            foreach (var r in lstResult)
            {
                result = r;
            }

            return result;
        }

        /// <summary>
        /// Gets the primary form table.
        /// </summary>
        /// <param name="section">The section.</param>
        /// <returns></returns>
        public static string getPrimaryFormTable(string section)
        {
            // Follows the form section through AppGuidMap to its drill-through set and reads that
            // set's FromTableQuery, trimmed in SQL.
            var select = @"Select distinct LTRIM(RTRIM(mds.FromTableQuery)) as FromTableQuery from 
                        AppGuidMap apm inner join MetaDataDrillThruSet mds 
                        ON apm.DTSetId = mds.Id where apm.FormSection=@section";

            var Param = new Dictionary<string, object>
                                {
                                    {"section", section}
                                };
            string result = Query<string>(select, Param).FirstOrDefault();

            // FirstOrDefault gives null when the section has no mapping. The value goes through
            // Helper.ConvertToString before Trim instead of being trimmed directly.
            return Helper.ConvertToString(result).Trim();
        }

        /// <summary>
        /// Builds one MetaDataField INSERT as literal SQL text and hands it to
        /// SchemaInitHelper.check_insert_row_exist, together with the table name, the key column
        /// FieldKey and the key value.
        /// </summary>
        public static void create_metadataField(int fieldKey, string columnName, string tableName
                                            , string aliasName, string sqlFilter, string facttableName
                                            , string factTableJoinKey, string factGroupName
                                            , string drillThruDefault, string drillThruType, string dimensionTableJoinKey
                                            , string getFilterFromFact, string factFilter)
        {
            try
            {
                // Placeholders 1, 2 and 5 to 10 are already wrapped in quotes by the template.
                // Placeholders 3, 4, 11 and 12 are bare, so their arguments can supply either a
                // quoted literal or the word NULL.
                string sql = @"INSERT INTO [dbo].[MetaDataField](
                            [FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], 
                            [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType],
                            [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter]   )
                        Values
                        ( {0},'{1}','{2}',{3},{4},'{5}','{6}','{7}','{8}','{9}','{10}',{11},{12});";

                var args = new object[13];
                args[0] = fieldKey;
                // Single quotes are doubled so the value stays inside its literal, e.g. Dept's
                // becomes Dept''s. A null value here formats as empty text, so it is stored as ''
                // rather than NULL.
                args[1] = columnName?.Replace("'", "''");
                args[2] = tableName?.Replace("'", "''");
                // A null alias becomes the unquoted word NULL. Otherwise the value is quoted with
                // its quotes doubled, e.g. Dept's gives 'Dept''s'. The same pattern is used for
                // the other nullable columns.
                args[3] = aliasName == null ? "NULL" : string.Format("'{0}'", aliasName.Replace("'", "''"));
                args[4] = sqlFilter == null ? "NULL" : string.Format("'{0}'", sqlFilter.Replace("'", "''"));
                args[5] = facttableName?.Replace("'", "''");
                args[6] = factTableJoinKey?.Replace("'", "''");
                args[7] = factGroupName?.Replace("'", "''");
                args[8] = drillThruDefault?.Replace("'", "''");
                args[9] = drillThruType?.Replace("'", "''");
                args[10] = dimensionTableJoinKey?.Replace("'", "''");

                args[11] = getFilterFromFact == null ? "NULL" : string.Format("'{0}'", getFilterFromFact.Replace("'", "''"));
                args[12] = factFilter == null ? "NULL" : string.Format("'{0}'", factFilter.Replace("'", "''"));

                // string.Format fills placeholders 0 to 12 from the 13 array slots. If the array
                // were shorter than the highest index it refers to, Format would throw a
                // FormatException.
                string sqlload = string.Format(sql, args);
                // The field key is passed as text, both as the value checked in the FieldKey
                // column and inside the INSERT itself.
                var result = SchemaInitHelper.check_insert_row_exist("MetaDataField", "FieldKey", fieldKey.ToString(), sqlload, null);
            }
            catch (Exception ex)
            {
                // The exception is logged under a fixed user label before it is rethrown, so both
                // the log and the caller see it.
                ValtaTo.Utilities.ErrorHandler.AppHandleError(ex, "Bootstrap User", "", "");
                throw ex;
            }
        }

        public static DTO_MetaDataTable create_metadataTableEntry(DTO_MetaDataTable table)
        {
            try
            {
                // A parameterised insert whose new identity value is read back by the call below.
                var sql = @"INSERT INTO [MetaDataTable]
                                            ([TableName]
                                           ,[PrimaryKeyName]
                                           ,[AliasName]
                                           ,[TableType])
                                            VALUES
                                            ( @tableName, @primaryKeyName, @aliasName, @tableType)";

                var parameters = new Dictionary<string, object>()
                {
                    { "tableName", table.TableName },
                    { "primaryKeyName", table.PrimaryKeyName },
                };

                // A null alias or table type is bound as SqlString.Null, so the column receives a
                // typed database NULL.
                parameters.Add("aliasName", table.AliasName != null ? (SqlString)table.AliasName : SqlString.Null);
                parameters.Add("tableType", table.TableType != null ? (SqlString)table.TableType : SqlString.Null);

                // The new row's identity is written onto the same DTO that was passed in, and that
                // DTO is returned, so the caller's object reflects the insert.
                var id = ExecuteAndReturnIdentity(sql, parameters);
                table.Id = id;
                return table;
            }
            catch (Exception ex)
            {
                ValtaTo.Utilities.ErrorHandler.AppHandleError(ex, "Bootstrap User", "", "");
                throw ex;
            }

        }

        public static DTO_MetaDataTableRelation create_metadataTableRelation(DTO_MetaDataTableRelation table)
        {
            try
            {
                var sql = @"INSERT INTO [MetaDataTableRelation]
                                            ([TableName]
                                           ,[FK_Name]
                                           ,[RelatedTableName])
                                            VALUES
                                            ( @tableName, @FK_Name, @RelatedTableName)";

                // All three values are bound exactly as given. Unlike the table entry, there is no
                // SqlString.Null substitution for nulls.
                var parameters = new Dictionary<string, object>()
                {
                    { "tableName", table.TableName },
                    { "FK_Name", table.FK_Name },
                    { "RelatedTableName", table.RelatedTableName },
                };

                var id = ExecuteAndReturnIdentity(sql, parameters);
                // The relation DTO keeps its identity in _Id rather than Id.
                table._Id = id;
                return table;
            }
            catch (Exception ex)
            {
                ValtaTo.Utilities.ErrorHandler.AppHandleError(ex, "Bootstrap User", "", "");
                throw ex;
            }

        }

        public static DTO_MetaDataTable update_metadataTableEntry(DTO_MetaDataTable table)
        {
            try
            {
                // The row is matched by Id, and every listed column is overwritten, including
                // TableName. The DTO must therefore carry all current values, not only the changed
                // ones.
                var sql = @"UPDATE [MetaDataTable]
                                            SET [TableName] = @tableName
                                           ,[PrimaryKeyName] = @primaryKeyName 
                                           ,[AliasName] = @aliasName
                                           ,[TableType] = @tableType
                                            WHERE  Id = @id";

                var parameters = new Dictionary<string, object>()
                {
                    { "id", table.Id },
                    { "tableName", table.TableName },
                    { "primaryKeyName", table.PrimaryKeyName },
                };

                parameters.Add("aliasName", table.AliasName != null ? (SqlString)table.AliasName : SqlString.Null);
                parameters.Add("tableType", table.TableType != null ? (SqlString)table.TableType : SqlString.Null);

                var result = Execute(sql, parameters);
                // The integer result from Execute decides the outcome: above zero returns the same
                // DTO, while zero or below returns null.
                return result > 0 ? table : null;
            }
            catch (Exception ex)
            {
                ValtaTo.Utilities.ErrorHandler.AppHandleError(ex, "Bootstrap User", "", "");
                throw ex;
            }
        }

        /// <summary>
        /// Returns the total count of rows present in the Table column
        /// </summary>
        /// <param name="param1"></param>Column name
        /// <param name="param2"></param>Table name
        /// <returns></returns>
        public static int getTotalCount(string param1, string param2)
        {
            // The catch block below only logs, so -1 remains the result on failure. This lets a
            // caller tell a failed query apart from a genuine count of zero.
            var result = -1;

            // COUNT(DISTINCT col) ignores NULLs. Example: values A, A, B and NULL give 2.
            var query = "select count(distinct " + param1 + ") as TotalCount from " + param2 + ";";
            try
            {
                var Param = new Dictionary<string, object>
                {

                    {"paramColName", param1},
                    {"paramTabName", param2}
                };


                var queryResult = Query<int>(query, Param);
                // The single count row is summed, which yields that count. An empty list would sum
                // to 0.
                result = queryResult.Sum();

            }
            catch (Exception ex)
            {
                // The full query text is included in the logged message, so the failing SQL can be
                // seen in the log.
                ValtaTo.Utilities.ErrorHandler.AppHandleError(ex, "Exception in MetaDataDAL getTotalCount method: " + query, "", "");
            }
            return result;

        }



        /// <summary>
        /// Gets Implicit filter that have specified Role with default value and Metadata for given Fact measure.
        /// </summary>
        /// <param name="Factfieldkey">The Fact Field Key (FieldKey).</param>
        /// <param name="role">The (SSO) Role.</param>
        /// <returns></returns>
        public List<DTO_ImplicitFilter> getimplicitfilter(int Factfieldkey = -1, int role = -1)
        {
            // Joins the role's implicit-filter mappings to the filter field, to measure fields in
            // the same fact table, and to the palette configuration for the display name. Deleted
            // rows are excluded at each of the three tables. When @measureid is -1 the CASE
            // compares mes.fieldkey with itself, so every measure in that fact table qualifies.
            string sql = @"select distinct metadataid as metadataid, md.FieldName as fieldName from MetaDataSSOMap sso
                                join metadatafield flt on sso.metadataid = flt.fieldkey
                                join metadatafield mes on mes.fieldkey = case when @measureid = -1 
                                    then mes.fieldkey else @measureid end and mes.tablename = flt.FactTableName
                                join MetaDataPaletteConfiguration md on md.FieldKey = metadataid
                                where md.DeletedOn is null and mes.DeletedOn is null and flt.DeletedOn is null 
                                        and sso.ImplicitFilter = 1 and sso.RoleId =  @roleid";

            // Both values are always bound. A role of -1 is compared literally, so it matches only
            // rows whose RoleId is -1.
            Dictionary<string, object> Param = new Dictionary<string, object>()
            {
                {"measureid", Factfieldkey},
                {"roleid", role}
            };
            // DISTINCT works on the pair of metadataid and FieldName, so one id can still appear
            // with several names. Grouping by id and taking each group's last row leaves exactly
            // one entry per id.
            var result = (from filters in Query<DTO_ImplicitFilter>(sql, Param)
                          group filters by filters.metadataid into grp
                          select grp.Last()).ToList();

            return result;
        }

        /// <summary>
        /// Gets Implicit filter by Tablename and role.
        /// </summary>
        /// <param name="tablename">The Fact table name.</param>
        /// <param name="role">The role.</param>
        /// <returns></returns>
        public List<DTO_ImplicitFilter> GetImplicitfilterbyTblName(string tablename = "", int role = -1)
        {
            // The fact table name is compared case-insensitively, because lower() is applied to
            // both the stored name and the argument.
            string sql = @"select distinct metadataid, md.FieldName from MetaDataSSOMap sso                      
								join MetaDataPaletteConfiguration md on md.FieldKey = metadataid
                                join metadatafield flt on sso.metadataid = flt.fieldkey
                                join metadatafield mes on lower(flt.FactTableName) = lower(@tablename)
                                where md.DeletedOn is null and mes.DeletedOn is null and flt.DeletedOn is null and  sso.ImplicitFilter = 1 and sso.RoleId =  @roleid";



            // A null or empty tablename is bound as DBNull. In SQL any comparison with NULL is
            // never true, so that case returns no filters.
            var Param = new Dictionary<string, object>
            {
                { "tablename", !string.IsNullOrEmpty(tablename) ? tablename : (object)DBNull.Value },
                {"roleid", role }
            };
            // Keeps one entry per metadataid, namely the last row of each group, as in
            // getimplicitfilter.
            var result = (from filters in Query<DTO_ImplicitFilter>(sql, Param)
                          group filters by filters.metadataid into grp
                          select grp.Last()).ToList();

            return result;


        }


        /// <summary>
        /// Gets the metadata fieldKey.
        /// </summary>
        /// <param name="colName">Name of the col.</param>
        /// <param name="tname">Name of the tname.</param>
        /// <param name="factGroupName">Name of the factGroup.</param>
        /// <param name="factTableName"></param>
        /// <param name="factTableJoinKey"></param>
        /// <returns></returns>
        public static int getMetadataFieldKey(string colName, string tname, string factGroupName, string factTableName = "", string factTableJoinKey = "")
        {
            var result = 0;
            try
            {
                // Requires an exact column, table and fact-group match on non-deleted fields.
                // Because the WHERE tests MDFG.FactGroupName, rows without a matching fact group
                // drop out even though the joins are LEFT JOINs.
                var selectSql = @"select Fieldkey from MetaDataField MDF
                    LEFT JOIN MetadataTable MT on MDF.fk_factTable = MT.Id
                    LEFT JOIN MetaDataFactGroup MDFG on MDFG._key = MT.fk_FactGroup
                    where DeletedOn is null and MDF.ColumnName=@colName and MDF.TableName =@tname and MDFG.FactGroupName=@factGroupName";

                // Null arguments are bound as empty strings, so they match only stored empty
                // values.
                var Param = new Dictionary<string, object>
                {
                    {"colName", colName ?? string.Empty},
                    {"tname", tname ?? string.Empty},
                    {"factGroupName", factGroupName ?? string.Empty}
                };

                // Optional conditions are appended only for non-empty arguments. Example:
                // factTableName Sales with an empty join key adds just the MT.TableName condition.
                if (!String.IsNullOrEmpty(factTableName))
                {
                    selectSql += @" and   MT.TableName=@factTableName";
                    Param.Add("factTableName", factTableName);
                }


                if (!String.IsNullOrEmpty(factTableJoinKey))
                {
                    selectSql += @" and FactTableJoinKey =@factTableJoinKey";
                    Param.Add("factTableJoinKey", factTableJoinKey);
                }
                var queryResult = Query<int>(selectSql, Param);


                // FirstOrDefault on ints gives 0 when no field matches, so a result of 0 means no
                // matching field.
                var fieldKey = queryResult.FirstOrDefault();
                result = fieldKey;



                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }


        }

        //auto generate fieldkey from 50000
        public static int GetNewMetaDataFieldKey()
        {
            // Takes the larger next key from the table named Metadata and from MetaDataField, so
            // the new key is past the maximum in both tables. Example: Metadata max 50010 gives
            // 50011, MetaDataField max 49000 gives 50000, and the method returns 50011.
            var mfkM = _getMaxMetaDataFieldKeyInTable("Metadata");
            var mfk = _getMaxMetaDataFieldKeyInTable();

            return mfkM >= mfk ? mfkM : mfk;
        }
        public static int _getMaxMetaDataFieldKeyInTable(string tableName = null)
        {
            // A null or empty tableName falls back to MetaDataField.
            var qry = "SELECT MAX(FieldKey) FROM " + (!string.IsNullOrEmpty(tableName) ? tableName : "MetaDataField");
            var max = SchemaInitHelper.runsql_returnValue(qry);
            // Worked numbers: a max of 120 gives 50000, and a max of 50000 gives 50001.
            var mfk = max >= 50000 ? max + 1 : 50000; // starting from 50000 reserved 0-50000 for existing table
            return mfk;
        }


        /// <summary>
        /// Gets the DB schema. We are using it with SQL server
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        /// <returns></returns>
        public static string GetDbSchema(string connectionString)
        {
            // Returns the schema of the first table listed for that database. Without an ORDER BY,
            // which schema comes first is not fixed when several schemas exist, and a database
            // with no tables yields null.
            var query = "SELECT TOP 1 TABLE_SCHEMA FROM INFORMATION_SCHEMA.TABLES";

            // A separate context is opened on the given connection string and is disposed by the
            // using block after the single query.
            using (FoundationsContext _ctxt = new FoundationsContext(connectionString))
            {
                string result = Query<string>(_ctxt, query).FirstOrDefault();
                return result;
            }
        }

        /// <summary>
        /// Gets the name of the data soure.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        /// <returns></returns>
        public static string GetDataSoureName(string connectionString)
        {
            try
            {
                // Only parses the connection string; no connection is opened. InitialCatalog is
                // the database name, or empty text when the string does not set one.
                SqlConnectionStringBuilder connStr = new SqlConnectionStringBuilder();
                connStr.ConnectionString = connectionString;

                return connStr.InitialCatalog;
            }
            catch (SqlException ex)
            {
                // Both catch blocks wrap the failure in a FoundationsException with the same
                // category. Only the original message text is carried over, not the exception
                // itself.
                throw new FoundationsException("SQL WITH BAD DATA", String.Format("SqlException has occoured:- {0}", ex.Message), false);
            }
            catch (Exception ex)
            {
                throw new FoundationsException("SQL WITH BAD DATA", String.Format("Could not establish connection with Database: - {0}", ex.Message), false);
            }

        }

        /// <summary>
        /// Gets the list of metadata drillthrugroups.
        /// </summary>
        /// <returns></returns>
        public static List<string> GetAllFactGroups()
        {
            // Inner joins drop drill-through sets that have no table or no fact group, so only
            // names that are actually reachable are listed.
            var query = "Select distinct MDFG.FactGroupName from MetaDataDrillThruSet MDS Inner join MetadataTable MT on MDS.fk_factTable = MT.Id inner join MetaDataFactGroup MDFG on MDFG._key=MT.fk_factGroup";



            var queryResult = Query<string>(query);
            return queryResult;
        }

        /// <summary>
        /// Gets the fieldkey values from MetaDataField.
        /// </summary>
        /// <param name="fieldKey">The field key.</param>
        /// <returns></returns>
        public static DTO_MetaDataField GetMetaDataFieldWithFieldKey(int fieldKey)
        {
            // The aliases map columns onto DTO properties with different names, e.g. _idkey to
            // FieldId and DrillThruDefault to DrillThruDefaultString. Deleted fields are skipped,
            // and no match yields null.
            var query = @"SELECT [_idkey] as FieldId
                            ,[FieldKey] ,[ColumnName] ,[TableName]
                            ,[AliasName] ,[SqlFilter] ,[FactTableName]
                            ,[FactTableJoinKey] ,[FactGroupName] 
                            ,[DrillThruType]
                            ,[DimensionTableJoinKey] 
                            ,[DrillThruDefault] As DrillThruDefaultString
                           ,[Get_filterfromFact] as GetFilterfromFact
                            ,[Fact_Filter],[fk_DrillThruTypeId],[fk_FactGroupId]
                                FROM [MetaDataField] WHERE DeletedOn is null  AND FieldKey = @fieldKey";



            var Param = new Dictionary<string, object>
                {
                        {"fieldKey", fieldKey}
                };

            var queryResult = Query<DTO_MetaDataField>(query, Param);

            return queryResult.FirstOrDefault();
        }

        /// <summary>
        /// Gets the list of unique DrillThruType.
        /// </summary>
        /// <returns></returns>
        public static List<string> GetAllDrillThruType()
        {
            // DISTINCT keeps a NULL as one entry, so the list can contain a null string.
            var query = "Select distinct DrillThruType from MetaDataDrillThruSet";


            var queryResult = Query<string>(query);
            return queryResult;
        }


        /// <summary>
        /// Gets the list of unique FromTableQuery.
        /// </summary>
        /// <returns></returns>
        public static List<string> GetAllFromTableQuery()
        {
            // As above, a NULL FromTableQuery appears once in the list as null.
            var query = "Select distinct FromTableQuery from MetaDataDrillThruSet";


            var queryResult = Query<string>(query);
            return queryResult;
        }


        /// <summary>
        /// Gets the primary key of table.
        /// </summary>
        /// <param name="tableName">Name of the table.</param>
        /// <param name="dbSchema">The dbSchema.</param>
        /// <returns></returns>
        public static string GetPrimaryKeyOfTable(string tableName, string dbSchema)
        {
            // Returns one column of the table's primary-key constraint within the given schema.
            // For a composite key only one column comes back, in no fixed order, and a table
            // without a primary key yields null.
            var query = @"SELECT TOP 1 COLUMN_NAME
                           FROM INFORMATION_SCHEMA.KEY_COLUMN_USAGE
                           WHERE OBJECTPROPERTY(OBJECT_ID(CONSTRAINT_SCHEMA + '.' + QUOTENAME(CONSTRAINT_NAME)), 'IsPrimaryKey') = 1
                           AND TABLE_NAME = @tableName  AND TABLE_SCHEMA = @dbSchema";

            var Param = new Dictionary<string, object>
                {
                    {"tableName", tableName},
                    {"dbSchema", dbSchema}
                };
            var queryResult = Query<string>(query, Param);
            return queryResult.FirstOrDefault();

        }


        public static DTO_MetaData GetMetadataDetails(int drillthruSetId, string columnName, int metadataId = -1, string aliasname = "")
        {
            // Each ISNULL prefers the drill-through column's own value and falls back to the
            // palette configuration or the field record. Example: a null mdsc.DataType takes
            // m.DataType.
            var Query = @"SELECT  LTRIM(RTRIM(ISNULL(mdsc.FieldName, m.FieldName))) AS 
                         FieldName, mdsc.MetaDataId  as FieldKey,
                        LTRIM(RTRIM(ISNULL(mdsc.DataType, m.DataType))) as DataTypeString,
                        LTRIM(RTRIM(ISNULL(mdsc.ColumnName,mf.ColumnName))) as SqlColumnName1
                        FROM MetaDataDrillThruSetColumn mdsc
                          LEFT JOIN MetaDataPaletteConfiguration m ON m.FieldKey = mdsc.MetaDataId
                          left join MetaDataDrillThruSet mds on mdsc.MetaDataDrillThruSetId=mds.id
                         left join MetaDataField mf on  mf.FieldKey = mdsc.MetaDataId
                        ";
            var Param = new Dictionary<string, object>();
            // The MetaDataTable join is added only for an alias search, because only that
            // condition refers to md.
            if (!string.IsNullOrEmpty(aliasname))
            {
                Query = Query + " left join MetaDataTable md on md.TableName=mf.TableName";
            }
            // columnName takes precedence. metadataId is used only when columnName is empty and
            // the id is above -1. With neither of them and no alias there is no WHERE, and the
            // first row of the whole join is returned.
            if (!string.IsNullOrEmpty(columnName))
            {
                Query = Query + " WHERE mf.DeletedOn is null  AND m.DeletedOn is null and  mds.Id = " + drillthruSetId.ToString() + " and LTRIM(RTRIM(ISNULL(mdsc.ColumnName, mf.ColumnName)))=@columnName";
                Param.Add("columnName", columnName);
            }
            else if (metadataId > -1)
            {
                Query = Query + " WHERE mf.DeletedOn is null  AND m.DeletedOn is null and  mds.Id = " + drillthruSetId.ToString() + " and  LTRIM(RTRIM(ISNULL(mdsc.MetaDataId, mf.FieldKey)))=" + metadataId.ToString();
            }
            if (!string.IsNullOrEmpty(aliasname))
            {
                // Chooses " and" when a WHERE already exists and " WHERE" otherwise. Example:
                // empty columnName, metadataId -1 and alias X start the clause with WHERE.
                Query = Query + ((!string.IsNullOrEmpty(columnName) || metadataId > -1) ? " and" : " WHERE") + " LTRIM(RTRIM(ISNULL( mf.AliasName, md.AliasName)))=@aliasname";
                Param.Add("aliasname", aliasname);
            }

            // Returns null when no row matches.
            return Query<DTO_MetaData>(Query, Param).FirstOrDefault();

        }

        public static int GetMetadataFilter(string displayText, string datatype)
        {
            // The data type is compared case-insensitively on both sides. displayText may be null
            // and is then treated as empty, but datatype must not be null because ToLower is
            // called on it.
            string sql = "select Id from MetaDataFilter where DisplayText ='" + (displayText ?? string.Empty).Replace("'", "''") + "' and LOWER(DataType)='" + datatype.ToLower().Replace("'", "''") + "'";
            var result = SchemaInitHelper.runsql_returnValue(sql);
            return result;
        }


        public static List<string> GetDrillThruTypes()
        {
            // Lists the distinct type names that are referenced by at least one drill-through set,
            // read from the type table through the inner join.
            var query = @"SELECT distinct 
                                  MDTT.[DrillThruType]
                                  FROM [dbo].[MetaDataDrillThruSet] MDS Inner join MetaDataDrillThruType MDTT on MDS.fk_DrillThruType = MDTT._key";



            var queryResult = Query<string>(query).ToList();

            return queryResult;
        }

        /// <summary>
        /// Inserts a MetadataFilter row with the statement held in sqlInsertMetaDataFilter, but
        /// only when no row shares its DisplayText. It then always checks whether the stored SQL
        /// condition still matches.
        /// </summary>
        public static void InsertCustomFilters(DTO_FilterValue filter)
        {
            var Param = new Dictionary<string, object>
            {
                { "dataType", filter.DataType.ToString() },
                { "filterCondition" , filter.FilterCondition},
                { "displayText", filter.DisplayText},
                { "available", filter.Available},
                { "keyValue", filter.KeyValue},
                { "displayOrder", filter.DisplayOrder},
                { "sqlFilterCondition", filter.SqlFilterCondition}
            };
            // Duplicates are judged by DisplayText alone, so a filter with the same text but a
            // different data type is not inserted.
            var filterCount = Query<int>(@"Select count(Id) from MetadataFilter
                                      Where  DisplayText = @displayText", new Dictionary<string, object> { { "displayText", filter.DisplayText } }).FirstOrDefault();
            if (filterCount == 0)
            {
                int result = Execute(sqlInsertMetaDataFilter, Param);
                
            }
            // Runs on both paths, so an existing filter with the same display text gets its SQL
            // condition updated when it differs.
            CheckAndUpdateFilter(filter);

        }


        public static int CheckAndUpdateFilter(DTO_FilterValue filter)
        {
            var query = @"Select Id,SqlFilterCondition,DisplayText from MetadataFilter where DisplayText = @displayText";
            Dictionary<string, object> Param = new Dictionary<string, object>()
            {
               {"displayText",filter.DisplayText},
            };
            // When several rows share the display text, the first one returned is the one compared
            // and updated.
            var checkFilterCondition = Query<DTO_FilterValue>(query, Param).FirstOrDefault();

            var QueryForSQLConditionUpdate = @" update MetadataFilter set sqlFilterCondition=@sqlFilterCondition where Id=@Id";
            Param = new Dictionary<string, object>()
            {
               {"sqlFilterCondition",filter.SqlFilterCondition},
            };
            // Updates only when a row exists and the conditions differ ignoring case; two nulls
            // count as equal. Example: stored a = 1 against new A = 1 returns -1 without an
            // update.
            if (checkFilterCondition != null && (!string.Equals(filter.SqlFilterCondition?.ToLower(), checkFilterCondition.SqlFilterCondition?.ToLower())))
            {
               // Id is added only on the update path, after the dictionary was rebuilt for the
               // update statement.
               Param.Add("Id", checkFilterCondition.Id);
               var result= Execute(QueryForSQLConditionUpdate, Param);
                return result;

            }
            else
                return -1;            
        }
        public static List<DTO_MetaDataField> GetMetadatasUsingFactTable()
        {
            // Lists non-deleted fields that have both a fact table name and a join key and whose
            // IsFactColNonNullable flag is 0, using the same column aliases as
            // GetMetaDataFieldWithFieldKey.
            var query = @"SELECT [_idkey] as FieldId
                            ,[FieldKey] ,[ColumnName] ,[TableName]
                            ,[AliasName] ,[SqlFilter] ,[FactTableName]
                            ,[FactTableJoinKey] ,[FactGroupName] 
                            ,[DrillThruType]
                            ,[DimensionTableJoinKey] 
                            ,[DrillThruDefault] As DrillThruDefaultString
                           ,[Get_filterfromFact] as GetFilterfromFact
                            ,[Fact_Filter],[fk_DrillThruTypeId],[fk_FactGroupId]
                                FROM [MetaDataField] WHERE DeletedOn is null  AND FactTableName IS NOT NULL  AND FactTableJoinKey  IS NOT NULL
						  and IsFactColNonNullable =0";

            var queryResult = Query<DTO_MetaDataField>(query).ToList();

            return queryResult;
        }

        public static DTO_TableColDetails GetColumnDetails(string tableName, string columnName, string uniondataSQL = null)
        {

            // Returns the column's nullability and default value. Tables and columns are joined on
            // the table name only, so same-named tables in different schemas can both contribute
            // rows, and FirstOrDefault keeps the first one.
            var query = @"select  c.Is_Nullable,COLUMN_DEFAULT
            from information_schema.tables t join information_schema.columns c
            on t.Table_Name = c.Table_Name
            where t.table_name = @tablename and c.column_name=@colname";

            if (!string.IsNullOrEmpty(uniondataSQL))
            {
               // The extra SQL is appended after UNION and must return two compatible columns.
               // UNION removes duplicates, and the method returns the first row of the combined
               // set.
               query =  query + @" union " + uniondataSQL;
            }


            Dictionary<string, object> Param = new Dictionary<string, object>()
            {
               {"tablename",tableName},
                { "colname",columnName}
            };

            var result = Query<DTO_TableColDetails>(query, Param).FirstOrDefault();
            return result;

        }

    }
}
