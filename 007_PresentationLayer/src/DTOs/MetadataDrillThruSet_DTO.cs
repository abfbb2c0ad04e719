/*
 * Builds the API view of a metadata drill-through set from a DTO_MetadataDrillThruSet in two
 * shapes. In the first, columns keep their data type as text. In the second, columns carry a
 * parsed HLDataType plus sort, navigation and table-key members. Each converting constructor
 * copies the scalar members, projects every source column into the matching column DTO ordered by
 * DisplayOrder, and asks a newly created API controller for the sort columns of the same source
 * set. The remaining classes wrap a table list, a string or a bool result under their own names.
 */
using ValtaTo.BusinessLayer;
using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.PresentationLayer
{
	public class MetadataDrillThruSetApiDTO_MDS : ApiDTO
	{
		public int Id { get; set; }
		public string HLSysType { get; set; }
		public string? Name { get; set; }
		public string? FactGroupName { get; set; }
		public string? DrillThruType { get; set; }
		public string? FromTableQuery { get; set; }
		public string? DefaultAliasName { get; set; }
		public byte isDefault { get; set; }
		public DateTime? CreatedOn { get; set; }
		public DateTime? LastUpdatedOn { get; set; }
		public List<MetadataDrillThruColumnApiDTO_MDSC> drillThruSetColumns { get; set; }
		public string? SortColumns { get; set; }
		public List<MetadataDrillThruColumnApiDTO_MDSC> SortColumnsForOrderBy { get; set; }
		public int MeasureId { get; set; }
		public byte? RenderMode { get; set; }
		public string? AdditionalButtons { get; set; }
		public bool? IsSearchAllowed { get; set; }
		public bool? IsColumnSearchAllowed { get; set; }
		public bool Visible { get; set; }		
		/// <summary>
		/// Starts with empty column lists and empty strings, MeasureId -1, isDefault 0 and both
		/// search flags null. Visible stays false, and RenderMode and both dates stay null.
		/// </summary>
		public MetadataDrillThruSetApiDTO_MDS()
		{
			drillThruSetColumns = new List<MetadataDrillThruColumnApiDTO_MDSC>();
			SortColumnsForOrderBy = new List<MetadataDrillThruColumnApiDTO_MDSC>();
			Name = string.Empty;
			MeasureId = -1;
			isDefault = 0;
			IsSearchAllowed = null;
			IsColumnSearchAllowed = null;
			HLSysType = string.Empty;
			FactGroupName = string.Empty;
			FromTableQuery = string.Empty;
			DrillThruType = string.Empty;
			DefaultAliasName = string.Empty;
			SortColumns = string.Empty;
			AdditionalButtons = string.Empty;
		}

		/// <summary>
		/// Builds the view from a business DTO. The source column list must be non-null, since
		/// Select on a null sequence throws ArgumentNullException.
		/// </summary>
		public MetadataDrillThruSetApiDTO_MDS(DTO_MetadataDrillThruSet dtoMetadataDrillThruSet)
		{
			// The controller is created only to compute SortColumnsForOrderBy and is not kept
			// after the constructor.
			API.V3.MetadataDrillThruV3Controller metadataDrillThruV3Controller = new API.V3.MetadataDrillThruV3Controller();
			AdditionalButtons = dtoMetadataDrillThruSet.AdditionalButtons;
			CreatedOn = dtoMetadataDrillThruSet.CreatedOn;
			DefaultAliasName = dtoMetadataDrillThruSet.DefaultAliasName;
			// Each source column becomes a MetadataDrillThruColumnApiDTO_MDSC with the same
			// values, and javascriptTargetParams feeds JavascriptTargetParams. The list is then
			// sorted ascending by DisplayOrder. OrderBy is stable, so columns with DisplayOrder 3,
			// 1, 1 come out as the two 1s in source order, followed by 3.
			drillThruSetColumns = dtoMetadataDrillThruSet.drillThruSetColumns.Select(m => new MetadataDrillThruColumnApiDTO_MDSC{
				AllowedPrivileges = m.AllowedPrivileges,
				JavascriptTarget = m.JavascriptTarget,
				APIContext = m.APIContext,
				ColumnName = m.ColumnName,
				CreatedOn = m.CreatedOn,
				DataType = m.DataType,
				DisplayOrder = m.DisplayOrder,
				EmptyColor = m.EmptyColor,
				FieldName = m.FieldName,
				fk_ocvid = m.fk_ocvid,
				hideInDrillThru = m.hideInDrillThru,
				Id = m.Id,
				JavascriptTargetParams = m.javascriptTargetParams,
				LastUpdatedOn = m.LastUpdatedOn,
				MetaDataDrillThruSetId = m.MetaDataDrillThruSetId,
				MetaDataId = m.MetaDataId,
				storedProcedureToFetchTargetObject = m.storedProcedureToFetchTargetObject,
				TableName = m.TableName,
				EncryptforMDSCId = m.EncryptforMDSCId,
				MetadataIdForEncryptforMDSCId = m.MetadataIdForEncryptforMDSCId,
				SortOrder = m.SortOrder,
				DisplayTruncateColumn = m.DisplayTruncateColumn,
			}).OrderBy(e => e.DisplayOrder).ToList();
			// SortColumnsForOrderBy is computed by the controller from the source set, not from
			// the projected drillThruSetColumns.
			SortColumnsForOrderBy = metadataDrillThruV3Controller.GetSortColumnsListForOrderBy(dtoMetadataDrillThruSet);
			DrillThruType = dtoMetadataDrillThruSet.DrillThruType;
			FactGroupName = dtoMetadataDrillThruSet.FactGroupName;
			FromTableQuery = dtoMetadataDrillThruSet.FromTableQuery;
			HLSysType = dtoMetadataDrillThruSet.HLSysType;
			Id = dtoMetadataDrillThruSet.Id;
			isDefault = dtoMetadataDrillThruSet.isDefault;
			LastUpdatedOn = dtoMetadataDrillThruSet.LastUpdatedOn;
			IsSearchAllowed = dtoMetadataDrillThruSet.IsSearchAllowed;
			IsColumnSearchAllowed = dtoMetadataDrillThruSet.IsColumnSearchAllowed;
			MeasureId = dtoMetadataDrillThruSet.MeasureId;
			Name = dtoMetadataDrillThruSet.Name;
			RenderMode = dtoMetadataDrillThruSet.RenderMode;
			SortColumns = dtoMetadataDrillThruSet.SortColumns;
			Visible = dtoMetadataDrillThruSet.Visible;

		}
	}

	public class newMetadataDrillThruSetApiDTO_MDS : ApiDTO
	{
		public int Id { get; set; }
		public string HLSysType { get; set; }
		public string? Name { get; set; }
		public string? FactGroupName { get; set; }
		public string? DrillThruType { get; set; }
		public string? FromTableQuery { get; set; }
		public string? DefaultAliasName { get; set; }
		public byte isDefault { get; set; }
		public DateTime? CreatedOn { get; set; }
		public DateTime? LastUpdatedOn { get; set; }
		public List<newMetadataDrillThruColumnApiDTO_MDSC> drillThruSetColumns { get; set; }
		public string? SortColumns { get; set; }
		public List<newMetadataDrillThruColumnApiDTO_MDSC> SortColumnsForOrderBy { get; set; }
		public int MeasureId { get; set; }
		public byte? RenderMode { get; set; }
		public string? AdditionalButtons { get; set; }
		public bool? IsSearchAllowed { get; set; }
		public bool? IsColumnSearchAllowed { get; set; }
		public bool Visible { get; set; }
		public int fk_FactTable { get; set; }
		public int fk_DrillThruType { get; set; }
		/// <summary>
		/// Uses the same defaults as MetadataDrillThruSetApiDTO_MDS, plus fk_FactTable and
		/// fk_DrillThruType at -1.
		/// </summary>
		public newMetadataDrillThruSetApiDTO_MDS()
		{
			drillThruSetColumns = new List<newMetadataDrillThruColumnApiDTO_MDSC>();
			SortColumnsForOrderBy = new List<newMetadataDrillThruColumnApiDTO_MDSC>();
			Name = string.Empty;
			MeasureId = -1;
			isDefault = 0;
			IsSearchAllowed = null;
			IsColumnSearchAllowed = null;
			HLSysType = string.Empty;
			FactGroupName = string.Empty;
			FromTableQuery = string.Empty;
			DrillThruType = string.Empty;
			DefaultAliasName = string.Empty;
			SortColumns = string.Empty;
			AdditionalButtons = string.Empty;
			fk_FactTable = -1;
			fk_DrillThruType = -1;
		}

		/// <summary>
		/// Follows the same mapping as the text-typed set constructor, but converts each column's
		/// type and copies the extra column and key members.
		/// </summary>
		public newMetadataDrillThruSetApiDTO_MDS(DTO_MetadataDrillThruSet dtoMetadataDrillThruSet)
		{
			// Here MetadataDrillThruToolController supplies the sort columns, already typed as
			// newMetadataDrillThruColumnApiDTO_MDSC items.
			API.V3.MetadataDrillThruToolController metadataDrillThruV3Controller = new API.V3.MetadataDrillThruToolController();
			AdditionalButtons = dtoMetadataDrillThruSet.AdditionalButtons;
			CreatedOn = dtoMetadataDrillThruSet.CreatedOn;
			DefaultAliasName = dtoMetadataDrillThruSet.DefaultAliasName;
			// Each column's DataType string is parsed into HLDataType with case-sensitive
			// Enum.Parse, so "Varchar" maps to HLDataType.Varchar. A name matching no member
			// throws ArgumentException, and a null throws ArgumentNullException, either of which
			// fails the whole constructor. MetaDataId passes through the column's setter, so an id
			// of 0 or below becomes null.
			drillThruSetColumns = dtoMetadataDrillThruSet.drillThruSetColumns.Select(m => new newMetadataDrillThruColumnApiDTO_MDSC
			{
				AllowedPrivileges = m.AllowedPrivileges,
				JavascriptTarget = m.JavascriptTarget,
				APIContext = m.APIContext,
				ColumnName = m.ColumnName,
				CreatedOn = m.CreatedOn,
				DataType = (Helper.HLDataType)Enum.Parse(typeof(Helper.HLDataType), m.DataType),
				DisplayOrder = m.DisplayOrder,
				EmptyColor = m.EmptyColor,
				FieldName = m.FieldName,
				fk_ocvid = m.fk_ocvid,
				hideInDrillThru = m.hideInDrillThru,
				Id = m.Id,
				JavascriptTargetParams = m.javascriptTargetParams,
				LastUpdatedOn = m.LastUpdatedOn,
				MetaDataDrillThruSetId = m.MetaDataDrillThruSetId,
				MetaDataId = m.MetaDataId,
				storedProcedureToFetchTargetObject = m.storedProcedureToFetchTargetObject,
				TableName = m.TableName,
				EncryptforMDSCId = m.EncryptforMDSCId,
				MetadataIdForEncryptforMDSCId = m.MetadataIdForEncryptforMDSCId,
				SortOrder = m.SortOrder,
				DisplayTruncateColumn = m.DisplayTruncateColumn,
				IsSortable = m.IsSortable,
				IsNavigationAllowed = m.IsNavigationAllowed,
				fk_TableName = m.fk_TableName,
			}).OrderBy(e => e.DisplayOrder).ToList();
			SortColumnsForOrderBy = metadataDrillThruV3Controller.GetSortColumnsListForOrderBy(dtoMetadataDrillThruSet);
			DrillThruType = dtoMetadataDrillThruSet.DrillThruType;
			FactGroupName = dtoMetadataDrillThruSet.FactGroupName;
			FromTableQuery = dtoMetadataDrillThruSet.FromTableQuery;
			HLSysType = dtoMetadataDrillThruSet.HLSysType;
			Id = dtoMetadataDrillThruSet.Id;
			isDefault = dtoMetadataDrillThruSet.isDefault;
			LastUpdatedOn = dtoMetadataDrillThruSet.LastUpdatedOn;
			IsSearchAllowed = dtoMetadataDrillThruSet.IsSearchAllowed;
			IsColumnSearchAllowed = dtoMetadataDrillThruSet.IsColumnSearchAllowed;
			MeasureId = dtoMetadataDrillThruSet.MeasureId;
			Name = dtoMetadataDrillThruSet.Name;
			RenderMode = dtoMetadataDrillThruSet.RenderMode;
			SortColumns = dtoMetadataDrillThruSet.SortColumns;
			Visible = dtoMetadataDrillThruSet.Visible;
			fk_FactTable = dtoMetadataDrillThruSet.fk_FactTable;
			fk_DrillThruType = dtoMetadataDrillThruSet.fk_DrillThruType;
		}
	}

	/// <summary>
	/// Wraps a list of DTO_MDSTable rows that starts empty.
	/// </summary>
	public class MetadataDrillThruSetApiDTO_MDSTable : ApiDTO
	{
		public List<DTO_MDSTable> mdsTable { get; set; }

		public MetadataDrillThruSetApiDTO_MDSTable()
		{
			mdsTable = new List<DTO_MDSTable>();
		}
	}

	/// <summary>
	/// This class and the three below add no members; they give ApiDTO_String and ApiDTO_Bool
	/// results distinct type names.
	/// </summary>
	public class MetadataDrillThruSetApiDTO_FactGroups : ApiDTO_String
	{
		public MetadataDrillThruSetApiDTO_FactGroups() { }
	}

	public class MetadataDrillThruSetApiDTO_DrillThruType : ApiDTO_String
	{
		public MetadataDrillThruSetApiDTO_DrillThruType() { }
	}
	public class MetadataDrillThruSetApiDTO_FromTableQuery : ApiDTO_String
	{
		public MetadataDrillThruSetApiDTO_FromTableQuery() { }
	}

	public class MetadataDrillThruSetApiDTO_Delete : ApiDTO_Bool
	{
		public MetadataDrillThruSetApiDTO_Delete() { }
	}
}
