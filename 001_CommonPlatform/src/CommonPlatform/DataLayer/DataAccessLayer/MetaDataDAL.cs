/*
 * Builds the built-in catalogue of value bins for each data type. Each bin pairs a T-SQL
 * expression that turns the column reference [AliasName1].[[ColumnName1]] into a text label with a
 * second expression that turns it into a group key. PrePopulateDefaultMatchBin rebuilds the static
 * list _internaldefaultmatchbinlist from scratch. It fills one working DTO_MetaDataBin, adds a
 * clone of it, then overwrites fields for the next entry. Because that one object is reused, any
 * field not assigned for an entry keeps the value of the entry before it, so the order of
 * assignments matters. Sections run Alphanumeric, Integer, Date, Currency, Boolean, Float,
 * Percent, Any.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using Microsoft.EntityFrameworkCore;
using ValtaTo.DataTransferObjects;
using static ValtaTo.Utilities.Helper;

namespace Foundations.CommonPlatform.DataLayer
{
    public partial class MetaDataDAL : BaseDAL
    {
        #region PrePopulateDefaultMatchBin
        /// <summary>
        /// Takes no input and returns nothing; its whole result is the replaced static list.
        /// Entries are appended in source order, so a caller walking the list sees each section's
        /// bins together and in the order written here.
        /// </summary>
        public static void PrePopulateDefaultMatchBin()
        {
            // A new list is assigned rather than cleared or appended to, so calling the method
            // again replaces the earlier set instead of adding a second copy of every bin.
            _internaldefaultmatchbinlist = new List<DTO_MetaDataBin>();
            // This single instance is the template for every entry. Fields are overwritten in
            // place between Add calls, and each Add stores a clone, so the list never holds this
            // object itself.
            ValtaTo.DataTransferObjects.DTO_MetaDataBin defaultmatchbin = new ValtaTo.DataTransferObjects.DTO_MetaDataBin();

            #region ALPHANUMERIC Binning default
            // SqlDataType and SqlColumnText are set once per section. The Currency, Boolean, Float
            // and Any sections never assign them, so those entries keep nvarchar and the empty
            // text last set in the Date section.
            defaultmatchbin.SqlDataType = SqlDataType.nvarchar;
            defaultmatchbin.SqlColumnText = string.Empty;
            
            // DataType marks the section: every entry cloned from here until the next DataType
            // assignment is added as Alphanumeric.
            defaultmatchbin.DataType = HLDataType.Alphanumeric;

            #region Available/Missing (90905)
            // Id, Name, SqlColumnName and SqlGroupNumber are assigned for every entry before its
            // clone. Description, Default, SortOrder and FieldNameSuffix are assigned only in some
            // places and otherwise carry forward.
            defaultmatchbin.Id = 90905;
            defaultmatchbin.Name = "Available/Missing";
            defaultmatchbin.FieldNameSuffix = "";
            // SqlColumnName yields the human-readable bucket label for a row. Here a non-null
            // value gives 'Available' and a null gives 'Missing'.
            defaultmatchbin.SqlColumnName = @"case when [AliasName1].[[ColumnName1]] is not null then 'Available' else 'Missing' end";
            // SqlGroupNumber yields a key that is equal for all rows in one bucket, written as
            // text. Here it is '1' for present values and '0' for null, matching the two labels
            // one to one.
            defaultmatchbin.SqlGroupNumber = @"case when [AliasName1].[[ColumnName1]] is not null then '1' else '0' end";
            // The clone is cast back to DTO_MetaDataBin because Clone's declared return is not
            // that type. Adding defaultmatchbin itself would put the same object into the list
            // repeatedly, and every entry would then show the values of the last bin written.
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)defaultmatchbin.Clone());
            #endregion

            #region 30 sec interval (90909)
            // The interval bins below all follow the same pattern. They divide the value by a bin
            // width in seconds, FLOOR it to a bin index, then scale the index to a label.
            defaultmatchbin.Id = 90909;
            defaultmatchbin.Name = "30 sec interval";
            defaultmatchbin.FieldNameSuffix = "";
            // The label is the bin's lower bound in seconds, and the key is the bin index. For
            // example, 95 gives FLOOR(95/30) = 3, so the label is '90s' and the key is '3'. On an
            // integer column, / truncates toward zero before FLOOR, so -5 falls in bin 0 ('0s').
            // On a decimal column, FLOOR(-0.17) = -1 gives '-30s'.
            defaultmatchbin.SqlColumnName = @"cast (((FLOOR([AliasName1].[[ColumnName1]] / 30))) * 30 as varchar(12)) + 's'";
            defaultmatchbin.SqlGroupNumber = @"cast ((FLOOR([AliasName1].[[ColumnName1]] / 30)) as varchar(12))";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)defaultmatchbin.Clone());
            #endregion

            #region 1 min interval (90910)
            // Same 60-second width for label and key. For example, 130 gives FLOOR(130/60) = 2, so
            // the label is '2 min' and the key is '2'.
            defaultmatchbin.Id = 90910;
            defaultmatchbin.Name = "1 min interval";
            defaultmatchbin.FieldNameSuffix = "";
            // The label multiplies the index by 1 because one bin is already one minute; the key
            // is the same index without the suffix.
            defaultmatchbin.SqlColumnName = @"cast (((FLOOR([AliasName1].[[ColumnName1]] / 60))) * 1 as varchar(12)) + ' min'";
            defaultmatchbin.SqlGroupNumber = @"cast ((FLOOR([AliasName1].[[ColumnName1]] / 60)) as varchar(12))";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)defaultmatchbin.Clone());
            #endregion

            #region 5 min interval (90915)
            // The width is 300 seconds, and the label multiplies the index by 5 to show minutes.
            // For example, 700 gives 700/300 → 2, so the label is '10 min' and the key is '2'.
            defaultmatchbin.Id = 90915;
            defaultmatchbin.Name = "5 min interval";
            defaultmatchbin.FieldNameSuffix = "";
            defaultmatchbin.SqlColumnName = @"cast (((FLOOR([AliasName1].[[ColumnName1]] / (60 * 5)))) * 5 as varchar(12)) + ' min'";
            defaultmatchbin.SqlGroupNumber = @"cast ((FLOOR([AliasName1].[[ColumnName1]] / (60 * 5))) as varchar(12))";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)defaultmatchbin.Clone());
            #endregion

            #region Half hour interval (90930)
            // The width is 1800 seconds, and the label multiplies by 30 to show minutes. For
            // example, 4000 gives index 2, so the label is '60 min' and the key is '2'.
            defaultmatchbin.Id = 90930;
            defaultmatchbin.Name = "Half hour interval";
            defaultmatchbin.FieldNameSuffix = "";
            defaultmatchbin.SqlColumnName = @"cast (((FLOOR([AliasName1].[[ColumnName1]] / (60 * 30)))) * 30 as varchar(12)) + ' min'";
            defaultmatchbin.SqlGroupNumber = @"cast ((FLOOR([AliasName1].[[ColumnName1]] / (60 * 30))) as varchar(12))";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)defaultmatchbin.Clone());
            #endregion

            #region Hourly interval (90940)
            // The width is 3600 seconds, and the label is the index itself, since one bin is one
            // hour. For example, 7300 gives the label '2 hr' and the key '2'.
            defaultmatchbin.Id = 90940;
            defaultmatchbin.Name = "Hourly interval";
            defaultmatchbin.FieldNameSuffix = "";
            defaultmatchbin.SqlColumnName = @"cast (((FLOOR([AliasName1].[[ColumnName1]] / (60 * 60))))  as varchar(12)) + ' hr'";
            defaultmatchbin.SqlGroupNumber = @"cast ((FLOOR([AliasName1].[[ColumnName1]] / (60 * 60))) as varchar(12))";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)defaultmatchbin.Clone());
            #endregion

            #region 12 hour interval (90960)
            // The width is 43200 seconds, and the label multiplies by 12. For example, 100000
            // gives index 2, so the label is '24 hr' and the key is '2'.
            defaultmatchbin.Id = 90960;
            defaultmatchbin.Name = "12 hour interval";
            defaultmatchbin.FieldNameSuffix = "";
            defaultmatchbin.SqlColumnName = @"cast (((FLOOR([AliasName1].[[ColumnName1]] / (60 * 60 * 12)))) * 12  as varchar(12)) + ' hr'";
            defaultmatchbin.SqlGroupNumber = @"cast ((FLOOR([AliasName1].[[ColumnName1]] / (60 * 60 * 12))) as varchar(12))";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)defaultmatchbin.Clone());
            #endregion

            #region 24 hour interval (90970)
            // The width is 86400 seconds, and the label multiplies by 24 to show hours. For
            // example, 200000 gives index 2, so the label is '48 hr'.
            defaultmatchbin.Id = 90970;
            defaultmatchbin.Name = "24 hour interval";
            defaultmatchbin.FieldNameSuffix = "";
            defaultmatchbin.SqlColumnName = @"cast (((FLOOR([AliasName1].[[ColumnName1]] / (60 * 60 * 24)))) * 24  as varchar(12)) + ' hr'";
            defaultmatchbin.SqlGroupNumber = @"cast ((FLOOR([AliasName1].[[ColumnName1]] / (60 * 60 * 24))) as varchar(12))";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)defaultmatchbin.Clone());
            #endregion

            #region 1 day interval (90980)
            defaultmatchbin.Id = 90980;
            defaultmatchbin.Name = "1 day interval";
            defaultmatchbin.FieldNameSuffix = "";
            // This uses the same 86400-second index as the 24 hour bin but labels it in days. The
            // two bins therefore share keys and differ only in text: 200000 gives key '2' in both,
            // labelled '2 day' here and '48 hr' above.
            defaultmatchbin.SqlColumnName = @"cast (((FLOOR([AliasName1].[[ColumnName1]] / (60 * 60 * 24))))  as varchar(12)) + ' day'";
            defaultmatchbin.SqlGroupNumber = @"cast ((FLOOR([AliasName1].[[ColumnName1]] / (60 * 60 * 24))) as varchar(12))";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)defaultmatchbin.Clone());
            #endregion

            #region 7 day interval (90987)
            defaultmatchbin.Id = 90987;
            defaultmatchbin.Name = "7 day interval";
            defaultmatchbin.FieldNameSuffix = "";
            // The label names a 7-day range, with 'Unknown' for null. Traced for an integer
            // column, where each / truncates toward zero: 10 days (864000) gives 10/7 = 1, times 7
            // = 7, so the label is '7+ to 14 days'. Minus 10 days gives '-' + (1*7+7) for the
            // first bound and -10/7*7 = -7 for the second, so the label is '-14 to -7 days'. Minus
            // 3 days gives '-7 to 0 days'.
            defaultmatchbin.SqlColumnName = @"case
                       when ([AliasName1].[[ColumnName1]] is null) then 'Unknown'
			           when [AliasName1].[[ColumnName1]] < 0 then '-'+ cast ((((FLOOR(([AliasName1].[[ColumnName1]] / (-1 * (60 * 60 * 24))))) / 7 ) * 7)+7 as varchar(12)) + ' to ' + cast ((((FLOOR([AliasName1].[[ColumnName1]]/  (60 * 60 * 24)))) / 7 ) *7   as varchar(12)) + ' days'
                       else cast ((((FLOOR([AliasName1].[[ColumnName1]] / (60 * 60 * 24)))) / 7 ) * 7  as varchar(12)) + '+ to ' + cast ((((FLOOR([AliasName1].[[ColumnName1]] / (60 * 60 * 24)))) / 7 ) *7 +7 as varchar(12)) + ' days' end ";
            // The key is the range's lower bound in days, so it lines up with the label. For
            // example, 10 days gives '7', minus 10 days gives -10/7*7-7 = '-14', and minus 3 days
            // gives 0-7 = '-7'. Null gets '-99999'. Positive values above 60*60*24*7*8 = 4,838,400
            // seconds fall into the single key '99999', while their label still shows their own
            // range.
            defaultmatchbin.SqlGroupNumber = @" case
                                        when([AliasName1].[[ColumnName1]] is null) then '-99999'
                                        when([AliasName1].[[ColumnName1]] < 0) then cast( [AliasName1].[[ColumnName1]]/ (60 * 60 * 24) / 7 * 7 - 7 as varchar(12))
                                        when ([AliasName1].[[ColumnName1]] < -1 * 60 * 60 * 24 * 7 * 8)  then '-99999'
                                        when([AliasName1].[[ColumnName1]] > 60 * 60 * 24 * 7 * 8)  then '99999'
                                        else cast ([AliasName1].[[ColumnName1]] / (60 * 60 * 24) / 7 * 7 as varchar(12))
                                     end ";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)defaultmatchbin.Clone());
            #endregion

            #region 14 day interval (90988)
            defaultmatchbin.Id = 90988;
            defaultmatchbin.Name = "14 day interval";
            defaultmatchbin.FieldNameSuffix = "";
            // This repeats the 7-day shape with a 14-day width. For example, 20 days (1,728,000)
            // gives 20/14 = 1, times 14 = 14, so the label is '14+ to 28 days'. Minus 20 days
            // gives '-28 to -14 days'.
            defaultmatchbin.SqlColumnName = @"case
                       when ([AliasName1].[[ColumnName1]] is null) then 'Unknown'
			           when [AliasName1].[[ColumnName1]] < 0 then '-'+ cast ((((FLOOR(([AliasName1].[[ColumnName1]] / (-1 * (60 * 60 * 24))))) / 14 ) * 14)+14 as varchar(12)) + ' to ' + cast ((((FLOOR([AliasName1].[[ColumnName1]]/  (60 * 60 * 24)))) / 14 ) *14   as varchar(12)) + ' days'
                       else cast ((((FLOOR([AliasName1].[[ColumnName1]] / (60 * 60 * 24)))) / 14 ) * 14  as varchar(12)) + '+ to ' + cast ((((FLOOR([AliasName1].[[ColumnName1]] / (60 * 60 * 24)))) / 14 ) *14 +14 as varchar(12)) + ' days' end ";
            // The key is the lower bound in days, with the same branch order as the 7-day key. For
            // example, 20 days gives '14', and minus 20 days gives -1*14-14 = '-28'. Null gets
            // '-99999', and positive values above 9,676,800 seconds share '99999'.
            defaultmatchbin.SqlGroupNumber = @" case
                                        when([AliasName1].[[ColumnName1]] is null) then '-99999'
                                        when([AliasName1].[[ColumnName1]] < 0) then cast( [AliasName1].[[ColumnName1]]/ (60 * 60 * 24) / 14 * 14 - 14 as varchar(12))
                                        when ([AliasName1].[[ColumnName1]] < -1 * 60 * 60 * 24 * 14 * 8)  then '-99999'
                                        when([AliasName1].[[ColumnName1]] > 60 * 60 * 24 * 14 * 8)  then '99999'
                                        else cast ([AliasName1].[[ColumnName1]] / (60 * 60 * 24) / 14 * 14 as varchar(12))
                                     end ";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)defaultmatchbin.Clone());
            #endregion

            #region 30 day interval (90990)
            defaultmatchbin.Id = 90990;
            defaultmatchbin.Name = "30 day interval";
            defaultmatchbin.FieldNameSuffix = "";
            // This repeats the shape with 30-day ranges. For example, 45 days (3,888,000) gives
            // 45/30 = 1, times 30 = 30, so the label is '30+ to 60 days'. Minus 45 days gives '-'
            // + (1*30+30) and -1*30, so the label is '-60 to -30 days'.
            defaultmatchbin.SqlColumnName = @"case
                    when ([AliasName1].[[ColumnName1]] is null) then 'Unknown'
			        when [AliasName1].[[ColumnName1]] < 0 then '-'+ cast ((((FLOOR([AliasName1].[[ColumnName1]]/ (-1 * (60 * 60 * 24))))) / 30 ) *30 +30 as varchar(12)) + ' to ' + cast ((((FLOOR([AliasName1].[[ColumnName1]] / (60 * 60 * 24)))) / 30 ) * 30  as varchar(12)) + ' days'
                    else cast ((((FLOOR([AliasName1].[[ColumnName1]] / (60 * 60 * 24)))) / 30 ) * 30  as varchar(12)) + '+ to ' + cast ((((FLOOR([AliasName1].[[ColumnName1]] / (60 * 60 * 24)))) / 30 ) *30 +30 as varchar(12)) + ' days' end ";
            // The key is again the lower bound in days. For example, 45 days gives '30', and minus
            // 45 days gives -30-30 = '-60'. Here the positive cap is 60*60*24*30*6 = 15,552,000
            // seconds, above which the key is '99999'.
            defaultmatchbin.SqlGroupNumber = @" case
                                        when([AliasName1].[[ColumnName1]] is null) then '-99999'
                                        when([AliasName1].[[ColumnName1]] < 0) then cast ([AliasName1].[[ColumnName1]] / (60 * 60 * 24) / 30 * 30 - 30 as varchar(12))
                                        when([AliasName1].[[ColumnName1]] <-1*( 60 * 60 * 24 * 30 * 6))  then '-99999'
                                        when([AliasName1].[[ColumnName1]] > 60 * 60 * 24 * 30 * 6)  then '99999'
                                        else cast ([AliasName1].[[ColumnName1]] / (60 * 60 * 24) / 30 * 30 as varchar(12))
                                     end  ";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)defaultmatchbin.Clone());
            #endregion
            #endregion

            #region INTEGER Binning default
            // The section switch reassigns DataType, SqlDataType and SqlColumnText together, so
            // Integer entries do not depend on what the last Alphanumeric entry left behind.
            defaultmatchbin.DataType = HLDataType.Integer;
            defaultmatchbin.SqlDataType = SqlDataType.nvarchar;
            defaultmatchbin.SqlColumnText = string.Empty;

            #region Available/Missing (80105)
            defaultmatchbin.Id = 80105;
            defaultmatchbin.Name = "Available/Missing";
            defaultmatchbin.FieldNameSuffix = "";
            defaultmatchbin.SqlColumnName = @"case when [AliasName1].[[ColumnName1]] is not null then 'Available' else 'Missing' end";
            defaultmatchbin.SqlGroupNumber = @"case when [AliasName1].[[ColumnName1]] is not null then '1' else '0' end";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)defaultmatchbin.Clone());
            #endregion

            #region Age in Years (80110)
            // The value is used as-is, so every distinct integer is its own bucket. For example,
            // 42 gives the label '42 yrs' and the key '42'.
            defaultmatchbin.Id = 80110;
            defaultmatchbin.Name = "Age in Years";
            // Default is set true only for this entry and put back to false on the next entry
            // before its clone. As a result, no later entry in this method is marked Default.
            defaultmatchbin.Default = true;
            defaultmatchbin.FieldNameSuffix = "";
            defaultmatchbin.SqlColumnName = @"cast ([AliasName1].[[ColumnName1]] as varchar(12)) + ' yrs'";
            defaultmatchbin.SqlGroupNumber = @"cast ([AliasName1].[[ColumnName1]] as varchar(12))";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)defaultmatchbin.Clone());
            #endregion

            #region 5 year (80120)
            defaultmatchbin.Default = false;
            defaultmatchbin.Id = 80120;
            defaultmatchbin.Name = "5 year";
            defaultmatchbin.FieldNameSuffix = "";
            // On an integer column, 42/5 truncates to 8 before FLOOR. The label is the lower
            // bound, '40 yrs', while the key is the bin index '8', not the age.
            defaultmatchbin.SqlColumnName = @"cast (FLOOR([AliasName1].[[ColumnName1]] / 5) * 5 as varchar(12)) + ' yrs'";
            defaultmatchbin.SqlGroupNumber = @"cast (FLOOR([AliasName1].[[ColumnName1]] / 5) as varchar(12))";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)defaultmatchbin.Clone());
            #endregion

            #endregion Integer

            #region Date Binning Default
            // The Date section reassigns DataType, SqlDataType, SqlColumnText and Default up
            // front. Everything from here to the end of the method inherits these unless an entry
            // overrides them.
            defaultmatchbin.DataType = HLDataType.Date;
            defaultmatchbin.SqlDataType = SqlDataType.nvarchar;
            defaultmatchbin.SqlColumnText = string.Empty;
            defaultmatchbin.Default = false;

            #region Available/Missing (40905)
            defaultmatchbin.Id = 40905;
            defaultmatchbin.Name = "Available/Missing";
            defaultmatchbin.FieldNameSuffix = "";
            defaultmatchbin.SqlColumnName = @"case when [AliasName1].[[ColumnName1]] is not null then 'Available' else 'Missing' end";
            defaultmatchbin.SqlGroupNumber = @"case when [AliasName1].[[ColumnName1]] is not null then '1' else '0' end";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)defaultmatchbin.Clone());
            #endregion

            #region Hour Chronological (40910)
            // This is the first entry to set Description, which would carry into every later Date
            // entry if it were not cleared below.
            defaultmatchbin.Id = 40910;
            defaultmatchbin.Name = "Hour Chronological";
            defaultmatchbin.Description = @"Real-time rolling window of past few hours of data" ;
            // The label is only the hour of day (0–23). The key counts whole hours since SQL
            // Server's date 0, so 09:00 on two different days shares the label '9' but gets two
            // different keys.
            defaultmatchbin.SqlColumnName = @"cast(DATEPART(Hour,[AliasName1].[[ColumnName1]]) as varchar(33))";
            defaultmatchbin.SqlGroupNumber = @"cast(DATEDIFF(Hour,0,[AliasName1].[[ColumnName1]]) as varchar(33))";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)defaultmatchbin.Clone());
            #endregion

            #region Trend Year-Month (40010)
            // This clears the Description copied from the Hour Chronological entry, so the
            // remaining Date entries and the Currency entries, which never set Description, are
            // added with an empty one.
            defaultmatchbin.Description = @"";

            defaultmatchbin.Id = 40010;
            defaultmatchbin.Name = "Trend Year-Month";
            // The label is the year text plus the month name. Because month names do not sort in
            // calendar order, ordering has to use the key below.
            defaultmatchbin.SqlColumnName = @"cast(DATENAME(year,[AliasName1].[[ColumnName1]]) as varchar)  + ' - ' +  DateName(MM,[AliasName1].[[ColumnName1]])";
            // The key counts months since date 0, so it rises by one per calendar month across
            // year boundaries and sorts chronologically.
            defaultmatchbin.SqlGroupNumber = @"cast(DATEDIFF(MM,0,[AliasName1].[[ColumnName1]]) as varchar)";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)defaultmatchbin.Clone());
            #endregion

            #region Trend Year-Quarter (40020)
            defaultmatchbin.Id = 40020;
            defaultmatchbin.Name = "Trend Year-Quarter";
            // The label is the calendar year plus ' Q' and the quarter number. The key counts
            // quarters since date 0, so it is unique per year and quarter and increases over time.
            defaultmatchbin.SqlColumnName = @"cast(DATENAME(year,[AliasName1].[[ColumnName1]]) as varchar)  + ' Q' +  cast(DatePart(QQ,[AliasName1].[[ColumnName1]]) as varchar)";
            defaultmatchbin.SqlGroupNumber = @"cast(DATEDIFF(QQ,0,[AliasName1].[[ColumnName1]]) as varchar)";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)defaultmatchbin.Clone());
            #endregion

            #region Trend US Govt Year-Quarter (40025)
            defaultmatchbin.Id = 40025;

            defaultmatchbin.Name = "Trend US Govt Year-Quarter";
            // Calendar Q4 is relabelled as GQ1 of the following year, and Q1–Q3 become GQ2–GQ4 of
            // the same year via (quarter % 4) + 1. For example, a value in Q4 of year Y gets the
            // label 'Y+1 GQ1', and a value in Q1 of year Y+1 gets 'Y+1 GQ2'.
            defaultmatchbin.SqlColumnName = @"cast(  case when DatePart(QQ,[AliasName1].[[ColumnName1]]) = 4 then DATEPART(year,[AliasName1].[[ColumnName1]]) + 1 else DATEPART(year,[AliasName1].[[ColumnName1]]) end  as varchar)  + ' GQ' +  cast((DatePart(QQ,[AliasName1].[[ColumnName1]]) % 4) + 1 as varchar)";
            // Since date 0 falls in a first quarter, DATEDIFF(QQ,0,..) % 4 equals the calendar
            // quarter minus 1. The key is therefore 4*year + quarter. For example, Q4 of year Y
            // gives 4Y+4 and the next Q1 gives 4Y+5, so the keys stay in time order across the
            // relabelled year boundary.
            defaultmatchbin.SqlGroupNumber = @"cast((DATEDIFF(QQ,0,[AliasName1].[[ColumnName1]]) % 4 ) + (DATEPART(year,[AliasName1].[[ColumnName1]]) * 4) + 1 as varchar)";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)defaultmatchbin.Clone());
            #endregion

            #region Date Sequence (40030)
            defaultmatchbin.Id = 40030;
            defaultmatchbin.Name = "Date Sequence";
            // Casting to date drops the time, and a date converts to yyyy-mm-dd text. The key is
            // days since date 0, so all times on one day share a bucket.
            defaultmatchbin.SqlColumnName = @"cast(cast([AliasName1].[[ColumnName1]] as date) as varchar)";
            defaultmatchbin.SqlGroupNumber = @"cast(DATEDIFF(dd,0,[AliasName1].[[ColumnName1]]) as varchar)";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)defaultmatchbin.Clone());
            #endregion

            #region Date Sequence with DayOfWeek (40040)
            defaultmatchbin.Id = 40040;
            defaultmatchbin.Name = "Date Sequence With Day of Week";
            // Style 101 prints mm/dd/yyyy, followed by the weekday name. The key is the same day
            // count used by Date Sequence, so the two bins bucket identically and differ only in
            // their labels.
            defaultmatchbin.SqlColumnName = @"convert(varchar(12), [AliasName1].[[ColumnName1]], 101) + ' ' + DATENAME(dw, [AliasName1].[[ColumnName1]])";
            defaultmatchbin.SqlGroupNumber = @"cast(DATEDIFF(dd,0,[AliasName1].[[ColumnName1]]) as varchar)";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)defaultmatchbin.Clone());
            #endregion

            #region Year (40050)
            defaultmatchbin.Id = 40050;
            defaultmatchbin.Name = "Year";
            // Label and key are both the year number, so rows from different years never share a
            // bucket.
            defaultmatchbin.SqlColumnName = @"cast(DATEPART(year,[AliasName1].[[ColumnName1]]) as varchar)";
            defaultmatchbin.SqlGroupNumber = @"cast(DATEPART(year,[AliasName1].[[ColumnName1]]) as varchar)";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)defaultmatchbin.Clone());
            #endregion

            #region Quarter (40055)
            defaultmatchbin.Id = 40055;
            defaultmatchbin.Name = "Quarter";
            // The label is 'Q' plus 1–4, and the key is the bare quarter number. Because it has no
            // year, the same quarter of every year falls into one bucket.
            defaultmatchbin.SqlColumnName = @"'Q' + cast(DATEPART(qq,[AliasName1].[[ColumnName1]]) as varchar)";
            defaultmatchbin.SqlGroupNumber = @"cast(DATEPART(qq,[AliasName1].[[ColumnName1]]) as varchar)";
            // SortOrder is set before the Add, so it applies to this Quarter entry. It is restored
            // to Ascending at the start of the next entry; without that, every later bin would
            // inherit None.
            defaultmatchbin.SortOrder = SortOrder.None;
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)defaultmatchbin.Clone());
            #endregion

            #region US Govt Quarter (40057)
            // This puts SortOrder back so US Govt Quarter and the entries after it are added as
            // Ascending.
            defaultmatchbin.SortOrder = SortOrder.Ascending;
            defaultmatchbin.Id = 40057;

            defaultmatchbin.Name = "US Govt Quarter";
            // (quarter % 4) + 1 shifts calendar quarters by one: Q4 → GQ1, Q1 → GQ2, Q2 → GQ3, Q3
            // → GQ4. Label and key use the same number, so no year is involved.
            defaultmatchbin.SqlColumnName = @"'GQ' + cast((DATEPART(qq,[AliasName1].[[ColumnName1]]) % 4) + 1  as varchar)";
            defaultmatchbin.SqlGroupNumber = @"cast((DATEPART(qq,[AliasName1].[[ColumnName1]]) % 4) + 1 as varchar)";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)defaultmatchbin.Clone());
            #endregion

            #region Month (40060)
            defaultmatchbin.Id = 40060;
            defaultmatchbin.Name = "Month";
            // The label is the month name; the key orders the buckets.
            defaultmatchbin.SqlColumnName = @"DATENAME(month,[AliasName1].[[ColumnName1]])";
            // Zero-padding to two characters makes the text keys sort the way the numbers do. For
            // example, '03' sorts before '10', whereas '3' would sort after '10' as text.
            defaultmatchbin.SqlGroupNumber = @"RIGHT('00' + CONVERT(NVARCHAR(2), DATEPART(MONTH, [AliasName1].[[ColumnName1]])), 2)";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)defaultmatchbin.Clone());
            #endregion

            #region Day of Month (40070)
            defaultmatchbin.Id = 40070;
            defaultmatchbin.Name = "Day of Month";
            defaultmatchbin.SqlColumnName = @"cast(DATEPART(DD,[AliasName1].[[ColumnName1]]) as varchar)";
            // The label keeps the plain day number, while the key is padded to two characters for
            // the same ordering reason as Month: '09' sorts before '10'.
            defaultmatchbin.SqlGroupNumber = @"RIGHT('00' + CONVERT(NVARCHAR(2), DATEPART(DD, [AliasName1].[[ColumnName1]])), 2)";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)defaultmatchbin.Clone());
            #endregion

            #region Day of Wek (40080)
            defaultmatchbin.Id = 40080;
            defaultmatchbin.Name = "Day of Week";
            // DATEPART(dw) numbers weekdays according to the session's DATEFIRST setting, so which
            // day gets key '1' depends on that setting; the label is the weekday name.
            defaultmatchbin.SqlColumnName = @"DATENAME(weekday,[AliasName1].[[ColumnName1]])";
            defaultmatchbin.SqlGroupNumber = @"cast(DATEPART(dw,[AliasName1].[[ColumnName1]]) as varchar(20))";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)defaultmatchbin.Clone());
            #endregion

            #region Week Number (start date of week) (40100)
            defaultmatchbin.Id = 40100;
            defaultmatchbin.Name = "Week Number (Start date of Week)";
            // Week Number is added with SortOrder None, and the Hour entry sets it back to
            // Ascending before its own clone.
            defaultmatchbin.SortOrder = SortOrder.None;

            // The label counts weeks from date 0 to 1 January of the value's year. It then adds
            // the value's week-of-year minus one and adds that many weeks to date 0. The result is
            // cast to date and shown as the bucket's date text.
            defaultmatchbin.SqlColumnName = @"cast(cast( DATEADD(wk, DATEDIFF(wk, 0, '1/1/' + cast(datepart(YY,[AliasName1].[[ColumnName1]]) as varchar(4))) + (datepart(wk,[AliasName1].[[ColumnName1]])-1), 0) as date) as varchar)";
            // The key is the week count since date 0, so it stays unique across years, while
            // DATEPART(wk) used in the label restarts every year.
            defaultmatchbin.SqlGroupNumber = @"cast(DATEDIFF(wk,0,[AliasName1].[[ColumnName1]]) as varchar)";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)defaultmatchbin.Clone());
            #endregion

            #region Hour (40110)
            // This restores Ascending after the Week Number entry so the clock-time bins and all
            // later sections sort ascending.
            defaultmatchbin.SortOrder = SortOrder.Ascending;
            defaultmatchbin.Id = 40110;
            defaultmatchbin.Name = "Hour";
            // Label and key are both the hour 0–23, so equal hours on different days share one
            // bucket, unlike Hour Chronological.
            defaultmatchbin.SqlColumnName = @"cast(DATEPART(Hour,[AliasName1].[[ColumnName1]]) as varchar(3))";
            defaultmatchbin.SqlGroupNumber = @"cast (DATEPART(Hour,[AliasName1].[[ColumnName1]]) as varchar(3))";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)defaultmatchbin.Clone());
            #endregion

            #region Half-hour (40115)
            defaultmatchbin.Id = 40115;
            defaultmatchbin.Name = "Half-hour";
            // The label shows hour*100 plus the half-hour start minute, then the last minute of
            // that half. For example, 14:47 gives 1400 + (47/30)*30 = 1430 and 30 + 29 = 59, so
            // the label is '1430-59'. The key uses the half index instead: 1400 + 1 = '1401'.
            defaultmatchbin.SqlColumnName = @"cast(((DATEPART(hour,[AliasName1].[[ColumnName1]])*100)+((DATEPART(MINUTE,[AliasName1].[[ColumnName1]]) /30) *30 )) as varchar(20)) + '-'+cast ((((DATEPART(MINUTE,[AliasName1].[[ColumnName1]]) /30 )*30) + 29) as varchar(5))";
            defaultmatchbin.SqlGroupNumber = @"cast(((DATEPART(hour,[AliasName1].[[ColumnName1]])*100)+(DATEPART(MINUTE,[AliasName1].[[ColumnName1]]) / 30)) as varchar(20))";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)defaultmatchbin.Clone());
            #endregion

            #region 15-minute interval (40117)
            defaultmatchbin.Id = 40117;
            defaultmatchbin.Name = "15-minute interval";
            // The label uses quarter-hour starts. For example, 14:47 gives 1400 + (47/15)*15 =
            // 1445 and 45 + 14 = 59, so the label is '1445-59'. The key is 1400 + 47/15 = '1403',
            // which keeps the four quarters of an hour in order.
            defaultmatchbin.SqlColumnName = @"cast(((DATEPART(hour,[AliasName1].[[ColumnName1]])*100)+((DATEPART(MINUTE,[AliasName1].[[ColumnName1]]) /15) *15 )) as varchar(20)) + '-'+cast ((((DATEPART(MINUTE,[AliasName1].[[ColumnName1]]) /15 )*15) + 14) as varchar(5))";
            defaultmatchbin.SqlGroupNumber = @"cast(((DATEPART(hour,[AliasName1].[[ColumnName1]])*100)+(DATEPART(MINUTE,[AliasName1].[[ColumnName1]]) / 15)) as varchar(20))";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)defaultmatchbin.Clone());
            #endregion

            #region 5-minute clock time (40120)
            defaultmatchbin.Id = 40120;
            defaultmatchbin.Name = "5-minute clock time";
            // The label uses 5-minute starts. For example, 14:47 gives 1400 + 45 = 1445 and 45 + 5
            // = 50, so the label is '1445-50'. The key is 1400 + 47/5 = '1409'.
            defaultmatchbin.SqlColumnName = @"cast(((DATEPART(hour,[AliasName1].[[ColumnName1]])*100)+((DATEPART(MINUTE,[AliasName1].[[ColumnName1]]) /5) *5 )) as varchar(20)) + '-'+cast ((((DATEPART(MINUTE,[AliasName1].[[ColumnName1]]) /5 )*5) + 5) as varchar(5))";
            defaultmatchbin.SqlGroupNumber = @"cast(((DATEPART(hour,[AliasName1].[[ColumnName1]])*100)+(DATEPART(MINUTE,[AliasName1].[[ColumnName1]]) / 5)) as varchar(20))";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)defaultmatchbin.Clone());
            #endregion

            #region Fiscal Year (40121)
            defaultmatchbin.Id = 40121;
            defaultmatchbin.Name = "Fiscal Year";
            // Months 10–12 are counted in the next year's fiscal year. For example, a value in
            // November of year Y shows 'GFY ' plus the last two digits of Y+1. The ' Year To Date'
            // suffix is added when that fiscal year is the one GETDATE falls in. Because of this,
            // the same row can get a different label when the query runs at a later time.
            defaultmatchbin.SqlColumnName = @"'GFY ' +
				                     RIGHT(CAST((CASE
                                                      WHEN MONTH([AliasName1].[[ColumnName1]]) < 10
                                                      THEN (DATEPART(YEAR, [AliasName1].[[ColumnName1]]))
                                                      ELSE (DATEPART(YEAR,[AliasName1].[[ColumnName1]])) + 1
                                               END) AS VARCHAR), 2)+' ' +  (CASE
                                                                WHEN MONTH([AliasName1].[[ColumnName1]]) < 10 AND MONTH(GETDATE()) < 10
                                                                     AND YEAR([AliasName1].[[ColumnName1]]) = YEAR(GETDATE())
                                                                THEN 'Year To Date'
                                                                WHEN MONTH([AliasName1].[[ColumnName1]]) < 10 AND MONTH(GETDATE()) > 10
                                                                     AND YEAR([AliasName1].[[ColumnName1]]) = YEAR(GETDATE()) + 1
                                                                THEN 'Year To Date'
                                                                WHEN MONTH([AliasName1].[[ColumnName1]]) >= 10 AND MONTH(GETDATE()) < 10
                                                                     AND YEAR([AliasName1].[[ColumnName1]]) + 1 = YEAR(GETDATE())
                                                                THEN 'Year To Date'
                                                                WHEN MONTH([AliasName1].[[ColumnName1]]) >= 10 AND MONTH(GETDATE()) >= 10
                                                                     AND YEAR([AliasName1].[[ColumnName1]]) = YEAR(GETDATE())
                                                                THEN 'Year To Date'
                                                                ELSE ''
                                                            END)";


            // Every branch yields the two-digit fiscal year. The first branch returns the current
            // year, which it has just tested equal to the value's year. The third branch returns
            // the current year, which equals the value's year plus one, matching the Oct–Dec rule.
            // The other branches compute the fiscal year directly. The key has no 'Year To Date'
            // suffix, so it stays stable over time.
            defaultmatchbin.SqlGroupNumber = @"CASE
                                                                  WHEN MONTH([AliasName1].[[ColumnName1]]) < 10
                                                                       AND YEAR([AliasName1].[[ColumnName1]]) = YEAR(GETDATE())
                                                                  THEN RIGHT(CAST(DATEPART(YEAR, GETDATE()) as varchar), 2)
                                                                  WHEN MONTH([AliasName1].[[ColumnName1]]) < 10
                                                                       AND YEAR([AliasName1].[[ColumnName1]]) != YEAR(GETDATE())
                                                                   THEN RIGHT(CAST((CASE
                                                                              WHEN MONTH([AliasName1].[[ColumnName1]]) < 10
                                                                              THEN (DATEPART(YEAR, [AliasName1].[[ColumnName1]]))
                                                                              ELSE (DATEPART(YEAR,[AliasName1].[[ColumnName1]])) + 1
                                                                                END) AS VARCHAR), 2)
                                                                  WHEN MONTH([AliasName1].[[ColumnName1]]) >= 10
                                                                       AND YEAR([AliasName1].[[ColumnName1]]) + 1 = YEAR(GETDATE())
                                                                    THEN RIGHT(CAST(DATEPART(YEAR, GETDATE()) as varchar), 2) 
                                                                  ELSE RIGHT(CAST((CASE
                                                                              WHEN MONTH([AliasName1].[[ColumnName1]]) < 10
                                                                              THEN (DATEPART(YEAR, [AliasName1].[[ColumnName1]]))
                                                                              ELSE (DATEPART(YEAR,[AliasName1].[[ColumnName1]])) + 1
                                                                                END) AS VARCHAR), 2)
                                                              END";

            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)defaultmatchbin.Clone());
            #endregion
            #endregion

            #region CURRENCY Binning Default
            // The Currency section assigns only DataType. SqlDataType, SqlColumnText, Default,
            // Description and SortOrder keep the values left by the Date section: nvarchar, empty,
            // false, "" and Ascending.
            defaultmatchbin.DataType = HLDataType.Currency;
            defaultmatchbin.Id = 50905;
            defaultmatchbin.Name = "Available /Missing";
            defaultmatchbin.FieldNameSuffix = "";
            defaultmatchbin.SqlColumnName = @"case when [AliasName1].[[ColumnName1]] is not null then 'Available' else 'Missing' end";
            defaultmatchbin.SqlGroupNumber = @"case when [AliasName1].[[ColumnName1]] is not null then '1' else '0' end";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)defaultmatchbin.Clone());

            defaultmatchbin.Id = 50910;
            defaultmatchbin.Name = "100$ Range";
            defaultmatchbin.FieldNameSuffix = "";
            // The label is the $100 band's lower bound, and the key is the band index. For
            // example, 250.75 gives FLOOR(2.5075) = 2, so the label is '200$' and the key is '2'.
            // A decimal -50 gives FLOOR(-0.5) = -1, so the label is '-100$'.
            defaultmatchbin.SqlColumnName = @"cast (((FLOOR([AliasName1].[[ColumnName1]] / 100))) * 100 as varchar) + '$'";
            defaultmatchbin.SqlGroupNumber = @"cast ((FLOOR([AliasName1].[[ColumnName1]] / 100)) as varchar)";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)defaultmatchbin.Clone());

            defaultmatchbin.Id = 50920;
            defaultmatchbin.Name = "1K Range";
            defaultmatchbin.FieldNameSuffix = "";
            // The label multiplier is chosen so the text reads in the suffix's unit. Dividing by
            // 1000 and multiplying by 1 gives thousands, so 2500 gives the label '2K' and the key
            // '2'.
            defaultmatchbin.SqlColumnName = @"cast (((FLOOR([AliasName1].[[ColumnName1]] / 1000))) * 1 as varchar) + 'K'";
            defaultmatchbin.SqlGroupNumber = @"cast ((FLOOR([AliasName1].[[ColumnName1]] / 1000)) as varchar)";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)defaultmatchbin.Clone());

            defaultmatchbin.Id = 50930;
            defaultmatchbin.Name = "10K Range";
            defaultmatchbin.FieldNameSuffix = "";
            // For example, 25,000 gives 25000/10000 = 2, times 10, so the label is '20K'. The key
            // stays the band index '2'.
            defaultmatchbin.SqlColumnName = @"cast (((FLOOR([AliasName1].[[ColumnName1]] / 10000))) * 10 as varchar) + 'K'";
            defaultmatchbin.SqlGroupNumber = @"cast ((FLOOR([AliasName1].[[ColumnName1]] / 10000)) as varchar)";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)defaultmatchbin.Clone());

            defaultmatchbin.Id = 50940;
            defaultmatchbin.Name = "100K Range";
            defaultmatchbin.FieldNameSuffix = "";
            // For example, 250,000 gives index 2, times 100, so the label is '200K' and the key is
            // '2'.
            defaultmatchbin.SqlColumnName = @"cast (((FLOOR([AliasName1].[[ColumnName1]] / 100000))) * 100 as varchar) + 'K'";
            defaultmatchbin.SqlGroupNumber = @"cast ((FLOOR([AliasName1].[[ColumnName1]] / 100000)) as varchar)";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)defaultmatchbin.Clone());

            defaultmatchbin.Id = 50950;
            defaultmatchbin.Name = "1 Million Range";
            defaultmatchbin.FieldNameSuffix = "";
            // The unit switches to millions with the 'MM' suffix. For example, 2,500,000 gives the
            // label '2MM' and the key '2'.
            defaultmatchbin.SqlColumnName = @"cast (((FLOOR([AliasName1].[[ColumnName1]] / 1000000))) * 1 as varchar) + 'MM'";
            defaultmatchbin.SqlGroupNumber = @"cast ((FLOOR([AliasName1].[[ColumnName1]] / 1000000)) as varchar)";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)defaultmatchbin.Clone());

            defaultmatchbin.Id = 50960;
            defaultmatchbin.Name = "10 Million Range";
            defaultmatchbin.FieldNameSuffix = "";
            // For example, 25,000,000 gives index 2, times 10, so the label is '20MM' and the key
            // is '2'.
            defaultmatchbin.SqlColumnName = @"cast (((FLOOR([AliasName1].[[ColumnName1]] / 10000000))) * 10 as varchar) + 'MM'";
            defaultmatchbin.SqlGroupNumber = @"cast ((FLOOR([AliasName1].[[ColumnName1]] / 10000000)) as varchar)";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)defaultmatchbin.Clone());

            defaultmatchbin.Id = 50970;
            defaultmatchbin.Name = "100 Million Range";
            defaultmatchbin.FieldNameSuffix = "";
            // For example, 250,000,000 gives index 2, times 100, so the label is '200MM' and the
            // key is '2'.
            defaultmatchbin.SqlColumnName = @"cast (((FLOOR([AliasName1].[[ColumnName1]] / 100000000))) * 100 as varchar) + 'MM'";
            defaultmatchbin.SqlGroupNumber = @"cast ((FLOOR([AliasName1].[[ColumnName1]] / 100000000)) as varchar)";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)defaultmatchbin.Clone());

            #endregion

            #region BOOLEAN Binning Default
            // The Boolean section starts with Description still "" from the Date section; only
            // DataType changes here.
            defaultmatchbin.DataType = HLDataType.Boolean;
            defaultmatchbin.Id = 60905;
            defaultmatchbin.Name = "Available/Missing";
            defaultmatchbin.FieldNameSuffix = "";
            // Three buckets are built from two checks. Null gives the label 'Unknown' and key '0'.
            // A value equal to the text 'Unknown' also gives the label 'Unknown', but with key
            // '-1'. Any other value gives 'Available' and '1'. The two Unknown cases therefore
            // share a label but stay separate by key.
            defaultmatchbin.SqlColumnName = @"case when [AliasName1].[[ColumnName1]] is null then 'Unknown' when [AliasName1].[[ColumnName1]] = 'Unknown' then 'Unknown' else 'Available' end";
            defaultmatchbin.SqlGroupNumber = @"case when [AliasName1].[[ColumnName1]] is null then '0' when [AliasName1].[[ColumnName1]] = 'Unknown' then '-1' else '1' end";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)defaultmatchbin.Clone());

            // Description is assigned here and then reassigned by each later Boolean entry, so
            // each of them carries its own text rather than this one.
            defaultmatchbin.Id = 60906;
            defaultmatchbin.Name = "Available/Zero/Missing";
            defaultmatchbin.Description = @"Use when checking for empty fields vs zero/non-zero";
            defaultmatchbin.FieldNameSuffix = "";

            // Null gets key '-9999', which sorts before '0' for Zero and '1' for Non-Zero.
            defaultmatchbin.SqlColumnName = @"case when [AliasName1].[[ColumnName1]] is  null then 'Unknown' when [AliasName1].[[ColumnName1]] <> 0.0 then 'Non-Zero' else 'Zero' end";
            defaultmatchbin.SqlGroupNumber = @"case when [AliasName1].[[ColumnName1]] is null then '-9999' when [AliasName1].[[ColumnName1]] <> 0.0 then '1' else '0' end";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)defaultmatchbin.Clone());

            defaultmatchbin.Id = 60907;
            defaultmatchbin.Name = "Units Histogram";
            defaultmatchbin.Description = "1+ (incl 1), 2+, 3+...";
            defaultmatchbin.FieldNameSuffix = "";
            // Dividing by 1.0 forces decimal division, so FLOOR does the rounding even on an
            // integer column. For example, 3.7 gives 3, so the label is '3' and the key is '3'.
            // Concatenating '' leaves the label as bare number text.
            defaultmatchbin.SqlColumnName = @"cast (((FLOOR([AliasName1].[[ColumnName1]] / 1.0))) * 1 as varchar) + ''";
            defaultmatchbin.SqlGroupNumber = @"cast ((FLOOR([AliasName1].[[ColumnName1]] / 1.0)) as varchar)";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)defaultmatchbin.Clone());

            defaultmatchbin.Id = 6098;
            defaultmatchbin.Name = "10 Histogram";
            defaultmatchbin.Description = "10+ (inc), 20+, 30+...";
            defaultmatchbin.FieldNameSuffix = "";
            // For example, 27 gives FLOOR(2.7) = 2, so the label is '20' and the key is '2'. On an
            // integer column, 7 gives FLOOR(0.7) = 0, so it lands in the '0' bucket.
            defaultmatchbin.SqlColumnName = @"cast (((FLOOR([AliasName1].[[ColumnName1]] / 10.0))) * 10 as varchar) + ''";
            defaultmatchbin.SqlGroupNumber = @"cast ((FLOOR([AliasName1].[[ColumnName1]] / 10.0)) as varchar)";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)defaultmatchbin.Clone());

            defaultmatchbin.Id = 60910;
            defaultmatchbin.Name = "100 Histogram";
            defaultmatchbin.Description = "100+, 200+, 300+...";
            defaultmatchbin.FieldNameSuffix = "";
            defaultmatchbin.SqlColumnName = @"cast (((FLOOR([AliasName1].[[ColumnName1]] / 100.0))) * 100 as varchar) + ''";
            defaultmatchbin.SqlGroupNumber = @"cast ((FLOOR([AliasName1].[[ColumnName1]] / 100.0)) as varchar)";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)defaultmatchbin.Clone());

            defaultmatchbin.Id = 60920;
            defaultmatchbin.Name = "1000 Histogram";
            defaultmatchbin.Description = "1000+, 2000+, 3000+...";
            defaultmatchbin.FieldNameSuffix = "";
            // The divisor and multiplier are decimals here. For example, 2500 gives FLOOR(2.5) =
            // 2, so the key is '2' and the label is the band start 2000 written from a decimal
            // value.
            defaultmatchbin.SqlColumnName = @"cast (((FLOOR([AliasName1].[[ColumnName1]] / 1000.0))) * 1000.0 as varchar) + ''";
            defaultmatchbin.SqlGroupNumber = @"cast ((FLOOR([AliasName1].[[ColumnName1]] / 1000.0)) as varchar)";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)defaultmatchbin.Clone());

            defaultmatchbin.Id = 60930;
            defaultmatchbin.Name = "10000 Histogram";
            defaultmatchbin.Description = "10K+, 20K+, 30K+...";
            defaultmatchbin.FieldNameSuffix = "";
            defaultmatchbin.SqlColumnName = @"cast (((FLOOR([AliasName1].[[ColumnName1]] / 10000.0))) * 10000.0 as varchar) + ''";
            defaultmatchbin.SqlGroupNumber = @"cast ((FLOOR([AliasName1].[[ColumnName1]] / 10000.0)) as varchar)";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)defaultmatchbin.Clone());

            #endregion

            #region FLOAT Binning Default
            // The Float section resets Description to "" on its first entry, so that text from the
            // last Boolean entry does not carry in.
            defaultmatchbin.DataType = HLDataType.Float;
            defaultmatchbin.Id = 70905;
            defaultmatchbin.Name = "Available/Missing";
            defaultmatchbin.Description = "";
            defaultmatchbin.FieldNameSuffix = "";
            // Unlike the Alphanumeric, Integer and Date bins, null is labelled 'Unknown' rather
            // than 'Missing'; the keys are still '1' and '0'.
            defaultmatchbin.SqlColumnName = @"case when [AliasName1].[[ColumnName1]] is not null then 'Available' else 'Unknown' end";
            defaultmatchbin.SqlGroupNumber = @"case when [AliasName1].[[ColumnName1]] is not null then '1' else '0' end";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)defaultmatchbin.Clone());

            defaultmatchbin.Id = 70906;
            defaultmatchbin.Name = "Available/Zero/Missing";
            defaultmatchbin.Description = "Useful when checking for empty field value vs zero vs non-zero";
            defaultmatchbin.FieldNameSuffix = "";

            // Zero is tested before the catch-all, so only non-null, non-zero values reach
            // 'Non-Zero'. The keys are '-9999' for null, '0' for zero and '1' for non-zero.
            defaultmatchbin.SqlColumnName = @"case when [AliasName1].[[ColumnName1]] is null then 'Unknown' when [AliasName1].[[ColumnName1]] = 0 then 'Zero' else 'Non-Zero'  end";
            defaultmatchbin.SqlGroupNumber = @"case when [AliasName1].[[ColumnName1]] is null then '-9999' when [AliasName1].[[ColumnName1]] = 0 then '0' else '1' end";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)defaultmatchbin.Clone());

            defaultmatchbin.Description = "";
            defaultmatchbin.Id = 70907;
            defaultmatchbin.Description = "1+(incl), 2+, ...";
            defaultmatchbin.Name = "Units range";
            defaultmatchbin.FieldNameSuffix = "";
            // Dividing a float by 1 and flooring drops the fraction. For example, 3.7 gives the
            // label '3' and the key '3', and -0.2 gives '-1'.
            defaultmatchbin.SqlColumnName = @"cast (((FLOOR([AliasName1].[[ColumnName1]] / 1))) * 1 as varchar) + ''";
            defaultmatchbin.SqlGroupNumber = @"cast ((FLOOR([AliasName1].[[ColumnName1]] / 1)) as varchar)";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)defaultmatchbin.Clone());

            defaultmatchbin.Id = 70908;
            defaultmatchbin.Description = "10+(incl), 20+, ...";
            defaultmatchbin.Name = "10 range";
            defaultmatchbin.FieldNameSuffix = "";
            // For example, 37.2 gives FLOOR(3.72) = 3, so the label is '30' and the key is '3'.
            // The 100, 1000 and 10000 bins below follow the same index-times-width pattern.
            defaultmatchbin.SqlColumnName = @"cast (((FLOOR([AliasName1].[[ColumnName1]] / 10))) * 10 as varchar) + ''";
            defaultmatchbin.SqlGroupNumber = @"cast ((FLOOR([AliasName1].[[ColumnName1]] / 10)) as varchar)";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)defaultmatchbin.Clone());

            defaultmatchbin.Id = 70910;
            defaultmatchbin.Name = "100 range";
            defaultmatchbin.FieldNameSuffix = "";
            defaultmatchbin.SqlColumnName = @"cast (((FLOOR([AliasName1].[[ColumnName1]] / 100))) * 100 as varchar) + ''";
            defaultmatchbin.SqlGroupNumber = @"cast ((FLOOR([AliasName1].[[ColumnName1]] / 100)) as varchar)";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)defaultmatchbin.Clone());

            defaultmatchbin.Id = 70920;
            defaultmatchbin.Name = "1000 range";
            defaultmatchbin.FieldNameSuffix = "";
            defaultmatchbin.SqlColumnName = @"cast (((FLOOR([AliasName1].[[ColumnName1]] / 1000))) * 1000 as varchar) + ''";
            defaultmatchbin.SqlGroupNumber = @"cast ((FLOOR([AliasName1].[[ColumnName1]] / 1000)) as varchar)";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)defaultmatchbin.Clone());

            defaultmatchbin.Id = 70930;
            defaultmatchbin.Name = "10000s range";
            defaultmatchbin.FieldNameSuffix = "";
            defaultmatchbin.SqlColumnName = @"cast (((FLOOR([AliasName1].[[ColumnName1]] / 10000))) * 10000 as varchar) + ''";
            defaultmatchbin.SqlGroupNumber = @"cast ((FLOOR([AliasName1].[[ColumnName1]] / 10000)) as varchar)";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)defaultmatchbin.Clone());

            // % data bin 
            defaultmatchbin.DataType = HLDataType.Percent;
            // These bins switch DataType to Percent and expect a fraction of 1. For example, 0.237
            // gives FLOOR(23.7) = 23, then 23/5 = 4 as an int, times 5 = 20, so the label is '20'.
            // Unlike the range bins above, the key here is the band's lower bound rather than its
            // index.
            defaultmatchbin.Id = 70905;
            defaultmatchbin.Name = "5 percent";
            defaultmatchbin.FieldNameSuffix = "";
            defaultmatchbin.SqlColumnName = @"cast((cast(FLOOR([AliasName1].[[ColumnName1]] * 100) as int) / 5) * 5 as varchar) + ''";
            defaultmatchbin.SqlGroupNumber = @"cast((cast(FLOOR([AliasName1].[[ColumnName1]] * 100) as int) / 5) * 5 as varchar)";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)defaultmatchbin.Clone());

            defaultmatchbin.DataType = HLDataType.Percent;
            defaultmatchbin.Id = 70910;
            defaultmatchbin.Name = "10 percent";
            defaultmatchbin.FieldNameSuffix = "";
            // For example, 0.237 gives 23, then 23/10 = 2, times 10, so both label and key are
            // '20'. A value of 1.0 gives '100'.
            defaultmatchbin.SqlColumnName = @"cast((cast(FLOOR([AliasName1].[[ColumnName1]] * 100) as int) / 10) * 10 as varchar) + ''";
            defaultmatchbin.SqlGroupNumber = @"cast((cast(FLOOR([AliasName1].[[ColumnName1]] * 100) as int) / 10) * 10 as varchar)";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)defaultmatchbin.Clone());

            #endregion

            #region ANY Default Bin
            // DataType is set to Any, so the three final entries are filed under that type; this
            // entry's SQL matches the Float Available/Missing bin.
            defaultmatchbin.DataType = HLDataType.Any;
            defaultmatchbin.Id = 60905;
            defaultmatchbin.Name = "Available/Missing";
            defaultmatchbin.Description = "";
            defaultmatchbin.FieldNameSuffix = "";
            defaultmatchbin.SqlColumnName = @"case when [AliasName1].[[ColumnName1]] is not null then 'Available' else 'Unknown' end";
            defaultmatchbin.SqlGroupNumber = @"case when [AliasName1].[[ColumnName1]] is not null then '1' else '0' end";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)defaultmatchbin.Clone());
        
            // Top 10 and Bottom 10 have no SQL text of their own. They are the only entries in
            // this list with negative Ids, which keeps them apart from the expression-based bins.
            defaultmatchbin.Id = -1;
            defaultmatchbin.Name = "Top 10";
            defaultmatchbin.Description = "";
            defaultmatchbin.FieldNameSuffix = "";
            defaultmatchbin.SqlColumnName = @"";
            defaultmatchbin.SqlGroupNumber = @"";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)defaultmatchbin.Clone());

            // This is added the same way as Top 10, with only its Id and Name different; it is the
            // last entry in the list.
            defaultmatchbin.Id = -2;
            defaultmatchbin.Name = "Bottom 10";
            defaultmatchbin.Description = "";
            defaultmatchbin.FieldNameSuffix = "";
            defaultmatchbin.SqlColumnName = @"";
            defaultmatchbin.SqlGroupNumber = @"";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)defaultmatchbin.Clone());
            #endregion

        }
        #endregion default BINs
    }

}
