/*
 * Maps internal metadata transfer objects to the shapes the admin API returns, and dumps them as
 * text for logs or debugging. Each mapping constructor takes the matching DTO_ type and copies
 * selected members across, nesting where needed: a field DTO builds its MetaData child, and a
 * table DTO builds one relation object per relation. Members a constructor does not assign keep
 * their type defaults or initializer values. CreateLinks builds a single GET link from a key
 * member. The ToString overrides are all the same reflection dump over public properties.
 */
using System.Collections.Generic;
using System.Linq;
using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using System;
using System.Reflection;
using System.Net.Http;
namespace ValtaTo.PresentationLayer
{
    /// <summary>
    /// Full metadata record for one field, combining palette flags, SQL mapping names and
    /// fact-table links. Only the DTO_MetaData constructor fills it from data. FieldId, Available,
    /// Filterable, Measurable, ColumnName, TableName, AliasName, FactTableName and several other
    /// members are never assigned there, so they keep defaults (0, false or null) unless a caller
    /// sets them.
    /// </summary>
    public class MetaDataApiDTO_MetaData : ApiDTO
    {
        /// <summary>
        /// Raw text behind DataTypeString. It starts empty rather than null, so the getter returns
        /// "" until the setter runs.
        /// </summary>
        private string _dataType = string.Empty;

        public int FieldKey { get; set; }
        public string CategoryName { get; set; }
        public string FieldName { get; set; }
        public string FieldDesc { get; set; }
        public int FieldId { get; set; }
        public Helper.HLDataType DataType { get; set; }
        /// <summary>
        /// Private, so callers outside the class cannot reach it, and the reflection dump in
        /// ToString skips it because Type.GetProperties() with no arguments returns only public
        /// properties.
        /// </summary>
        private string DataTypeString
        {
            get { return _dataType; }
            // Stores the raw text first and then replaces DataType with Helper.EnumParse's result
            // for that text. Setting DataType directly does not update _dataType, so the two can
            // differ.
            set
            {
                _dataType = value;
                this.DataType = Helper.EnumParse<Helper.HLDataType>(_dataType, true);
            }
        }

        public bool DisplayInPalette { get; set; }
        public bool Available { get; set; }
        public bool Filterable { get; set; }
        public bool Measurable { get; set; }
        public string FunctionNameText { get; set; }
        public int? CategoryDisplayOrder { get; set; }
        public int? FieldDisplayOrder { get; set; }
        public bool ShowInUserSettings { get; set; }
        public bool ShowUserSettingsFilter { get; set; }
        public bool AddNewVUDefault { get; set; }
        public int ScaleId { get; set; }
        public int RankOrganizer { get; set; }
        public string FunctionName { get; set; }
        public int Cardinality { get; set; }
        public int DisplayRows { get; set; }
        public bool IsPii { get; set; }

        public string ColumnName { get; set; }
        public string TableName { get; set; }
        public string AliasName { get; set; }
        public string SqlFilter { get; set; }
        public string FactTableName { get; set; }
        public string FactTableJoinKey { get; set; }
        public List<string> FactGroupName { get; set; }
        public bool DrillThruDefault { get; set; }
        public string DrillThruType { get; set; }
        public string DimensionTableJoinKey { get; set; }
        public bool? Get_FilterfromFact { get; set; }
        public string FactFilter { get; set; }
        public bool CreatePaletteConfiguration { get; set; }
        public int? Fk_CategoryId { get; set; }

        public int DisplayOrder { get; set; }
        public string EmptyColor { get; set; }
        public string FunctionName_forhavingclause { get; set; }
        public string JavascriptTarget { get; set; }
        public string SqlColumnFunction { get; set; }
        public string SqlColumnFunctionText { get; set; }
        public string SqlColumnName1_distinct { get; set; }
        public string SqlColumnName1 { get; set; }
        public string SqlTableName1 { get; set; }
        public string SqlTableName1_PK { get; set; }
        public string SqlAliasName1 { get; set; }
        public string SqlFieldName { get; set; }
        public string SqlFactTableName { get; set; }
        public string SqlFactTableName_PK { get; set; }
        public string SqlFactTableAliasName { get; set; }
        public string SqlFactGroupName { get; set; }

        public string additionalClasses { get; set; }
        public List<string> ComputedCategoryName { get; set; }

        public List<DTO_MetaDataMapDefaultFilter> DefaultFilters { get; set; }

        public MetaDataApiDTO_MetaData()
        {

        }
        /// <summary>
        /// Copies a DTO_MetaData into the API shape one member at a time. A null dtoMetaData throws
        /// NullReferenceException on the first line. A member added to either class is not carried
        /// over unless a line is added here.
        /// </summary>
        public MetaDataApiDTO_MetaData(DTO_MetaData dtoMetaData)
        {
            this.CategoryName = dtoMetaData.CategoryName;
            this.DataType = dtoMetaData.DataType;
            this.DisplayInPalette = dtoMetaData.DisplayInPalette;
            this.DisplayOrder = dtoMetaData.DisplayOrder;
            this.DrillThruType = dtoMetaData.DrillThruType;
            // DrillThruDefault goes through Helper.ConvertToBool instead of a direct assignment,
            // so the source member's type can differ from this bool.
            this.DrillThruDefault = Helper.ConvertToBool(dtoMetaData.DrillThruDefault);
            this.EmptyColor = dtoMetaData.EmptyColor;
            this.FactFilter = dtoMetaData.FactFilter;

            this.FieldDesc = dtoMetaData.FieldDesc;
            this.FieldKey = dtoMetaData.FieldKey;
            this.FieldName = dtoMetaData.FieldName;
            this.FunctionNameText = dtoMetaData.FunctionNameText;
            this.FunctionName_forhavingclause = dtoMetaData.FunctionName_forhavingclause;
            this.JavascriptTarget = dtoMetaData.JavascriptTarget;
            this.ScaleId = dtoMetaData.ScaleId;
            this.RankOrganizer = dtoMetaData.RankOrganizer;
            this.SqlAliasName1 = dtoMetaData.SqlAliasName1;
            this.SqlColumnFunction = dtoMetaData.SqlColumnFunction;
            this.SqlColumnFunctionText = dtoMetaData.SqlColumnFunctionText;
            this.SqlColumnName1_distinct = dtoMetaData.SqlColumnName1_distinct;
            this.SqlColumnName1 = dtoMetaData.SqlColumnName1;
            this.FactGroupName = dtoMetaData.FactGroupName;
            this.SqlFactTableAliasName = dtoMetaData.SqlFactTableAliasName;
            this.SqlFactGroupName = dtoMetaData.SqlFactGroupName;
            // The target and source names differ: FactTableJoinKey is filled from
            // SqlFactTableJoinKey. SqlFactTableJoinKey has no counterpart in this class, so
            // renaming either side needs care.
            this.FactTableJoinKey = dtoMetaData.SqlFactTableJoinKey;
            this.SqlFactTableName = dtoMetaData.SqlFactTableName;
            this.SqlFactTableName_PK = dtoMetaData.SqlFactTableName_PK;
            this.SqlFieldName = dtoMetaData.SqlFieldName;
            this.SqlFilter = dtoMetaData.SqlFilter;
            this.SqlTableName1 = dtoMetaData.SqlTableName1;
            this.SqlTableName1_PK = dtoMetaData.SqlTableName1_PK;
            this.additionalClasses = dtoMetaData.additionalClasses;
            this.ComputedCategoryName = dtoMetaData.ComputedCategoryName;
            this.DefaultFilters = dtoMetaData.DefaultFilters;

        }

        /// <summary>
        /// Builds a flat text dump of every public property, including public ones inherited from
        /// ApiDTO. Property order is whatever reflection returns, which .NET does not guarantee.
        /// </summary>
        public override string ToString()
        {
            string properties = string.Empty;
            // Uses GetType(), not typeof, so a subclass instance lists the subclass's public
            // properties as well.
            var _properties = this.GetType().GetProperties();
            foreach (var property in _properties)
            {
                // Each pass prepends the text so far, so the result starts with a separator. For
                // example, FieldKey = 7 followed by CategoryName = "Sales" gives " || FieldKey : 7
                // || CategoryName : Sales". A null value formats as empty text. A List prints its
                // type name, not its items. A string is rebuilt on every pass, so cost grows with
                // property count.
                properties = string.Format("{0} || {1} : {2}", properties, property.Name, property.GetValue(this));
            }
            return properties;
        }
    }

    /// <summary>
    /// Same member set as MetaDataApiDTO_MetaData plus Fk_DrillThruTypeId and fk_FactTable. Its DTO
    /// constructor also fills FactTableName and those two keys, which the older class leaves unset.
    /// </summary>
    public class newMetaDataApiDTO_MetaData : ApiDTO
    {
        private string _dataType = string.Empty;
        public int FieldKey { get; set; }
        public string CategoryName { get; set; }
        public string FieldName { get; set; }
        public string FieldDesc { get; set; }
        public int FieldId { get; set; }
        public Helper.HLDataType DataType { get; set; }
        private string DataTypeString
        {
            get { return _dataType; }
            set
            {
                _dataType = value;
                this.DataType = Helper.EnumParse<Helper.HLDataType>(_dataType, true);
            }
        }

        public bool DisplayInPalette { get; set; }
        public bool Available { get; set; }
        public bool Filterable { get; set; }
        public bool Measurable { get; set; }
        public string FunctionNameText { get; set; }
        public int? CategoryDisplayOrder { get; set; }
        public int? FieldDisplayOrder { get; set; }
        public bool ShowInUserSettings { get; set; }
        public bool ShowUserSettingsFilter { get; set; }
        public bool AddNewVUDefault { get; set; }
        public int ScaleId { get; set; }
        public int RankOrganizer { get; set; }
        public string FunctionName { get; set; }
        public int Cardinality { get; set; }
        public int DisplayRows { get; set; }
        public bool IsPii { get; set; }

        public string ColumnName { get; set; }
        public string TableName { get; set; }
        public string AliasName { get; set; }
        public string SqlFilter { get; set; }
        public string FactTableName { get; set; }
        public string FactTableJoinKey { get; set; }
        public List<string> FactGroupName { get; set; }
        public bool DrillThruDefault { get; set; }
        public string DrillThruType { get; set; }
        public string DimensionTableJoinKey { get; set; }
        public bool? Get_FilterfromFact { get; set; }
        public string FactFilter { get; set; }
        public bool CreatePaletteConfiguration { get; set; }
        public int? Fk_CategoryId { get; set; }

        public int DisplayOrder { get; set; }
        public string EmptyColor { get; set; }
        public string FunctionName_forhavingclause { get; set; }
        public string JavascriptTarget { get; set; }
        public string SqlColumnFunction { get; set; }
        public string SqlColumnFunctionText { get; set; }
        public string SqlColumnName1_distinct { get; set; }
        public string SqlColumnName1 { get; set; }
        public string SqlTableName1 { get; set; }
        public string SqlTableName1_PK { get; set; }
        public string SqlAliasName1 { get; set; }
        public string SqlFieldName { get; set; }
        public string SqlFactTableName { get; set; }
        public string SqlFactTableName_PK { get; set; }
        public string SqlFactTableAliasName { get; set; }
        public string SqlFactGroupName { get; set; }

        public string additionalClasses { get; set; }
        public List<string> ComputedCategoryName { get; set; }

        public List<DTO_MetaDataMapDefaultFilter> DefaultFilters { get; set; }

        /// <summary>
        /// Nullable, so a record with no drill-through type id maps to null instead of 0.
        /// </summary>
        public int? Fk_DrillThruTypeId { get; set; }

        /// <summary>
        /// Not nullable, so a missing fact table shows as 0 after default construction.
        /// </summary>
        public int fk_FactTable { get; set; }



        public newMetaDataApiDTO_MetaData()
        {

        }
        /// <summary>
        /// Repeats the MetaDataApiDTO_MetaData mapping and adds the drill-through id and fact-table
        /// members at the end. The same null-argument and unmapped-member rules apply.
        /// </summary>
        public newMetaDataApiDTO_MetaData(DTO_MetaData dtoMetaData)
        {
            this.CategoryName = dtoMetaData.CategoryName;
            this.DataType = dtoMetaData.DataType;
            this.DisplayInPalette = dtoMetaData.DisplayInPalette;
            this.DisplayOrder = dtoMetaData.DisplayOrder;
            this.DrillThruType = dtoMetaData.DrillThruType;
            this.DrillThruDefault = Helper.ConvertToBool(dtoMetaData.DrillThruDefault);
            this.EmptyColor = dtoMetaData.EmptyColor;
            this.FactFilter = dtoMetaData.FactFilter;

            this.FieldDesc = dtoMetaData.FieldDesc;
            this.FieldKey = dtoMetaData.FieldKey;
            this.FieldName = dtoMetaData.FieldName;
            this.FunctionNameText = dtoMetaData.FunctionNameText;
            this.FunctionName_forhavingclause = dtoMetaData.FunctionName_forhavingclause;
            this.JavascriptTarget = dtoMetaData.JavascriptTarget;
            this.ScaleId = dtoMetaData.ScaleId;
            this.RankOrganizer = dtoMetaData.RankOrganizer;
            this.SqlAliasName1 = dtoMetaData.SqlAliasName1;
            this.SqlColumnFunction = dtoMetaData.SqlColumnFunction;
            this.SqlColumnFunctionText = dtoMetaData.SqlColumnFunctionText;
            this.SqlColumnName1_distinct = dtoMetaData.SqlColumnName1_distinct;
            this.SqlColumnName1 = dtoMetaData.SqlColumnName1;
            this.FactGroupName = dtoMetaData.FactGroupName;
            this.SqlFactTableAliasName = dtoMetaData.SqlFactTableAliasName;
            this.SqlFactGroupName = dtoMetaData.SqlFactGroupName;
            this.FactTableJoinKey = dtoMetaData.SqlFactTableJoinKey;
            this.SqlFactTableName = dtoMetaData.SqlFactTableName;
            this.SqlFactTableName_PK = dtoMetaData.SqlFactTableName_PK;
            this.SqlFieldName = dtoMetaData.SqlFieldName;
            this.SqlFilter = dtoMetaData.SqlFilter;
            this.SqlTableName1 = dtoMetaData.SqlTableName1;
            this.SqlTableName1_PK = dtoMetaData.SqlTableName1_PK;
            this.additionalClasses = dtoMetaData.additionalClasses;
            this.ComputedCategoryName = dtoMetaData.ComputedCategoryName;
            this.DefaultFilters = dtoMetaData.DefaultFilters;
            this.DrillThruType = dtoMetaData.DrillThruType;
            this.Fk_DrillThruTypeId = dtoMetaData.Fk_DrillThruTypeId;
            // Unlike the older class, FactTableName is copied here, so newMetaDataApiDTO_MetaData
            // carries the fact table both by name and by fk_FactTable.
            this.FactTableName = dtoMetaData.FactTableName;
            this.fk_FactTable = dtoMetaData.fk_FactTable;
        }

        /// <summary>
        /// Same reflection dump as in MetaDataApiDTO_MetaData. It includes Fk_DrillThruTypeId and
        /// fk_FactTable because they are public.
        /// </summary>
        public override string ToString()
        {
            string properties = string.Empty;
            var _properties = this.GetType().GetProperties();
            foreach (var property in _properties)
            {
                properties = string.Format("{0} || {1} : {2}", properties, property.Name, property.GetValue(this));
            }
            return properties;
        }
    }

    /// <summary>
    /// Adds no members. It only gives this payload its own type name on top of ApiDTO_Enum.
    /// </summary>
    public class MetaDataApiDTO_DataTypes : ApiDTO_Enum
    {

    }
    /// <summary>
    /// Like the following list classes, it inherits everything from ApiDTO_List&lt;string&gt; and
    /// differs only by type name.
    /// </summary>
    public class MetaDataApiDTO_FactTables : ApiDTO_List<string>
    {

    }
    public class MetaDataApiDTO_Tables : ApiDTO_List<string>
    {

    }
    public class MetaDataApiDTO_TableFields : ApiDTO_List<string>
    {

    }
    public class MetaDataApiDTO_Categories : ApiDTO_List<string>
    {

    }
    /// <summary>
    /// Pairs a list of metadata records with a connection string in one payload. Nothing here
    /// checks that the list is non-null.
    /// </summary>
    public class MetaDataApiDTO_MetaDataWithCS : ApiDTO
    {
        public List<MetaDataApiDTO_MetaData> Metadatas { get; set; }
        public string ConnectionString { get; set; }
    }
    #region MetaDataPaletteConfiguration
    /// <summary>
    /// Palette-facing subset of a field's metadata. DataType is plain text here, not the
    /// Helper.HLDataType enum used by the other metadata classes, so no parsing happens on
    /// assignment.
    /// </summary>
    public class MetaDataApiDTO_MetaDataPaletteConfiguration : ApiDTO
    {

        public int FieldKey { get; set; }
        public string CategoryName { get; set; }
        public string FieldName { get; set; }
        public string FieldDesc { get; set; }
        public string DataType { get; set; }
        public bool DisplayInPalette { get; set; }
        public bool Available { get; set; }
        public bool Filterable { get; set; }
        public bool Measurable { get; set; }
        public string FunctionNameText { get; set; }
        public int? CategoryDisplayOrder { get; set; }
        public int? FieldDisplayOrder { get; set; }
        public bool ShowInUserSettings { get; set; }
        public bool ShowUserSettingsFilter { get; set; }
        public bool AddNewVUDefault { get; set; }
        public int ScaleId { get; set; }
        public int RankOrganizer { get; set; }
        public string FunctionName { get; set; }
        public int Cardinality { get; set; }
        public int DisplayRows { get; set; }
        public int? Fk_CategoryId { get; set; }
        public bool IsPii { get; set; }

        /// <summary>
        /// Same reflection dump, listing only this class's public members and those inherited from
        /// ApiDTO.
        /// </summary>
        public override string ToString()
        {
            string properties = string.Empty;
            var _properties = this.GetType().GetProperties();
            foreach (var property in _properties)
            {
                properties = string.Format("{0} || {1} : {2}", properties, property.Name, property.GetValue(this));
            }
            return properties;
        }

        /// <summary>
        /// Takes object so it can be passed where a non-generic callback is expected. Any other
        /// runtime type throws InvalidCastException on the first cast. It replaces Links with a new
        /// dictionary, dropping existing entries, and stores one link under the HttpMethod.Get
        /// text. For example, FieldKey 42 gives "/API/v3/MetaDataPaletteConfiguration/42".
        /// </summary>
        public static void CreateLinks(object obj)
        {
            ((MetaDataApiDTO_MetaDataPaletteConfiguration)obj).Links = new Dictionary<object, List<Link>>();
            ((MetaDataApiDTO_MetaDataPaletteConfiguration)obj).Links[HttpMethod.Get.ToString()] = new List<Link>()
            {

                new Link() { Url = $"/API/v3/MetaDataPaletteConfiguration/{((MetaDataApiDTO_MetaDataPaletteConfiguration)obj).FieldKey}",
                    Rel = "MetaDataPaletteConfiguraion" }
            };
        }
    }

    /// <summary>
    /// Bool-result payload with no members of its own.
    /// </summary>
    public class MetaDataApiDTO_DeleteMetaDataPaletteConfiguration : ApiDTO_Bool
    {

    }


    #endregion

    #region MetaDataField
    /// <summary>
    /// One physical field mapping, covering its column, table, alias and fact-table join data. It
    /// can carry the full MetaData record nested inside it.
    /// </summary>
    public class MetaDataApiDTO_MetaDataField : ApiDTO
    {
        public int FieldKey { get; set; }
        public int FieldId { get; set; }
        public string ColumnName { get; set; }
        public string TableName { get; set; }
        public string AliasName { get; set; }
        public string SqlFilter { get; set; }
        public string FactTableName { get; set; }
        public string FactTableJoinKey { get; set; }
        public string FactGroupName { get; set; }
        public bool DrillThruDefault { get; set; }
        public string DrillThruType { get; set; }
        public string DimensionTableJoinKey { get; set; }
        public bool? Get_FilterfromFact { get; set; }
        public string FactFilter { get; set; }
        public bool IsPromotedToPalette { get; set; }
        /// <summary>
        /// Holds the nested API form, built by the DTO constructor from dtoMetaDataField.MetaData.
        /// It stays null when the source has none.
        /// </summary>
        public MetaDataApiDTO_MetaData MetaData { get; set; }
        public int? Fk_DrillThruTypeId { get; set; }
        public int? Fk_FactGroupId { get; set; }


        /// <summary>
        /// Same cast-and-replace pattern as the palette class. Here the URL is keyed by FieldId,
        /// not FieldKey, so an object with FieldId 0 gets "/API/v3/MetaDataField/0".
        /// </summary>
        public static void CreateLinks(object obj)
        {
            ((MetaDataApiDTO_MetaDataField)obj).Links = new Dictionary<object, List<Link>>();
            ((MetaDataApiDTO_MetaDataField)obj).Links[HttpMethod.Get.ToString()] = new List<Link>()
            {

                new Link() { Url = $"/API/v3/MetaDataField/{((MetaDataApiDTO_MetaDataField)obj).FieldId}",
                    Rel = "MetaDataField" }
            };
        }

        /// <summary>
        /// Reflection dump. The nested MetaData prints through its own ToString override, so its "
        /// || " list appears inline after "MetaData : ".
        /// </summary>
        public override string ToString()
        {
            string properties = string.Empty;
            var _properties = this.GetType().GetProperties();
            foreach (var property in _properties)
            {
                properties = string.Format("{0} || {1} : {2}", properties, property.Name, property.GetValue(this));
            }
            return properties;
        }

        public MetaDataApiDTO_MetaDataField()
        {
        }

        /// <summary>
        /// Field-level copy of a DTO_MetaDataField. A null argument throws NullReferenceException
        /// on the first line.
        /// </summary>
        public MetaDataApiDTO_MetaDataField(DTO_MetaDataField dtoMetaDataField)
        {
            this.AliasName = dtoMetaDataField.AliasName;
            this.ColumnName = dtoMetaDataField.ColumnName;
            this.DimensionTableJoinKey = dtoMetaDataField.DimensionTableJoinKey;
            this.DrillThruDefault = dtoMetaDataField.DrillThruDefault;
            this.DrillThruType = dtoMetaDataField.DrillThruType;
            this.FactFilter = dtoMetaDataField.FactFilter;
            this.FactGroupName = dtoMetaDataField.FactGroupName;
            this.FactTableJoinKey = dtoMetaDataField.FactTableJoinKey;
            this.FactTableName = dtoMetaDataField.FactTableName;
            this.FieldId = dtoMetaDataField.FieldId;
            this.FieldKey = dtoMetaDataField.FieldKey;
            this.Get_FilterfromFact = dtoMetaDataField.Get_FilterfromFact;
            this.SqlFilter = dtoMetaDataField.SqlFilter;
            this.TableName = dtoMetaDataField.TableName;
            // Convert.ToBoolean turns the source value into a bool. It throws for input it cannot
            // convert, such as text other than "True" or "False".
            this.IsPromotedToPalette = Convert.ToBoolean(dtoMetaDataField.IsPromotedToPalette);
            this.Fk_DrillThruTypeId = dtoMetaDataField.Fk_DrillThruTypeId;
            this.Fk_FactGroupId = dtoMetaDataField.Fk_FactGroupId;
            // The null check keeps a field without metadata from throwing inside the
            // MetaDataApiDTO_MetaData constructor. It then maps the child with that constructor,
            // not the newMetaDataApiDTO_MetaData one.
            this.MetaData = dtoMetaDataField.MetaData == null ? null : new MetaDataApiDTO_MetaData(dtoMetaDataField.MetaData);
        }
    }

    /// <summary>
    /// Same members as MetaDataApiDTO_MetaDataField plus a nullable DataType. It has no
    /// parameterless constructor, so a DTO_MetaDataField is needed to create one.
    /// </summary>
    public class newMetaDataApiDTO_MetaDataField : ApiDTO
    {
        public int FieldKey { get; set; }
        public int FieldId { get; set; }
        public string ColumnName { get; set; }
        public string TableName { get; set; }
        public string AliasName { get; set; }
        public string SqlFilter { get; set; }
        public string FactTableName { get; set; }
        public string FactTableJoinKey { get; set; }
        public string FactGroupName { get; set; }
        public bool DrillThruDefault { get; set; }
        public string DrillThruType { get; set; }
        public string DimensionTableJoinKey { get; set; }
        public bool? Get_FilterfromFact { get; set; }
        public string FactFilter { get; set; }
        public bool IsPromotedToPalette { get; set; }
        public MetaDataApiDTO_MetaData MetaData { get; set; }
        public int? Fk_DrillThruTypeId { get; set; }
        public int? Fk_FactGroupId { get; set; }
        /// <summary>
        /// Nullable, so a field whose source carries no data type stays null instead of the enum's
        /// zero value.
        /// </summary>
        public Helper.HLDataType? DataType { get; set; }

        /// <summary>
        /// Same mapping as MetaDataApiDTO_MetaDataField's DTO constructor, with DataType added at
        /// the end. The nested MetaData is still built as MetaDataApiDTO_MetaData.
        /// </summary>
        public newMetaDataApiDTO_MetaDataField(DTO_MetaDataField dtoMetaDataField)
        {
            this.AliasName = dtoMetaDataField.AliasName;
            this.ColumnName = dtoMetaDataField.ColumnName;
            this.DimensionTableJoinKey = dtoMetaDataField.DimensionTableJoinKey;
            this.DrillThruDefault = dtoMetaDataField.DrillThruDefault;
            this.DrillThruType = dtoMetaDataField.DrillThruType;
            this.FactFilter = dtoMetaDataField.FactFilter;
            this.FactGroupName = dtoMetaDataField.FactGroupName;
            this.FactTableJoinKey = dtoMetaDataField.FactTableJoinKey;
            this.FactTableName = dtoMetaDataField.FactTableName;
            this.FieldId = dtoMetaDataField.FieldId;
            this.FieldKey = dtoMetaDataField.FieldKey;
            this.Get_FilterfromFact = dtoMetaDataField.Get_FilterfromFact;
            this.SqlFilter = dtoMetaDataField.SqlFilter;
            this.TableName = dtoMetaDataField.TableName;
            this.IsPromotedToPalette = Convert.ToBoolean(dtoMetaDataField.IsPromotedToPalette);
            this.Fk_DrillThruTypeId = dtoMetaDataField.Fk_DrillThruTypeId;
            this.Fk_FactGroupId = dtoMetaDataField.Fk_FactGroupId;
            this.MetaData = dtoMetaDataField.MetaData == null ? null : new MetaDataApiDTO_MetaData(dtoMetaDataField.MetaData);
            this.DataType = dtoMetaDataField.DataType;
        }
    }

    public class MetaDataApiDTO_RefInit : ApiDTO
    {
        /// <summary>
        /// Maps a name to a list of rows, each row being a column-to-value dictionary. The shape is
        /// left open, so values are untyped objects.
        /// </summary>
        public Dictionary<string, List<Dictionary<string, object>>> result { get; set; }
    }

    public class MetaDataApiDTO_RefInitResult : ApiDTO
    {
        /// <summary>
        /// A single list of column-to-value rows, the same shape as one entry of
        /// MetaDataApiDTO_RefInit.result.
        /// </summary>
        public List<Dictionary<string, object>> result { get; set; }
    }
    /// <summary>
    /// Bool-result payload with no members of its own.
    /// </summary>
    public class MetaDataApiDTO_DeleteMetaDataField : ApiDTO_Bool
    {

    }
    #endregion

    #region MetaDataTable
    /// <summary>
    /// One table's metadata: name, primary key, alias and type, with the relations that point from
    /// it.
    /// </summary>
    public class MetaDataApiDTO_MetaDataTable : ApiDTO
    {
        public int Id { get; set; }
        public string TableName { get; set; }
        public string PrimaryKeyName { get; set; }
        public string AliasName { get; set; }
        public string TableType { get; set; }
        public List<MetaDataApiDTO_MetaDataTableRelation> MetaDataTableRelation { get; set; }

        /// <summary>
        /// Builds the GET link by plain concatenation with TableName. A null name yields
        /// "/API/v3/MetaDataTable/". The name is not URL-encoded, so a space or slash goes into the
        /// path as is.
        /// </summary>
        public static void CreateLinks(object obj)
        {
            ((MetaDataApiDTO_MetaDataTable)obj).Links = new Dictionary<object, List<Link>>();
            ((MetaDataApiDTO_MetaDataTable)obj).Links[HttpMethod.Get.ToString()] = new List<Link>()
            {
                new Link() { Url = "/API/v3/MetaDataTable/" + ((MetaDataApiDTO_MetaDataTable)obj).TableName,
                    Rel = "MetaDataTable" }
            };
        }

        public MetaDataApiDTO_MetaDataTable()
        {

        }
        /// <summary>
        /// A null dtoMetaDataTable throws on the first line.
        /// </summary>
        public MetaDataApiDTO_MetaDataTable(DTO_MetaDataTable dtoMetaDataTable)
        {
            this.Id = dtoMetaDataTable.Id;
            this.AliasName = dtoMetaDataTable.AliasName;
            this.PrimaryKeyName = dtoMetaDataTable.PrimaryKeyName;
            this.TableName = dtoMetaDataTable.TableName;
            this.TableType = dtoMetaDataTable.TableType;
            // Converts each relation through the MetaDataApiDTO_MetaDataTableRelation constructor.
            // A null source list stays null, while an empty one becomes an empty list, so callers
            // see the difference.
            this.MetaDataTableRelation = dtoMetaDataTable.MetaDataTableRelation == null ? null : dtoMetaDataTable.MetaDataTableRelation.Select(rel => new MetaDataApiDTO_MetaDataTableRelation(rel)).ToList();
        }
    }

    /// <summary>
    /// One foreign-key link between TableName and RelatedTableName, with FK_Name holding the key's
    /// name.
    /// </summary>
    public class MetaDataApiDTO_MetaDataTableRelation : ApiDTO
    {
        public int _Id { get; set; }
        public string TableName { get; set; }
        public string RelatedTableName { get; set; }
        public string FK_Name { get; set; }

        public MetaDataApiDTO_MetaDataTableRelation()
        {

        }

        /// <summary>
        /// A null relation throws on the first line.
        /// </summary>
        public MetaDataApiDTO_MetaDataTableRelation(DTO_MetaDataTableRelation relation)
        {
            this._Id = relation._Id;
            this.TableName = relation.TableName;
            this.RelatedTableName = relation.RelatedTableName;
            this.FK_Name = relation.FK_Name;
        }
    }

    /// <summary>
    /// Marked Obsolete, so any use of this type raises a warning at build time.
    /// </summary>
    [Obsolete]
    public class MetaDataApiDTO_DrillThruTypes : ApiDTO_String
    {

    }

    /// <summary>
    /// String-result payload with no members of its own.
    /// </summary>
    public class MetaDataApiDTO_MetaDataTablePrimaryKey : ApiDTO_String
    {

    }
    #endregion

    #region MetaDataFactGroup
    /// <summary>
    /// A fact group's key, name and availability flag.
    /// </summary>
    public class MetaDataApiDTO_MetadataFactGroup : ApiDTO
    {
        public MetaDataApiDTO_MetadataFactGroup()
        {
        }

        /// <summary>
        /// Overwrites Available with the source value, so the true default only holds for the
        /// parameterless constructor.
        /// </summary>
        public MetaDataApiDTO_MetadataFactGroup(DTO_MetaDataFactGroup factgroup)
        {
            this.FactGroupName = factgroup.FactGroupName;
            this.Available = factgroup.Available;
            this._key = factgroup._key;
        }
        public int _key { get; set; }
        public string FactGroupName { get; set; }
        /// <summary>
        /// The initializer runs before any constructor body, so a new object starts with Available
        /// = true unless a constructor assigns it.
        /// </summary>
        public bool Available { get; set; } = true;

    }

    /// <summary>
    /// Same pattern as the fact group class: key, name and an Available flag defaulting to true,
    /// overwritten by the DTO constructor.
    /// </summary>
    public class MetaDataApiDTO_MetadataDrillThruType : ApiDTO
    {
        public MetaDataApiDTO_MetadataDrillThruType()
        {
        }

        public MetaDataApiDTO_MetadataDrillThruType(DTO_MetaDataDrillThruType drillthrutype)
        {
            this.DrillThruType = drillthrutype.DrillThruType;
            this.Available = drillthrutype.Available;
            this._key = drillthrutype._key;
        }
        public int _key { get; set; }
        public string DrillThruType { get; set; }
        public bool Available { get; set; } = true;
    }


    #region MetaDataCategory
    /// <summary>
    /// Category lookup entry. It has the same key, name and Available pattern as the fact group and
    /// drill-through type classes.
    /// </summary>
    public class MetaDataApiDTO_MetaDataCategory:ApiDTO
    {
        public int _key { get; set; }
        public string Category { get; set; } 
        public bool Available { get; set; } = true;
        /// <summary>
        /// Sets Category to an empty string so a default-built category never has a null name,
        /// while Available keeps its initializer value of true.
        /// </summary>
        public MetaDataApiDTO_MetaDataCategory()
        {
            this.Category = string.Empty;
        }

        /// <summary>
        /// Copies all three members, so Available reflects the source rather than the true default.
        /// </summary>
        public MetaDataApiDTO_MetaDataCategory(DTO_MetaDataCategory category)
        {
            this.Category = category.Category;
            this.Available = category.Available;
            this._key = category._key;
        }
    }
    #endregion
    #endregion

    /// <summary>
    /// A page of filter values for one metadata field, plus two counts.
    /// </summary>
    public class MetaDataApiDTO_FilterListMetaDataValue : ApiDTO
    {
        public List<DTO_FilterValue> MetaDataValues { get; set; }
        public List<DTO_FilterValue> filterValueList { get; set; }
        /// <summary>
        /// totalRowCount is copied from the source's totalRows. totalValuesCount is the size of
        /// filterValueList, so the two can differ.
        /// </summary>
        public int totalRowCount { get; set; }
        public int totalValuesCount { get; set; }

        /// <summary>
        /// Starts with empty lists and zero counts, so a caller can add to the lists without null
        /// checks.
        /// </summary>
        public MetaDataApiDTO_FilterListMetaDataValue()
        {
            MetaDataValues = new List<DTO_FilterValue>();
            filterValueList = new List<DTO_FilterValue>();
            totalRowCount = 0;
            totalValuesCount = 0;
        }

        /// <summary>
        /// The lists are assigned from the source, not copied item by item. MetaDataValues may be
        /// null if the source holds null, while searchListValues must be non-null because Count()
        /// is called on it.
        /// </summary>
        public MetaDataApiDTO_FilterListMetaDataValue(DTO_FilterListMetaDataValue dtoFilterListMetaDataValue)
        {
            MetaDataValues = dtoFilterListMetaDataValue.MetaDataValues;
            filterValueList = dtoFilterListMetaDataValue.searchListValues;
            totalRowCount = dtoFilterListMetaDataValue.totalRows;
            // For example, 3 searchListValues with totalRows of 120 give totalValuesCount 3 and
            // totalRowCount 120.
            totalValuesCount = dtoFilterListMetaDataValue.searchListValues.Count();
        }
    }
}
