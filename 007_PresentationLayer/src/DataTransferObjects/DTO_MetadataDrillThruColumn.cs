using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A column of a drill-through set: the metadata field or table column it shows, how, and the SQL that joins it.
    /// </summary>
    public class DTO_MetadataDrillThruColumn
    {
        public int Id { get; set; }
        public int MetaDataDrillThruSetId { get; set; }
        public int? MetaDataId { get; set; }
        public int MDSColumnId { get; set; }
        public string FieldName { get; set; }
        public string ColumnName { get; set; }
        public string TableName { get; set; }
        public int fk_TableName { get; set; }
        public string DataType { get; set; }
        public int DisplayOrder { get; set; }
        public string SortOrder { get; set; }
        public bool? hideInDrillThru { get; set; }
        public bool? DisplayTruncateColumn { get; set; }
        public bool IsSortable { get; set; }
        public bool IsFactColNonNullable { get; set; }
        public string EmptyColor { get; set; }
        public string DisplayFormat { get; set; }
        public string JavascriptTarget { get; set; }
        public string javascriptTargetParams { get; set; }
        public string APIContext { get; set; }
        public string AllowedPrivileges { get; set; }
        public string storedProcedureToFetchTargetObject { get; set; }
        public int? EncryptforMDSCId { get; set; }
        public int? MetadataIdForEncryptforMDSCId { get; set; }
        public int fk_ocvid { get; set; }
        public DateTime? CreatedOn { get; set; }
        public DateTime? LastUpdatedOn { get; set; }
        public string SqlTableName1 { get; set; }
        public string SqlTableName1_PK { get; set; }
        public string SqlAliasName1 { get; set; }
        public string SqlColumnName1 { get; set; }
        public string SqlFactTableName { get; set; }
        public string SqlFactTableAliasName { get; set; }
        public string SqlFactTableJoinKey { get; set; }
        public bool IsNavigationAllowed { get; set; }
    }
}
