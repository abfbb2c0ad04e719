/*
 * Turns metadata-driven lookup settings into filter option lists (DTO_FilterValue) for a filter
 * editor, and installs the SQL Server function and stored procedure that the text-search path
 * calls. Each public lookup method first calls MetaDataDAL.GetMetaDataLookUp with a metadata id,
 * then builds SQL from the table, column, key column, alias and filter strings it returns through
 * its ref arguments. For VARCHAR fields, GetFilterSearchListMetaDataValue calls the
 * GetHLSearchListResults procedure, which CreateHLSearchListResultsDependencies creates together
 * with its split helper; that creation must run before the procedure is called. Option keys are
 * either real key-column values or a trimmed MD5/Base64 digest of the display text from
 * filter_GetEncodedHash, so the same text yields the same key in every list built here.
 */
using System;
using System.Collections.Generic;
using ValtaTo.DataTransferObjects;
using System.Linq;
using System.Text;
using ValtaTo.Utilities;
using System.Data;
using System.Security.Cryptography;

namespace Foundations.CommonPlatform.DataLayer
{
    public partial class MetaDataDAL : BaseDAL
    {
        /// <summary>
        /// Returns the options matching the already selected values in filterValuesList, and hands
        /// back the search or palette options through outsearchvaluelist. The two lists are filled
        /// independently; either may be empty. The search list comes from the stored procedure for
        /// VARCHAR fields, from inline CHARINDEX SQL for SEARCH fields, or from vwMetaDataFilter
        /// for any other data type. defaultCount is read only inside the SEARCH branch.
        /// </summary>
        public List<DTO_FilterValue> GetFilterSearchListMetaDataValue(Int32 metaDataId
                                                                    , string searchphrase
                                                                    , List<string> filterValuesList
                                                                    , int defaultCount
                                                                    , ref List<DTO_FilterValue> outsearchvaluelist)
        {
            string sql_MetaData = string.Empty;
            int displayOrder = 0;
            List<DTO_FilterValue> searchValueList = new List<DTO_FilterValue>();
            List<DTO_FilterValue> filterValueList = new List<DTO_FilterValue>();

            string selectFromClause = string.Empty;
            string keyColName = string.Empty;
            string colName = string.Empty;
            string dataType = string.Empty;
            string filter_SQLFilter = string.Empty;
            bool hasHLFilterLookup = false;
            string filter_LookupFilter = string.Empty;
            string filter_JoinClause = string.Empty;
            string filter_JoinOn = string.Empty;

            string aliasname = string.Empty;
            string ordercol = string.Empty;

            // Every SQL string below is built from the values this call writes into the ref
            // arguments; the null second argument is passed through unchanged.
            MetaDataDAL.GetMetaDataLookUp(metaDataId
                                        , null
                                        , ref selectFromClause
                                        , ref colName
                                        , ref keyColName
                                        , ref filter_SQLFilter
                                        , ref dataType
                                        , ref hasHLFilterLookup
                                        , ref filter_LookupFilter
                                        , ref filter_JoinClause
                                        , ref filter_JoinOn
                                        , ref aliasname
                                        , ref ordercol);

            //to prepopulate existing filter selections to the filter editor
            if (filterValuesList.Count > 0)
            {
                // One named placeholder per selected value, by position: three values give
                // "@Tag0", "@Tag1", "@Tag2", which are joined into the IN list.
                var varStatemenetTags = filterValuesList.Select((s, i) => "@Tag" + i).ToArray();

                /*hiding keyvalue from the dropdown*/
                string sql = "SELECT distinct " + colName + " as DisplayText "
                            + " FROM " + selectFromClause + " " + (aliasname == "" ? "dm" : aliasname)
                            + "  WHERE " + colName + " IN (" + string.Join(",", varStatemenetTags) + ") "
                            + ((filter_SQLFilter != string.Empty) ? "AND " + filter_SQLFilter : "")
                            + " ORDER BY " + colName;

                // Keys are stored without the "@" and match the placeholders by index, so
                // filterValuesList[i] binds to @Tag{i}.
                Dictionary<string, object> parms = new Dictionary<string, object>();
                for (int i = 0; i < varStatemenetTags.Length; i++)
                {
                    parms["Tag" + i] = filterValuesList[i];
                }

                // Selected values with no matching row in the lookup table (or excluded by
                // filter_SQLFilter) produce no entry, so the returned list can be shorter than
                // filterValuesList.
                DataSet ds = BaseDAL.Query(sql, parms);
                foreach (DataRow dr in Helper.GetDataSetRows(ds))
                {
                    DTO_FilterValue sv = new DTO_FilterValue();
                    sv.MetaDataId = metaDataId;
                    // Trimmed before hashing so that padded and unpadded database text produce the
                    // same KeyValue.
                    sv.DisplayText = Helper.ConvertToString(Helper.GetDataRowFieldValue(dr, "DisplayText")).Trim();
                    sv.DisplayOrder = displayOrder;
                    sv.KeyValue = filter_GetEncodedHash(sv.DisplayText, "salty").Replace('/', '_').Replace('-', '_').Replace('+', '_');
                    displayOrder++;
                    filterValueList.Add(sv);
                }
            }

            // VARCHAR fields are searched by the stored procedure, which ranks whole-phrase
            // matches before single-word matches; all other data types take the else branch.
            if (dataType == Helper.HLDataType.VARCHAR.ToString())
            {

                // Parameter names match the procedure's arguments. An empty ordercol is sent as
                // DBNull, which the procedure turns into its 'Available' default and then sorts by
                // DisplayText.
                Dictionary<string, object> spParms_01 = new Dictionary<string, object>()
                {
                    {"SearchString", searchphrase},
                    {"table", selectFromClause},
                    {"column", colName},
                    {"metadataId" , metaDataId.ToString() },
                    { "SortColumnName", (string.IsNullOrEmpty(ordercol)?DBNull.Value:((object)ordercol)) }
                };
                // The procedure returns its rows from a single final SELECT in either of its
                // branches, which is read below as "item0".
                StoredProcResults spResults_01 = BaseDAL.RunStoredProcedure("GetHLSearchListResults", spParms_01);

                if (spResults_01 != null && spResults_01.Count() > 0)
                {
                    // ForEach runs over the rows in the order the procedure returns them, so
                    // DisplayOrder follows its ranking (whole-phrase matches first).
                    if (spResults_01["item0"].ToList().Count > 0)
                        spResults_01["item0"].ToList().ForEach(x =>
                        {
                            DTO_FilterValue sv = new DTO_FilterValue();
                            sv.MetaDataId = metaDataId;
                            // Unlike the other loops, the text is not trimmed here, so its digest
                            // can differ from a trimmed copy of the same value.
                            sv.DisplayText = Helper.ConvertToString(x["DisplayText"]);
                            sv.DisplayOrder = displayOrder;
                            sv.KeyValue = filter_GetEncodedHash(sv.DisplayText, "salty").Replace('/', '_').Replace('-', '_').Replace('+', '_');
                            searchValueList.Add(sv);

                            displayOrder++;
                        });
                }
            }
            else
            {
                // SEARCH fields build the query inline; comma-separated terms are matched with
                // CHARINDEX against the display column.
                if (dataType == Helper.HLDataType.SEARCH.ToString())
                {
                    string strTop = "";
                    if (dataType == Helper.HLDataType.VARCHAR.ToString())
                    {
                        strTop = "";
                        if (defaultCount != -1)
                        {
                            strTop = " Top " + defaultCount;
                        }
                    }
                    // "red,blue" gives ["red", "blue"]; terms are not trimmed, so "red, blue"
                    // searches for " blue" with its leading space.
                    List<string> srchtxt = searchphrase.Split(',').ToList();
                    string distanceSortColumn = string.Empty;
                    if (!string.IsNullOrWhiteSpace(searchphrase))
                    {
                        // Adds a distance column holding the smallest positive CHARINDEX over all
                        // terms. For terms "ab" and "cd" against "xxcdab" the positions are 5 and
                        // 3, so distance is 3 and earlier matches sort first.
                        distanceSortColumn = ", (select min(i) from (values " + String.Join(", ", srchtxt.Select(x => " ( CHARINDEX('" + Helper.Replace(x, Helper.ReplaceType.If_Not_The_Ranch) + "', " + (aliasname == "" ? "dm" : aliasname) + "." + colName + ")) ")) + ") AS T(i) WHERE i > 0) as distance ";
                    }
                    // Base query: distinct display values of available rows, optionally restricted
                    // by an inner join to the configured lookup table on keyColName plus
                    // filter_LookupFilter.
                    sql_MetaData = "SELECT distinct " + strTop + " " + colName + " as DisplayText "
                                 + distanceSortColumn
                                 + " FROM " + selectFromClause + " " + (aliasname == "" ? "dm" : aliasname)
                                 + " "
                                 + (hasHLFilterLookup
                                        ? " inner join " + filter_JoinClause + " filteralias on filteralias." + filter_JoinOn + " = " + (aliasname == "" ? "dm" : aliasname) + "." + keyColName + " and " + filter_LookupFilter
                                        : "")
                                 + " WHERE " + (aliasname == "" ? "dm" : aliasname) + ".Available = 1";

                    //search across all properties when no text is entered into the search
                    if (!string.IsNullOrWhiteSpace(searchphrase))
                    {
                        // Keeps only rows containing at least one term; the clause is skipped for
                        // a blank phrase, so every available value is listed.
                        sql_MetaData += " AND ( ";
                        string strLike = string.Empty;
                        foreach (string s in srchtxt)
                        {
                            strLike += Helper.SuffixString(strLike, " OR ");
                            strLike += " (CHARINDEX('" + Helper.Replace(s, Helper.ReplaceType.If_Not_The_Ranch) + "', " + (aliasname == "" ? "dm" : aliasname) + "." + colName + ") > 0) ";
                        }
                        sql_MetaData += strLike + " ) ";
                    }

                    // The configured SQL filter is appended with a leading AND after the search
                    // clause, or directly after the Available check when there is no search text.
                    sql_MetaData += ((filter_SQLFilter != string.Empty) ? "AND " + filter_SQLFilter : "");

                    // Adds the "personalized via user setting" placeholder row when the palette
                    // configuration for this field enables it. When a distance column exists, -1
                    // is selected so both halves of the UNION have the same column count, and that
                    // row sorts before every real match.
                    sql_MetaData +=
                                 @" UNION 
                                    SELECT  '- personalized via user setting -' as DisplayText " + (Helper.IsNullOrEmpty(distanceSortColumn) ? "" : " , -1 ") + @"
                                        FROM MetaDataPaletteConfiguration M WHERE M.DeletedOn is null and FieldKey = @MetaDataId AND ShowUserSettingsFilter = 'Y'";


                    // Ordering by distance puts values where a term appears earlier first; without
                    // search text the list is alphabetical.
                    sql_MetaData += Helper.IsNullOrEmpty(distanceSortColumn) ? " order by DisplayText " : " order by distance ";
                    /*hiding keyvalue from the dropdown*/
                }
                else
                {
                    // Any other data type reads its options from the generic vwMetaDataFilter
                    // view, overriding the column and table from the metadata lookup.
                    colName = "DisplayText";
                    selectFromClause = "vwMetaDataFilter";

                    // Rows are restricted to this data type and to entries not hidden in the
                    // palette, ordered by the view's DisplayOrder column; the row Id is returned
                    // so it can serve as the key.
                    sql_MetaData = " SELECT " + (aliasname == "" ? "dm" : aliasname) + "." + colName + " as DisplayText "
                                    + " , " + (aliasname == "" ? "dm" : aliasname) + ".Id as _internal_types_filterlookup "
                                 + " FROM " + selectFromClause + " " + (aliasname == "" ? "dm" : aliasname)
                                 + " WHERE "
                                 + (aliasname == "" ? "dm" : aliasname) + ".Available = 1 "
                                + "AND " + (aliasname == "" ? "dm" : aliasname) + ".DataType = '" + dataType + "' "
                                 + " and HideInPalette=0 "
                                 + " ORDER BY " + (aliasname == "" ? "dm" : aliasname) + ".DisplayOrder ";
                }

                //Change to allow % symbol search and Allow for the parameterization version of the code
                Dictionary<string, object> parms = new Dictionary<string, object>()
                {
                        {"MetaDataId", metaDataId }
                };
                if (!string.IsNullOrWhiteSpace(searchphrase))
                {
                    parms["Tag"] = "%" + Helper.Replace(searchphrase, Helper.ReplaceType.If_Not_The_Ranch) + "%";
                }


                // Search results are numbered from 0 regardless of how many selected values were
                // numbered above.
                displayOrder = 0;

                // The MetaDataId parameter binds the @MetaDataId used by the placeholder UNION in
                // the SEARCH query.
                DataSet dataSet = BaseDAL.Query(sql_MetaData, parms);
                foreach (DataRow dr in Helper.GetDataSetRows(dataSet))
                {
                    DTO_FilterValue sv = new DTO_FilterValue();
                    sv.MetaDataId = metaDataId;
                    sv.DisplayText = Helper.ConvertToString(Helper.GetDataRowFieldValue(dr, "DisplayText")).Trim();
                    sv.DisplayOrder = displayOrder;
                    if (dataType == Helper.HLDataType.SEARCH.ToString())
                        sv.KeyValue = filter_GetEncodedHash(sv.DisplayText, "salty").Replace('/', '_').Replace('-', '_').Replace('+', '_');

                    else
                    {
                        // The Id is converted through a string to Int32 and stored, then converted
                        // back to trimmed text as the KeyValue (Id 12 gives "12").
                        sv._internal_types_filterlookup = Helper.ConvertToInt32(Helper.ConvertToString(Helper.GetDataRowFieldValue(dr, "_internal_types_filterlookup")));
                        sv.KeyValue = Helper.ConvertToString(sv._internal_types_filterlookup).Trim();
                    }

                    displayOrder++;

                    searchValueList.Add(sv);
                }
            }

            // The ref list is replaced, not appended to, so whatever the caller passed in is
            // discarded.
            outsearchvaluelist = searchValueList;
            return filterValueList;
        }

        /// <summary>
        /// Creates or replaces the split function and then the search procedure in the connected
        /// database; the function goes first because the procedure calls it.
        /// </summary>
        public static void CreateHLSearchListResultsDependencies()
        {
            // Blocks the calling thread for 60 seconds (60 * 1000 ms) before any DDL is sent.
            System.Threading.Thread.Sleep(60 * 1000);

            // Table-valued split function: ten one-row selects cross-joined ten times yield up to
            // 10^10 row numbers, and TOP(len) keeps one per character. Position ID starts a token
            // when the character before it (found by prefixing the delimiter) is the delimiter,
            // and SUBSTRING runs to the next delimiter. "ab cd" split on ' ' starts at 1 and 4,
            // giving "ab" and "cd"; a blank input returns an empty table.
            string sql_StoreProcedure = @"CREATE or ALTER function [dbo].[fnSearchListSplitString] ( @stringToSplit nvarchar(MAX), @character varchar(1) )
                            returns
                             @returnList TABLE ([value] [nvarchar] (500))
                            as
                            begin
	                            if nullif(ltrim(rtrim(@stringToSplit)),'') is not null begin
		                            ;with aa (x) as(
			                            select 1 union all select 1 union all select 1 union all select 1 union all select 1 union all select 1 
			                            union all select 1 union all select 1 union all select 1 union all select 1
		                            ), numbers (ID, y) as (
			                            select top (len(@stringToSplit)) row_number() over (order by a1.x) as ID, a1.x from aa as a1 
			                            cross join aa as a2 cross join aa as a3 cross join aa as a4 cross join aa as a5 cross join aa as a6 
			                            cross join aa as a7 cross join aa as a8 cross join aa as a9 cross join aa as a10
		                            )
		                            insert into @returnList ([value])
		                            select SUBSTRING(@stringToSplit, ID, CHARINDEX(@character, @stringToSplit + @character, ID) - ID)
		                            from Numbers n
		                            where n.ID <= LEN(@stringToSplit) + 1
		                            and substring(@character + @stringToSplit, n.ID, 1) = @character
	                            end;
	                            return;
                            end";

            // CREATE OR ALTER makes repeated runs replace the function rather than fail.
            BaseDAL.Execute(sql_StoreProcedure);


            // Search procedure: characters in @expres's bracket class become spaces, then
            // #SearchString holds the whole phrase as rank 1 and, when the phrase has at most five
            // spaces, each word longer than one character as rank 2, with spaces, commas and '!'
            // turned into '%'. "red car" gives "%red car%", then "%red%" and "%car%". Each rank
            // builds a dynamic LIKE query by appending " or ..." per value, and STUFF turns the
            // first " or " into " where". Rows land in #ResultSet in rank order and only the first
            // copy of each text is kept, so whole-phrase hits lead. A blank search returns the top
            // 99 available values sorted by the configured column or by DisplayText.
            sql_StoreProcedure = @"
                CREATE or ALTER  PROCEDURE [dbo].[GetHLSearchListResults] 
		                --Declare    
                         @SearchString nvarchar(max)--     = 'Required, Needed'  
                         ,@table varchar(512)--  = 'z_dim_CritCode'  
                         ,@column varchar(512)--   = 'friendlyname'
                         ,@metadataId varchar(512)
                         ,@sortColumnName varchar(512) = null  --'Sortcolumnname'
                        --WITH RECOMPILE  
                        AS  
                        BEGIN        
                        Set NoCount on;declare @expres  VARCHAR(50) = '%[-~`@#$^_""''+/\|?/{}&*().!:<>-]%'
                            WHILE PATINDEX(@expres, @SearchString ) > 0 begin
                               SET @SearchString = REPLACE(@SearchString, SUBSTRING(@SearchString, PATINDEX(@expres, @SearchString), 1), ' ')
                            end
                                --set @SearchString = ltrim(rtrim(replace(@SearchString, ' ', '%')))
                        --set @SearchString = ltrim(rtrim(replace(@SearchString, '''', ' ')))
                       Declare @AliasName varchar(50)=(Select top 1 REPLACE(IIF(CHARINDEX('.',SQLFILTER)>0,' AS '+LEFT(SQLFILTER,CHARINDEX('.',SQLFILTER)-1),''),'(','') from Metadatafield  where fieldkey=@metadataId order by _idkey) 
					   Declare @SQLFilter varchar(512)= (select top 1 SQLFILTER from metadatafield where fieldkey=@metadataId order by _idkey)
                       Set @SQLFilter= iif((Select nullif(@SQLFilter,''))is not null,' and '+@SQLFilter,' ') 
					      declare @orderbyColumn VARCHAR(512)='';
						  set @orderbyColumn = (select (ISNUll(@sortColumnName,'Available')));
					   If nullif(@SearchString, ' ') is not null begin
                            If Object_Id('tempdb..#SearchString') is not null begin
                                drop table #SearchString   
	                        end
                            CREATE TABLE #SearchString (Id INT IDENTITY(1,1) , SearchValue nvarchar(1000), RankNum int)        
                            --set @SearchString = ltrim(rtrim(@SearchString))
                            insert into #SearchString(SearchValue, RankNum)        
	                        Select CONCAT('%',rtrim(ltrim(@SearchString)),'%'), 1
                          --set @SearchString = ltrim(rtrim(@SearchString))
                            If Len(@SearchString)-Len(replace(@SearchString, ' ', '')) <= 5 Begin
                                insert into #SearchString(SearchValue, RankNum)        
		                        Select a.Value as SearchValue,2
                                from(Select Value from[dbo].[fnSearchListSplitString](@SearchString, ' ') where len(value) > 1 or len(@SearchString) = 1) a
                              left join #SearchString st on st.SearchValue = a.Value        
		                        Where st.SearchValue is null
                            end
                            update #SearchString   
	                        set SearchValue = '%' + replace(replace(replace(ltrim(rtrim(SearchValue)), ' ', '%'), ',', '%'), '!', '%') + '%' where RankNum > 1
                         --Select* from #SearchString
                             If Object_Id('tempdb..#ResultSet') is not null begin drop table #ResultSet end        
	                         create table #ResultSet (Id int identity(1,1) Primary Key, SearchedString nvarchar(1000))        
	                         declare @sql nvarchar(max), @searchvalue nvarchar(max);
                                        declare cur cursor for select searchvalue from #searchstring where ranknum=1;        
	                         open cur;
                                        fetch next from cur into @searchvalue;
                                        set @sql = 'Insert into #ResultSet (SearchedString) Select distinct CONVERT(varchar(512),' + @column + ') as DisplayText from ' + @table+ @AliasName-- + ' Where Available=1 '-- + ' where 1=0'
                            while @@fetch_status = 0 begin
                                set @sql += ' or CONVERT(varchar(512),' + @column + ') like ''' + @searchvalue + ''''
                                fetch next from cur into @searchvalue;
                                        end;
                                        close cur;
                                        deallocate cur;
                                        --print(@sql)
                            set @sql = stuff(@sql, charindex(' or ', @sql), len(' or '), ' where');

                            set @sql = @sql+ @SQLFilter + ' and Available = 1 UNION
							            SELECT  ''- personalized via user setting -'' as DisplayText 
										FROM MetaDataPaletteConfiguration M WHERE M.DeletedOn is null and FieldKey = ' + @metadataId + ' AND ShowUserSettingsFilter = ''Y'''
                                        --print(@sql)
                         exec(@sql)
                          --to process partial match(rank 2)  
                         declare currnk2 cursor for select searchvalue from #searchstring where ranknum=2;        
                         open currnk2;
                         set @sql = null;
                                        fetch next from currnk2 into @searchvalue;
                                        set @sql = 'Insert into #ResultSet (SearchedString) Select  distinct CONVERT(varchar(512),' + @column + ') as DisplayText from ' + @table+ @AliasName-- + ' where 1=0'
                         while @@fetch_status = 0
                          begin
                          set @sql += ' or CONVERT(varchar(512),' + @column + ') like ''' + @searchvalue + ''''
                           fetch next from currnk2 into @searchvalue;
                                        end;
                                        close currnk2;
                                        deallocate currnk2;
                                        set @sql = stuff(@sql, charindex(' or ', @sql), len(' or '), ' where');
                                        set @sql = @sql+@SQLFilter + ' and Available = 1 UNION
										SELECT  ''- personalized via user setting -'' as DisplayText 
										FROM MetaDataPaletteConfiguration M WHERE M.DeletedOn is null and FieldKey = ' + @metadataId + ' AND ShowUserSettingsFilter = ''Y'''
                                        --print(@sql)
                         exec(@sql)
                        ; with Dup as (
                          Select SearchedString as DisplayText, ROW_NUMBER() over(Partition by SearchedString Order by id) as Rnum, Id from #ResultSet) 
                         Select DisplayText from Dup Where Rnum = 1 order by id
                           End else Begin
						   --if no sortcolumnname configured then lets select Available column always
						   -- if sortcolumnname is configured then it must be present in select else order by will fail
                             set @sql = 'Select distinct  Top 99 CONVERT(varchar(512),' + @column + ') as DisplayText,'+@orderbyColumn+' from ' + @table+ @AliasName + ' where Available=1 '+
							            @SQLFilter+' UNION
										SELECT  ''- personalized via user setting -'' as DisplayText ,''1'' as Available froM MetaDataPaletteConfiguration M WHERE M.DeletedOn is null and FieldKey = ' + @metadataId + ' AND ShowUserSettingsFilter = ''Y''';
							
							--if orderbycolumn is Available which means sortcolumname is NULL (use DisplayText as the default)
							if @orderbyColumn='Available' begin
							set @orderbyColumn='DisplayText';
							end
							set @sql +=   'Order by '+@orderbyColumn;
						  exec(@sql)
                          End
                        END;
                ";
            // The procedure text is sent through BaseDAL.Query rather than BaseDAL.Execute; both
            // statements are plain DDL with no parameters.
            BaseDAL.Query(sql_StoreProcedure);
        }


        /// <summary>
        /// Returns a short text digest of password + salt: MD5 of the UTF-8 bytes, Base64-encoded,
        /// minus the last two characters.
        /// </summary>
        private string filter_GetEncodedHash(string password, string salt)
        {
            // The MD5 instance is created for each call and not reused between calls.
            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(
                password + salt));

            // MD5 always yields 16 bytes, which Base64-encode to 24 characters ending in "==".
            string base64key = Convert.ToBase64String(hash, 0, hash.Length);
            // Dropping the two padding characters leaves a 22-character string; callers then map
            // '/' and '+' to '_' before using it as a key.
            return base64key.Substring(0, (base64key.Length - 2));
        }

        /// <summary>
        /// Resolves integer keys back to their display text and real key values for the given
        /// metadata field. An empty key list, or any exception during the lookup, returns an empty
        /// or partial list instead of throwing.
        /// </summary>
        public static List<DTO_FilterValue> GetDisplayTextFromKeySet(Int32 metaDataId, string searchphrase, List<int> filterKeyList)
        {
            string sql_MetaData = string.Empty;
            int displayOrder = 0;
            List<DTO_FilterValue> searchValueList = new List<DTO_FilterValue>();

            string selectFromClause = string.Empty;
            string keyColName = string.Empty;
            string colName = string.Empty;
            string dataType = string.Empty;
            string filter_SQLFilter = string.Empty;
            bool hasHLFilterLookup = false;
            string filter_LookupFilter = string.Empty;
            string filter_JoinClause = string.Empty;
            string filter_JoinOn = string.Empty;

            string aliasname = string.Empty;
            string ordercol = string.Empty;

            // Lookup configuration and query failures are both caught here, so a broken field
            // configuration is reported and yields whatever rows were collected.
            try
            {
                MetaDataDAL.GetMetaDataLookUp(metaDataId
                                            , null
                                            , ref selectFromClause
                                            , ref colName
                                            , ref keyColName
                                            , ref filter_SQLFilter
                                            , ref dataType
                                            , ref hasHLFilterLookup
                                            , ref filter_LookupFilter
                                            , ref filter_JoinClause
                                            , ref filter_JoinOn
                                            , ref aliasname
                                            , ref ordercol);

                /*hiding keyvalue from the dropdown*/
                if (filterKeyList.Count > 0)
                {
                    // The placeholder array only supplies the count; the keys themselves are
                    // written into the SQL as a comma-separated list.
                    var varStatemenetTags = filterKeyList.Select((s, i) => "@Tag" + i).ToArray();

                    // [4, 7, 9] becomes "4,7,9"; the last element gets no trailing comma. The
                    // elements are ints, so the list holds only their decimal text.
                    string keys = string.Empty;
                    for (int i = 0; i < varStatemenetTags.Length; i++)
                    {
                        if (i == varStatemenetTags.Length - 1)
                            keys = keys + filterKeyList[i];
                        else
                            keys = keys + filterKeyList[i] + ",";
                    }

                    // Matches on keyColName rather than the display column and also returns that
                    // key as _keyvalue, sorted by display text.
                    sql_MetaData = "SELECT distinct " + colName + " as DisplayText, "
                            + keyColName + " as _keyvalue "
                            + " FROM " + selectFromClause + " " + (Helper.IsNullOrEmpty(aliasname) ? "dm" : aliasname)
                            + "  WHERE " + keyColName + " IN (" + keys + ") "
                            + ((filter_SQLFilter != string.Empty) ? "AND " + filter_SQLFilter : "")
                            + " ORDER BY " + colName;

                    // Runs without parameters because the keys are already part of the SQL text.
                    DataSet ds = BaseDAL.Query(sql_MetaData);
                    DataRowCollection drc = Helper.GetDataSetRows(ds);
                    foreach (DataRow dr in drc)
                    {
                        DTO_FilterValue sv = new DTO_FilterValue();
                        sv.MetaDataId = metaDataId;
                        sv.DisplayText = Helper.ConvertToString(Helper.GetDataRowFieldValue(dr, "DisplayText")).Trim();
                        // KeyValue is the database key as text, unlike the hashed keys built by
                        // GetFilterSearchListMetaDataValue for VARCHAR and SEARCH fields.
                        sv.KeyValue = Helper.ConvertToString(Helper.GetDataRowFieldValue(dr, "_keyvalue")).Trim();
                        sv.DisplayOrder = displayOrder;
                        searchValueList.Add(sv);
                        displayOrder++;
                    }
                }
            }
            catch (Exception ex)
            {
                // The message carries the metadata id so the failing field configuration can be
                // found; the exception is not rethrown.
                ErrorHandler.AppHandleError(ex, "MetadataDAL - Exception from GetDisplayTextFromKeySet method- Bad Metadata configuration. FieldKey:"
                    + metaDataId.ToString()
                    , string.Empty, string.Empty);
            }
            // Rows are numbered from 0 in display-text order.
            return searchValueList;
        }

        /// <summary>
        /// Finds the key for a display value; filtervalue is bound as a LIKE pattern, so '%' and
        /// '_' in it act as wildcards. At most one entry is returned, and an empty filtervalue
        /// returns an empty list without querying.
        /// </summary>
        public static List<DTO_FilterValue> GetKeySetFromDisplayText(Int32 metaDataId, string filtervalue)
        {
            string sql_MetaData = string.Empty;
            int displayOrder = 0;
            List<DTO_FilterValue> filterValueList = new List<DTO_FilterValue>();

            string selectFromClause = string.Empty;
            string keyColName = string.Empty;
            string colName = string.Empty;
            string dataType = string.Empty;
            string filter_SQLFilter = string.Empty;
            bool hasHLFilterLookup = false;
            string filter_LookupFilter = string.Empty;
            string filter_JoinClause = string.Empty;
            string filter_JoinOn = string.Empty;

            string aliasname = string.Empty;
            string ordercol = string.Empty;

            MetaDataDAL.GetMetaDataLookUp(metaDataId
                                        , null
                                        , ref selectFromClause
                                        , ref colName
                                        , ref keyColName
                                        , ref filter_SQLFilter
                                        , ref dataType
                                        , ref hasHLFilterLookup
                                        , ref filter_LookupFilter
                                        , ref filter_JoinClause
                                        , ref filter_JoinOn
                                        , ref aliasname
                                        , ref ordercol);
            // Null or empty input skips the query entirely.
            if (!string.IsNullOrEmpty(filtervalue))
            {
                /*hiding keyvalue from the dropdown*/
                sql_MetaData = "SELECT distinct " + colName + " as DisplayText, "
                        + keyColName + " as _keyvalue "
                        + " FROM " + selectFromClause + " dm "
                        + "  WHERE " + colName + " like (@Tag) ";

                // The value is passed as the @Tag parameter rather than concatenated into the SQL.
                DataSet ds = BaseDAL.Query(sql_MetaData, new Dictionary<string, object>() { { "Tag", filtervalue } });
                DataRowCollection drc = Helper.GetDataSetRows(ds);
                // The loop keeps only the first row returned; with no ORDER BY, which row that is
                // among several matches depends on the database.
                foreach (DataRow dr in drc)
                {
                    DTO_FilterValue sv = new DTO_FilterValue();
                    sv.MetaDataId = metaDataId;
                    sv.DisplayText = Helper.ConvertToString(Helper.GetDataRowFieldValue(dr, "DisplayText")).Trim();
                    sv.KeyValue = Helper.ConvertToString(Helper.GetDataRowFieldValue(dr, "_keyvalue")).Trim();
                    sv.DisplayOrder = displayOrder;
                    filterValueList.Add(sv);
                    displayOrder++;
                    //just get the first row as a result.
                    break;
                }
            }
            // An empty list means no match, or no search value was given.
            return filterValueList;
        }

        /// <summary>
        /// Finds the key and display text of the lookup row whose ETLOutputKey matches outputKey as
        /// a LIKE pattern, returning at most one entry. The lookup table must have an ETLOutputKey
        /// column, and the query runs even when outputKey is empty.
        /// </summary>
        public static List<DTO_FilterValue> GetKeySetFromOutPutKey(Int32 metaDataId, string outputKey)
        {
            string sql_MetaData = string.Empty;
            int displayOrder = 0;
            List<DTO_FilterValue> filterValueList = new List<DTO_FilterValue>();

            string selectFromClause = string.Empty;
            string keyColName = string.Empty;
            string colName = string.Empty;
            string dataType = string.Empty;
            string filter_SQLFilter = string.Empty;
            bool hasHLFilterLookup = false;
            string filter_LookupFilter = string.Empty;
            string filter_JoinClause = string.Empty;
            string filter_JoinOn = string.Empty;

            string aliasname = string.Empty;
            string ordercol = string.Empty;

            MetaDataDAL.GetMetaDataLookUp(metaDataId
                                        , null
                                        , ref selectFromClause
                                        , ref colName
                                        , ref keyColName
                                        , ref filter_SQLFilter
                                        , ref dataType
                                        , ref hasHLFilterLookup
                                        , ref filter_LookupFilter
                                        , ref filter_JoinClause
                                        , ref filter_JoinOn
                                        , ref aliasname
                                        , ref ordercol);
            /*hiding keyvalue from the dropdown*/
            sql_MetaData = "SELECT distinct " + colName + " as DisplayText, "
                    + keyColName + " as _keyvalue "
                    + " FROM " + selectFromClause + " dm "
                    + "  WHERE ETLOutputKey like (@Tag) ";

            // outputKey is bound as @Tag; any '%' or '_' it contains act as wildcards.
            DataSet ds = BaseDAL.Query(sql_MetaData, new Dictionary<string, object>() { { "Tag", outputKey } });
            DataRowCollection drc = Helper.GetDataSetRows(ds);
            // Only the first row is taken; the query has no ORDER BY, so with several matches the
            // chosen row is not fixed.
            foreach (DataRow dr in drc)
            {
                DTO_FilterValue sv = new DTO_FilterValue();
                sv.MetaDataId = metaDataId;
                sv.DisplayText = Helper.ConvertToString(Helper.GetDataRowFieldValue(dr, "DisplayText")).Trim();
                sv.KeyValue = Helper.ConvertToString(Helper.GetDataRowFieldValue(dr, "_keyvalue")).Trim();
                sv.DisplayOrder = displayOrder;
                filterValueList.Add(sv);
                displayOrder++;
                //just get the first row as a result.
                break;
            }
            // Returns an empty list when nothing matches.
            return filterValueList;
        }

        /// <summary>
        /// Same as GetKeySetFromOutPutKey, but the LIKE pattern in outputKey is matched against the
        /// lookup table's FriendlyName column instead of ETLOutputKey, again returning at most one
        /// entry.
        /// </summary>
        public static List<DTO_FilterValue> GetKeySetFromETLValue(Int32 metaDataId, string outputKey)
        {
            string sql_MetaData = string.Empty;
            int displayOrder = 0;
            List<DTO_FilterValue> filterValueList = new List<DTO_FilterValue>();

            string selectFromClause = string.Empty;
            string keyColName = string.Empty;
            string colName = string.Empty;
            string dataType = string.Empty;
            string filter_SQLFilter = string.Empty;
            bool hasHLFilterLookup = false;
            string filter_LookupFilter = string.Empty;
            string filter_JoinClause = string.Empty;
            string filter_JoinOn = string.Empty;

            string aliasname = string.Empty;
            string ordercol = string.Empty;

            MetaDataDAL.GetMetaDataLookUp(metaDataId
                                        , null
                                        , ref selectFromClause
                                        , ref colName
                                        , ref keyColName
                                        , ref filter_SQLFilter
                                        , ref dataType
                                        , ref hasHLFilterLookup
                                        , ref filter_LookupFilter
                                        , ref filter_JoinClause
                                        , ref filter_JoinOn
                                        , ref aliasname
                                        , ref ordercol);
            /*hiding keyvalue from the dropdown*/
            sql_MetaData = "SELECT distinct " + colName + " as DisplayText, "
                    + keyColName + " as _keyvalue "
                    + " FROM " + selectFromClause + " dm "
                    + "  WHERE FriendlyName like (@Tag) ";

            // The pattern is bound as @Tag, so SQL wildcards in outputKey widen the match.
            DataSet ds = BaseDAL.Query(sql_MetaData, new Dictionary<string, object>() { { "Tag", outputKey } });
            DataRowCollection drc = Helper.GetDataSetRows(ds);
            // Only the first returned row is kept; several FriendlyName matches give an unordered
            // choice.
            foreach (DataRow dr in drc)
            {
                DTO_FilterValue sv = new DTO_FilterValue();
                sv.MetaDataId = metaDataId;
                sv.DisplayText = Helper.ConvertToString(Helper.GetDataRowFieldValue(dr, "DisplayText")).Trim();
                sv.KeyValue = Helper.ConvertToString(Helper.GetDataRowFieldValue(dr, "_keyvalue")).Trim();
                sv.DisplayOrder = displayOrder;
                filterValueList.Add(sv);
                displayOrder++;
                //just get the first row as a result.
                break;
            }
            // An empty list means no row matched.
            return filterValueList;
        }
    }
}
