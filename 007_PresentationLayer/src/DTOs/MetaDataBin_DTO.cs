/*
 * Holds one metadata bin for the API, either with fixed defaults or copied member for member from
 * a DTO_MetaDataBin.
 */
using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.PresentationLayer
{

	public class MetaDataApiDTO_MetaDataBin : ApiDTO
	{
		public int Id { get; set; }
		public string? Name { get; set; }
		public string? Description { get; set; }
		public bool Default { get; set; }
		public BinType BinType { get; set; }
		public HLDataType DataType { get; set; }
		public SqlDataType SqlDataType { get; set; }
		public string? SqlColumnName { get; set; }
		public string? SqlColumnText { get; set; }
		public string? SqlGroupNumber { get; set; }
		public string? FieldNameSuffix { get; set; }
		public SortOrder SortOrder { get; set; }
		public string? CanDrillThru { get; set; }

		/// <summary>
		/// Defaults give Id 0, CanDrillThru "Y", BinType Other, DataType Varchar, SqlDataType Other
		/// and SortOrder NotApplicable. Description starts empty, while Name and the Sql text
		/// members stay null.
		/// </summary>
		public MetaDataApiDTO_MetaDataBin()
		{
			Id = 0;
			Default = false;
			BinType = BinType.Other;
			DataType = HLDataType.Varchar;
			SqlDataType = SqlDataType.Other;
			SortOrder = SortOrder.NotApplicable;
			CanDrillThru = "Y";
			Description = string.Empty;
		}

		/// <summary>
		/// Copies all thirteen properties one to one from the business DTO, with no defaults or
		/// checks. A null argument throws NullReferenceException on the first read.
		/// </summary>
		public MetaDataApiDTO_MetaDataBin(DTO_MetaDataBin dtoMetaDataBin)
		{
			Id = dtoMetaDataBin.Id;
			Name = dtoMetaDataBin.Name;
			Description = dtoMetaDataBin.Description;
			Default = dtoMetaDataBin.Default;
			BinType = dtoMetaDataBin.BinType;
			DataType = dtoMetaDataBin.DataType;
			SqlDataType = dtoMetaDataBin.SqlDataType;
			SqlColumnName = dtoMetaDataBin.SqlColumnName;
			SqlColumnText = dtoMetaDataBin.SqlColumnText;
			SqlGroupNumber = dtoMetaDataBin.SqlGroupNumber;
			FieldNameSuffix = dtoMetaDataBin.FieldNameSuffix;
			SortOrder = dtoMetaDataBin.SortOrder;
			CanDrillThru = dtoMetaDataBin.CanDrillThru;
		}
	}
}
