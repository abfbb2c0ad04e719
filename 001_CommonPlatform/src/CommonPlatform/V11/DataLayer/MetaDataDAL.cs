/*
 * Reads drill-through column settings and value bins for metadata fields from the database and
 * maps them into DTOs. GetMetaDataDrillThruColumns runs one large query that works out, for each
 * column, the table, alias and key needed to left-join it, plus any table it is reached through.
 * GetMetaDataBinList merges bins mapped to a field in the database with the built-in bins from
 * _internaldefaultmatchbinlist that share the field's data type. GetMetaDataBin checks that
 * built-in list before querying, and attaches the detail rows from GetMetaDataBinDetail to a bin
 * read from the database. Blank CanDrillThru values read from the database become "Y".
 */
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using static ValtaTo.Utilities.Helper;


namespace Foundations.CommonPlatform.DataLayer
{
    //Metadata Columns with Optionsets, list of values, etc...all pertain to MetaDataPaletteConfiguration
    public partial class MetaDataDAL : BaseDAL
    {
        /// <summary>
        /// Returns the live (DeletedOn null) columns of one drill-through set, ordered by
        /// DisplayOrder then column Id, or an empty list when the set has none. Each DTO carries
        /// two join descriptions. SqlTableName1, SqlAliasName1, SqlTableName1_PK and SqlColumnName1
        /// describe the table holding the column. SqlFactTableName, SqlFactTableAliasName and
        /// SqlFactTableJoinKey describe the table it is joined through. The query returns null for
        /// that second group when the column already lives in the set's FromTableQuery table.
        /// </summary>
        public static List<DTO_MetadataDrillThruColumn> GetMetaDataDrillThruColumns(int metaDataDrillThruSetId)
        {
            List<DTO_MetadataDrillThruColumn> dtoMDTCCollection = new List<DTO_MetadataDrillThruColumn>();

            // The set id is an int, so concatenating it puts only digits into the statement.
            // Columns with a MetaDataId take names from MetaDataField (mdf_mdsc) and
            // MetaDataPaletteConfiguration (m); columns without one rely on their own TableName,
            // ColumnName and fk_TableName. Text settings are null-replaced with '' and trimmed in
            // SQL, and DataType falls back from the column to the palette configuration to
            // 'HLText'. DISTINCT collapses identical rows repeated by the relation left joins. A
            // column with a MetaDataId is kept only if its field's fact table is in the same fact
            // group as the set's fact table.
            string sqlStatement = @"select	distinct 
										mdf_mdsc.FieldKey as MetaDataId
                                        , mdf_mdsc.IsFactColNonNullable
                                        , LTRIM(RTRIM(isnull(mdsc.EmptyColor, ''))) as EmptyColor
                                        , LTRIM(RTRIM(isnull(mdsc.DisplayFormat, ''))) as DisplayFormat
                                        , LTRIM(RTRIM(isnull(mdsc.javascriptTarget, ''))) as JavascriptTarget,
                                        LTRIM(RTRIM(isnull(mdsc.JavascriptTargetParams, ''))) as javascriptTargetParams, 
                                        LTRIM(RTRIM(isnull(mdsc.hideInDrillThru, ''))) as hideInDrillThru, 
                                        LTRIM(RTRIM(isnull(mdsc.EncryptforMDSCId, ''))) as EncryptforMDSCId, 
                                        LTRIM(RTRIM(isnull(mdsc.DisplayTruncateColumn, ''))) as DisplayTruncateColumn, 
                                        mdsc.fk_ocvid as OCVId
                                        ,COALESCE(mdsc.DataType, m.DataType, 'HLText') as Datatype
                                        
                                        ,  LTRIM(RTRIM(isnull(mdsc.ColumnName, mdf_mdsc.ColumnName)))            as leftjoincolumnname 
                                        ,  LTRIM(RTRIM(isnull(mdsc.FieldName, m.FieldName)))                 as displaycolumnname
                                        , 'left join ' as sqlkeyword1, 
                                        LTRIM(RTRIM(isnull(mdf_mdsc.TableName, mdsc.TableName)))             as leftjointablename
                                        , case when mdf_mdsc.TableName is not null then  LTRIM(RTRIM(isnull(mdf_mdsc.AliasName, mdf_mt.aliasname)))
                                         else  LTRIM(RTRIM(isnull(mdsc_mt.AliasName,mds_mt.AliasName))) end        as leftjoinalias
                                        , ' on ' as sqlkeyword2
                                        , case when mdf_mdsc.TableName is not null then  LTRIM(RTRIM(isnull(mdf_mdsc.AliasName, mdf_mt.aliasname)))
                                        else  LTRIM(RTRIM(mdsc_mt.AliasName)) end
														as leftjoinalias_againdot
                                        , case when mdf_mdsc.TableName is not null then mdf_mt.PrimaryKeyName else  LTRIM(RTRIM(mdsc_mt.PrimaryKeyName))
                                        end as leftjoinpk
                                        , ' = ' as sqlkeyword3
										, case 
											when mdsc.MetaDataId is not null and UPPER(mdf_mdsc.TableName) = UPPER(mds.FromTableQuery) then null
											when mdsc.MetaDataId is not null and mdf_mdsc.FactTableJoinKey is null
														then  LTRIM(RTRIM(mdf_mdsc_rr.TableName))
											when mdsc.MetaDataId is not null and UPPER(mdf_mdsc.FactTableName) = UPPER(mds.FromTableQuery)
														then  LTRIM(RTRIM(mds.FromTableQuery))
											when mdsc.MetaDataId is null and UPPER(mdsc.TableName) = UPPER(mds.FromTableQuery) then null
											when mdsc.MetaDataId is null and UPPER(mdsc.TableName) <> UPPER(mds.FromTableQuery) then 
														  LTRIM(RTRIM(mds.FromTableQuery))
                                            WHEN mdsc.MetaDataId IS NOT NULL
                                            AND mdf_mdsc.FactTableName IS NOT NULL
                                                THEN  LTRIM(RTRIM(mdf_mdsc.FactTableName))
											else null 
										end as jointable
										, 
										case 
                                            when mdsc.MetaDataId is not null and UPPER(mdf_mdsc.TableName) = UPPER(mds.FromTableQuery) then null
											when mdsc.MetaDataId is not null and mdf_mdsc.FactTableJoinKey is null
														then  LTRIM(RTRIM(mdf_mdsc_rr_mt.AliasName))
											when mdsc.MetaDataId is not null and UPPER(mdf_mdsc.FactTableName) = UPPER(mds.FromTableQuery)
														then  LTRIM(RTRIM(mds_mt.AliasName))
											when mdsc.MetaDataId is null and UPPER(mdsc.TableName) = UPPER(mds.FromTableQuery) then null
											when mdsc.MetaDataId is null and UPPER(mdsc.TableName) <> UPPER(mds.FromTableQuery) then  LTRIM(RTRIM(mds_mt.AliasName))
											 WHEN mdsc.MetaDataId IS NOT NULL
                                                AND mdf_mdsc.FactTableName IS NOT NULL
                                           THEN (SELECT DISTINCT Aliasname from MetaDataTable where UPPER(LTRIM(RTRIM(TableName)))=UPPER(LTRIM(RTRIM(mdf_mdsc.FactTableName))))
                                            else null 
										end as jointablealias
										,case 
                                            when mdsc.MetaDataId is not null and UPPER(mdf_mdsc.TableName) = UPPER(mds.FromTableQuery) then null
											when mdsc.MetaDataId is not null and mdf_mdsc.FactTableJoinKey is null
														then  LTRIM(RTRIM(mdf_mdsc_rr.FK_Name))
											when mdsc.MetaDataId is not null and UPPER(mdf_mdsc.FactTableName) = UPPER(mds.FromTableQuery)
														then  LTRIM(RTRIM(mdf_mdsc.FactTableJoinKey))
											when mdsc.MetaDataId is null and UPPER(mdsc.TableName) = UPPER(mds.FromTableQuery) then null
											when mdsc.MetaDataId is null and UPPER(mdsc.TableName) <> UPPER(mds.FromTableQuery) then LTRIM(RTRIM(mdsc_rr.FK_Name))
                                            WHEN mdsc.MetaDataId IS NOT NULL
                                            AND mdf_mdsc.FactTableJoinKey IS NOT NULL
                                       THEN  LTRIM(RTRIM(mdf_mdsc.FactTableJoinKey))
											else null 
										end as join_fk
									, mdsc.DisplayOrder	as DisplayOrder		
                                    , mdsc.Id as MDSColumnId
                                    from 
                                    MetaDataDrillThruSetColumn mdsc
									inner join MetaDataDrillThruSet mds on mds.Id = mdsc.MetaDataDrillThruSetId 
									inner join MetadataTable mds_mt on  mds.fk_FactTable= mds_mt.Id 
                                    left join MetaDataField mdf_mdsc on mdf_mdsc.FieldKey = mdsc.MetaDataId 
                                    left join MetaDataPaletteConfiguration m on m.Fieldkey = mdsc.MetadataId
                                    left join MetaDataTable mdf_mt on  UPPER(LTRIM(RTRIM(mdf_mt.TableName))) =  UPPER(LTRIM(RTRIM(mdf_mdsc.TableName)))
                                    
                                    left join MetaDataTable mdsc_mt on  
                                    mdsc_mt.Id = case 
														when mdsc.MetaDataId is not null then  LTRIM(RTRIM(mdf_mdsc.fk_factTable))
														when mdsc.MetaDataId is null then mdsc.fk_TableName
														end
									left join MetaDataField joinkey_mdf 
															on joinkey_mdf.fk_FactTable = case 
																	when mdsc.MetaDataId is not null then  LTRIM(RTRIM(mdf_mdsc.fk_FactTable))
																	when mdsc.MetaDataId is  null then  LTRIM(RTRIM(mdsc_mt.Id))
																	end and joinkey_mdf.fk_FactTable is not null
									left join MetadataTable mfact_mt on mfact_mt.Id= joinkey_mdf.fk_FactTable and mfact_mt.fk_FactGroup = mds_mt.fk_FactGroup
                                    left join MetadataTableRelation mds_rr on  LTRIM(RTRIM(mds_rr.fk_TableName)) =  LTRIM(RTRIM(mds.fk_FactTable))
									left join MetadataTableRelation mdf_mdsc_rr on  LTRIM(RTRIM(mdf_mdsc_rr.fk_RelatedTableName)) = LTRIM(RTRIM(mdf_mdsc.fk_TableName))
																and  LTRIM(RTRIM(mdf_mdsc_rr.fk_TableName)) =  LTRIM(RTRIM(mds.fk_FactTable))
									left join MetaDataTable mdf_mdsc_rr_mt on  LTRIM(RTRIM(mdf_mdsc_rr_mt.Id)) =  LTRIM(RTRIM(mdf_mdsc_rr.fk_TableName))
									left join MetadataTableRelation mdsc_rr on  LTRIM(RTRIM(mdsc_rr.fk_TableName)) =  LTRIM(RTRIM(mdsc.fk_TableName))
                                    where
                                    (mdsc.MetaDataId is NULL or mfact_mt.fk_FactGroup is not null) AND  -- need this condition for NTP drillthrus which have custom configurations without metadatas
                                    m.DeletedOn is null AND mdf_mdsc.DeletedOn is null 
									AND joinkey_mdf.DeletedOn is null
									AND mds.Id = " + metaDataDrillThruSetId.ToString() + @"
                                    and mdsc.DeletedOn is null                                    
                                    order by mdsc.DisplayOrder,mdsc.Id";

            // The instance created here is replaced at the top of each iteration, so every row
            // gets its own DTO and no two list entries share an object.
            DTO_MetadataDrillThruColumn mdtc = new DTO_MetadataDrillThruColumn();
            foreach (DataRow dr in Helper.GetDataSetRows(Query(sqlStatement)))
            {
                mdtc = new DTO_MetadataDrillThruColumn();
                mdtc.EmptyColor = Helper.ConvertToString(Helper.GetDataRowFieldValue(dr, "EmptyColor")).Trim();
                mdtc.JavascriptTarget = Helper.ConvertToString(Helper.GetDataRowFieldValue(dr, "JavascriptTarget")).Trim();
                mdtc.DisplayFormat = Helper.ConvertToString(Helper.GetDataRowFieldValue(dr, "DisplayFormat")).Trim();
                mdtc.javascriptTargetParams = Helper.ConvertToString(Helper.GetDataRowFieldValue(dr, "javascriptTargetParams")).Trim();
                mdtc.hideInDrillThru = Helper.ConvertToBool(Helper.GetDataRowFieldValue(dr, "hideInDrillThru"));
                mdtc.EncryptforMDSCId = Helper.ConvertToInt32(Helper.GetDataRowFieldValue(dr, "EncryptforMDSCId"));
                mdtc.fk_ocvid = Helper.ConvertToInt32(Helper.GetDataRowFieldValue(dr, "OCVId"));
                // DataType is parsed into HLDataType and turned back into text, so the stored
                // string is the member name as HLDataType spells it; the query's 'HLText' fallback
                // keeps a missing type from reaching the parse.
                mdtc.DataType = Helper.EnumParse<HLDataType>(Helper.ConvertToString(Helper.GetDataRowFieldValue(dr, "DataType")), true).ToString();
                mdtc.DisplayOrder = Helper.ConvertToInt32(Helper.GetDataRowFieldValue(dr, "DisplayOrder"));
                //1st set of columns are there to form left joins for the drillthru from NTP reports
                mdtc.SqlTableName1 = Helper.ConvertToString(Helper.GetDataRowFieldValue(dr, "leftjointablename")).Trim();
                // When the field has a TableName, the alias is the field's AliasName or else the
                // alias of the MetaDataTable whose name matches that table. Otherwise it is the
                // column table's alias or else the set's fact table alias. Both alias properties
                // are uppercased; table and column names keep their case.
                mdtc.SqlAliasName1 = Helper.ConvertToString(Helper.GetDataRowFieldValue(dr, "leftjoinalias")).Trim().ToUpper();
                mdtc.SqlColumnName1 = Helper.ConvertToString(Helper.GetDataRowFieldValue(dr, "leftjoincolumnname")).Trim();

                mdtc.FieldName = Helper.ConvertToString(Helper.GetDataRowFieldValue(dr, "displaycolumnname")).Trim();

                mdtc.MetaDataId = Helper.ConvertToInt32(Helper.GetDataRowFieldValue(dr, "MetaDataId"));
                // leftjoinpk is the PrimaryKeyName of the field's table. When the field has no
                // TableName, it comes from the mdsc_mt table instead: the field's fact table, or
                // the column's fk_TableName when the column has no MetaDataId.
                mdtc.SqlTableName1_PK = Helper.ConvertToString(Helper.GetDataRowFieldValue(dr, "leftjoinpk")).Trim();

                // The jointable CASE branches are tested in order, all name comparisons
                // case-insensitive. It is null when the field's table, or without MetaDataId the
                // column's table, equals FromTableQuery. With no FactTableJoinKey it is the
                // TableName of the relation linking the field's table to the set's fact table. It
                // is FromTableQuery when FactTableName matches it or the column's table differs,
                // otherwise FactTableName. jointablealias and join_fk follow the same branches.
                // Example: a column without MetaDataId on Orders in a set whose FromTableQuery is
                // Sales gets jointable Sales and join_fk from Orders' relation row.
                mdtc.SqlFactTableName = Helper.ConvertToString(Helper.GetDataRowFieldValue(dr, "jointable")).Trim();
                mdtc.SqlFactTableAliasName = Helper.ConvertToString(Helper.GetDataRowFieldValue(dr, "jointablealias")).Trim().ToUpper();
                mdtc.SqlFactTableJoinKey = Helper.ConvertToString(Helper.GetDataRowFieldValue(dr, "join_fk")).Trim();
                mdtc.IsFactColNonNullable = Helper.ConvertToBool(Helper.GetDataRowFieldValue(dr, "IsFactColNonNullable"));
                mdtc.MDSColumnId = Helper.ConvertToInt32(Helper.GetDataRowFieldValue(dr, "MDSColumnId"));
                mdtc.DisplayTruncateColumn = Helper.ConvertToBool(Helper.GetDataRowFieldValue(dr, "DisplayTruncateColumn"));
                dtoMDTCCollection.Add(mdtc);
            }
            return dtoMDTCCollection;
        }


        /// <summary>
        /// Returns the bins that can group values of one metadata field. Database bins come from
        /// MetaDataBinMap rows for the field, and only when its palette configuration is live and
        /// of type HLSearchList, HLList, HLDuration or HLDate; otherwise that part is empty.
        /// Built-in bins for the field's data type are appended after the database bins.
        /// </summary>
        public static List<DTO_MetaDataBin> GetMetaDataBinList(int metadataId)
        {

            // FieldNameSuffix strips the literal text ColumnName from SqlColumnText, while
            // GetMetaDataBin strips [FieldName], so the two methods can give different suffixes
            // for the same bin.
            string sqlStatement = @"Select 
								M.FieldKey,
								M.FieldName,
                        --M.SqlDataType as mSqlDataType,
								M.RankOrganizer,
                MB.Id, 
                MB.Name,
                MB.Description,
                MB.DefaultBin,
				MB.BinType as BinTypetoEnum,
				MB.SqlDataType as SqlDataTypetoEnum,
                Replace(SqlColumnText,'ColumnName','') as FieldNameSuffix,
                MB.SortOrder as SortOrdertoEnum,
                MB.CanDrillThru
        from 
        MetaDataPaletteConfiguration M
        inner join MetaDataBinMap MBM on MBM.MetaDataId = M.FieldKey
        inner join MetaDataBin MB on MB.Id = MBM.MetaDataBinId 
        where M.DeletedOn is null AND M.FieldKey = @MetaDataId and M.DataType in ('HLSearchList', 'HLList', 'HLDuration','HLDate') ";

            int countOfItems = 0;
            string itemName = string.Empty;
            // The field id is passed as a parameter rather than concatenated into the statement.
            Dictionary<string, object> parameters = new Dictionary<string, object> { { "metadataId", metadataId } };

            var resultsFromMetaDataBin = Query<DTO_MetaDataBin>(sqlStatement, parameters);
            List<DTO_MetaDataBin> myresultsForMetaDataBin = new List<DTO_MetaDataBin>();
            List<DTO_MetaDataBin> mymetadataBinListToReturn = new List<DTO_MetaDataBin>();
            // AddRange enumerates the query result once into a list before the loop works over it.
            myresultsForMetaDataBin.AddRange(resultsFromMetaDataBin);

            foreach (DTO_MetaDataBin myDTO_MetaDataBin in myresultsForMetaDataBin)
            {

                // A fresh DTO is built per row, so returned bins do not share objects with the
                // query result.
                var item = new DTO_MetaDataBin();
                item.Id = myDTO_MetaDataBin.Id;
                item.Name = myDTO_MetaDataBin.Name;
                // Rows with a positive Id are copied as they are; rows with Id 0 or below add an
                // entry only through the Top 10 and Bottom 10 branches below.
                if (item.Id > 0)
                {
                    item.Description = myDTO_MetaDataBin.Description;
                    item.Default = myDTO_MetaDataBin.Default;
                    item.BinType = myDTO_MetaDataBin.BinType;
                    item.SqlDataType = myDTO_MetaDataBin.SqlDataType;
                    item.FieldNameSuffix = myDTO_MetaDataBin.FieldNameSuffix;
                    item.SortOrder = myDTO_MetaDataBin.SortOrder;
                    item.CanDrillThru = myDTO_MetaDataBin.CanDrillThru;
                    // A blank CanDrillThru is normalised to "Y".
                    if (item.CanDrillThru == "") item.CanDrillThru = "Y";

                    mymetadataBinListToReturn.Add(item);
                }
                else
                {
                    // For a row with a negative Id the placeholder is set to null; an entry is
                    // added only when countOfItems is -1 or -2, each branch building its own new
                    // DTO.
                    var extraItem = new DTO_MetaDataBin();
                    if (item.Id < 0)
                    {
                        extraItem = null;
                    }
                    // The Top 10 entry gets Id -1 and a name of "Top 10 " plus itemName; it is
                    // never the default, has an empty FieldNameSuffix, and copies the rest from
                    // the current row.
                    if (countOfItems == -1)
                    {
                        extraItem = new DTO_MetaDataBin();
                        extraItem.Id = -1;

                        extraItem.Name = "Top 10 " + itemName;
                        extraItem.Description = myDTO_MetaDataBin.Description;
                        extraItem.Default = false;

                        // If reading BinType from the row throws, the error is logged through
                        // ErrorHandler and the entry falls back to BinType.NoBins instead of
                        // aborting the whole list.
                        try
                        {
                            extraItem.BinType = myDTO_MetaDataBin.BinType;
                        }
                        catch (Exception ex)
                        {
                            ErrorHandler.AppHandleError(ex, "jdoe: we need an API to update schema on fly, alter table, table name, add or delete, columnname, column type, length, defaultvalue", string.Empty, string.Empty);
                            extraItem.BinType = BinType.NoBins;
                        }
                        extraItem.SqlDataType = myDTO_MetaDataBin.SqlDataType;
                        extraItem.FieldNameSuffix = "";
                        extraItem.SortOrder = myDTO_MetaDataBin.SortOrder;
                        extraItem.CanDrillThru = myDTO_MetaDataBin.CanDrillThru;
                        if (extraItem.CanDrillThru == "") extraItem.CanDrillThru = "Y";
                        mymetadataBinListToReturn.Add(extraItem);
                    }

                    // Built like the Top 10 entry, with Id -2 and a "Bottom 10 " name prefix.
                    if (countOfItems == -2)
                    {
                        extraItem = new DTO_MetaDataBin();
                        extraItem.Id = -2;

                        extraItem.Name = "Bottom 10 " + itemName;
                        extraItem.Description = myDTO_MetaDataBin.Description;
                        extraItem.Default = false;
                        try
                        {
                            extraItem.BinType = myDTO_MetaDataBin.BinType;
 
                        }
                        catch (Exception ex)
                        {
                            ErrorHandler.AppHandleError(ex, "jdoe: we need an API to update schema on fly, alter table, table name, add or delete, columnname, column type, length, defaultvalue", string.Empty, string.Empty);
                            extraItem.BinType = BinType.NoBins;
                        }
                        extraItem.SqlDataType = myDTO_MetaDataBin.SqlDataType;
                        extraItem.FieldNameSuffix = "";
                        extraItem.SortOrder = myDTO_MetaDataBin.SortOrder;
                        extraItem.CanDrillThru = myDTO_MetaDataBin.CanDrillThru;
                        if (extraItem.CanDrillThru == "") extraItem.CanDrillThru = "Y";
                        mymetadataBinListToReturn.Add(extraItem);
                    }
                }
            }

            // GetMetaData supplies the field's DataType; when it returns null, only the database
            // bins are returned and no default is picked.
            DTO_MetaData dtoMetaData = GetMetaData(metadataId);

            if (dtoMetaData != null)
            {
                //add new bins only for the current datatype
                var myDtometadataBin = _internaldefaultmatchbinlist.Cast<DTO_MetaDataBin>().Where(abin => abin.DataType == dtoMetaData.DataType).ToList();
                // These built-in bins are the same objects held in _internaldefaultmatchbinlist,
                // not copies.
                mymetadataBinListToReturn.AddRange(myDtometadataBin);

                //Metadata->Drillthru explorer ddrop down to enable 'brinvalue'
                if (dtoMetaData.DataType == HLDataType.HLNumeric && mymetadataBinListToReturn.Where(e => e.Default).Count() == 0)
                {
                    // For a numeric field with no default bin among database or built-in bins, the
                    // bin with Id 40905 becomes the default if present. When that bin came from
                    // the built-in list, this sets Default on the shared object, so later callers
                    // see it as default too.
                    DTO_MetaDataBin DefaultDTO_MetaDataBin = mymetadataBinListToReturn.Where(e => e.Id == 40905).FirstOrDefault();
                    if (DefaultDTO_MetaDataBin != null)
                    {
                        DefaultDTO_MetaDataBin.Default = true;
                    }
                }
            }
            return mymetadataBinListToReturn;
        }


        /// <summary>
        /// Returns a bin by Id: null for 0, the shared built-in instance when
        /// _internaldefaultmatchbinlist has that Id, otherwise the MetaDataBin row with its
        /// details. When no row matches, the result is an empty DTO rather than null.
        /// </summary>
        public static DTO_MetaDataBin GetMetaDataBin(int metadataBinId, int metaDataId)
        {
            if (metadataBinId == 0) return null;
            DTO_MetaDataBin dto_MetaDataBin = null;
            foreach (DTO_MetaDataBin abin in _internaldefaultmatchbinlist)
            {
                // The search stops at the first built-in bin with a matching Id.
                if (abin.Id == metadataBinId) { dto_MetaDataBin = abin; break; }
            }
            if (dto_MetaDataBin != null) return dto_MetaDataBin;

            // Unlike GetMetaDataBinList, this query reads the bin's own DataType, SqlColumn,
            // SqlColumnText and SqlGroupNumber, and the suffix removes the [FieldName] token.
            string sqlStatement = @"
                                    Select 
                                                MB.Id,
                                                MB.Name,
                                                MB.Description,
                                                DataType as DataTypetoEnum,
                                                SqlDataType as SqlDataTypetoEnum,
                                                SqlColumn as SqlColumnName,
                                                SqlColumnText,
                                                SqlGroupNumber,
                                                MB.DefaultBin,
                                                MB.BinType as BinTypetoEnum,
						                        MB.SortOrder as SortOrdertoEnum,
                                                MB.CanDrillThru,
                                                Replace(MB.SqlColumnText,'[FieldName]','') as FieldNameSuffix
                                                from 
                                                MetaDataBin MB
                                                WHERE  MB.Id = @metadataBinId ";
            Dictionary<string, object> dictParams = new Dictionary<string, object> { { "metadataBinId", metadataBinId } };

            var dbresults = Query<DTO_MetaDataBin>(sqlStatement, dictParams);
            DTO_MetaDataBin dto_MetaDataBinfromDatabase = new DTO_MetaDataBin();

            // Each row replaces the previous result, so with several rows the last one is
            // returned; with none, the empty DTO created above is returned.
            foreach (DTO_MetaDataBin myMetaDataBin in dbresults)
            {
                dto_MetaDataBinfromDatabase = new DTO_MetaDataBin();

                dto_MetaDataBinfromDatabase.Id = Helper.ConvertToInt32(myMetaDataBin.Id);
                dto_MetaDataBinfromDatabase.Name = Helper.ConvertToString(myMetaDataBin.Name).Trim();
                dto_MetaDataBinfromDatabase.Description = Helper.ConvertToString(myMetaDataBin.Description).Trim();
                // BinType and SortOrder are parsed from trimmed text; DataType and SqlDataType go
                // to Helper.EnumParse untrimmed.
                dto_MetaDataBinfromDatabase.BinType = Helper.EnumParse<BinType>(Helper.ConvertToString(myMetaDataBin.BinType).Trim(), false);

                dto_MetaDataBinfromDatabase.DataType = Helper.EnumParse<HLDataType>(myMetaDataBin.DataType, false);
                dto_MetaDataBinfromDatabase.SqlColumnName = Helper.ConvertToString(myMetaDataBin.SqlColumnName).Trim();
                dto_MetaDataBinfromDatabase.SqlColumnText = Helper.ConvertToString(myMetaDataBin.SqlColumnText).Trim();
                dto_MetaDataBinfromDatabase.SqlGroupNumber = Helper.ConvertToString(myMetaDataBin.SqlGroupNumber).Trim();
                dto_MetaDataBinfromDatabase.SqlDataType = Helper.EnumParse<SqlDataType>(myMetaDataBin.SqlDataType, false);
                dto_MetaDataBinfromDatabase.Default = Helper.ConvertToBool(myMetaDataBin.DefaultBin);
                dto_MetaDataBinfromDatabase.FieldNameSuffix = Helper.ConvertToString(myMetaDataBin.FieldNameSuffix).Trim();
                dto_MetaDataBinfromDatabase.SortOrder = Helper.EnumParse<SortOrder>(Helper.ConvertToString(myMetaDataBin.SortOrder).Trim(), false);
                dto_MetaDataBinfromDatabase.CanDrillThru = Helper.ConvertToString(myMetaDataBin.CanDrillThru).Trim();
                if (dto_MetaDataBinfromDatabase.CanDrillThru == "") dto_MetaDataBinfromDatabase.CanDrillThru = "Y";
                // Details cost one further query per bin read from the database; built-in bins
                // returned earlier keep whatever BinDetail they already hold.
                dto_MetaDataBinfromDatabase.BinDetail = GetMetaDataBinDetail(metadataBinId);
            }
            return dto_MetaDataBinfromDatabase;
        }


        /// <summary>
        /// Returns the detail rows of one bin ordered by GroupNumber, or an empty list when the bin
        /// has none; GetMetaDataBin calls it to fill BinDetail.
        /// </summary>
        public static List<DTO_MetaDataBinDetail> GetMetaDataBinDetail(int metadataBinId)
        {
            //below first column displaytext is used for SetLined scores and 
            //Explorere column headers, but for SetLined column headers, we have 
            //another extended attribute where we define custom text for set lined
            //column headers,
            //NOTE: DONT also use the fullText assignment in MetaDataBinDetail for 
            //lined score column headers

            List<DTO_MetaDataBinDetail> binDetails = new List<DTO_MetaDataBinDetail>();
            // The bin id is an int, so concatenation adds only digits; ordering by GroupNumber
            // hands the groups to callers in sequence.
            string sqlStatement = @"SELECT Id, MetaDataBinId, GroupNumber, DisplayText, SqlFilter as SqlFiltertoEmpty, CanDrillThru as CanDrillThru
                            FROM MetaDataBinDetail mdbd
                            WHERE mdbd.MetaDataBinId =  " + metadataBinId.ToString() + " ORDER BY mdbd.GroupNumber ";

            var metaDataBinResults = Query<DTO_MetaDataBinDetail>(sqlStatement);

            foreach (DTO_MetaDataBinDetail myDTO_MetaDataBinDetail in metaDataBinResults)
            {
                // A blank CanDrillThru is set to "Y" on the queried object itself before it is
                // added.
                if (myDTO_MetaDataBinDetail.CanDrillThru == "") myDTO_MetaDataBinDetail.CanDrillThru = "Y";
                binDetails.Add(myDTO_MetaDataBinDetail);
            }

            return binDetails;

        }

    }
}
