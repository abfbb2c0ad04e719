/*
 * Describes a drill-through set column with a typed HLDataType and sort and navigation flags, and
 * normalizes its metadata id so that only positive ids are kept.
 */
using ValtaTo.CommonPlatform;
using ValtaTo.Utilities;
using System;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.PresentationLayer
{
    public class newMetadataDrillThruColumnApiDTO_MDSC : ApiDTO
	{
		/// <summary>
		/// Backing field for MetaDataId, written only through that property's setter.
		/// </summary>
		private int? _metadataid;
		public int Id { get; set; }
		public int? MetaDataDrillThruSetId { get; set; }
		public int? MetaDataId { 
			get 
			{ 
				return _metadataid; 			
			} 
			set
			{
				// Non-positive ids become null, so 42 stays 42 while 0 or -5 become null. A null
				// value also stays null, because the lifted comparison null > 0 is false.
				_metadataid = (value > 0) ? value : null;
			} 
		}
		public HLDataType DataType { get; set; }
		public string? FieldName { get; set; }
		public int DisplayOrder { get; set; }
		public DateTime? CreatedOn { get; set; }
		public DateTime? LastUpdatedOn { get; set; }
		public string? TableName { get; set; }
		public string? ColumnName { get; set; }
		public string? EmptyColor { get; set; }
		public string? JavascriptTarget { get; set; }
		public string? JavascriptTargetParams { get; set; }
		public bool? hideInDrillThru { get; set; }
		public string? storedProcedureToFetchTargetObject { get; set; }
		public int? EncryptforMDSCId { get; set; }
		public int? MetadataIdForEncryptforMDSCId { get; set; }
		public string? APIContext { get; set; }
		public string? AllowedPrivileges { get; set; }
		public int? fk_ocvid { get; set; }
		public string? SortOrder { get; set; }
		public bool? DisplayTruncateColumn { get; set; } = true;
		public bool IsSortable { get; set; }
		public bool IsNavigationAllowed { get; set; }
		public int fk_TableName { get; set; }
		/// <summary>
		/// fk_ocvid and fk_TableName start at -1 and IsSortable is false. DataType is not set, so
		/// it holds the enum's zero value, and MetaDataId stays null.
		/// </summary>
		public newMetadataDrillThruColumnApiDTO_MDSC()
		{
			fk_ocvid = -1;
			TableName = String.Empty;
			EmptyColor = String.Empty;
			JavascriptTarget = String.Empty;
			JavascriptTargetParams = String.Empty;
			storedProcedureToFetchTargetObject = String.Empty;
			APIContext = String.Empty;
			AllowedPrivileges = String.Empty;
			SortOrder = string.Empty;
			FieldName = String.Empty;
			ColumnName = String.Empty;
			fk_TableName = -1;
			IsSortable = false;
		}
	}
}
