/*
 * Shapes filter-value searches for a metadata item: one request type holding the search text and
 * chosen values, and two result types that carry value lists with their counts. The request stores
 * its search text in two members that one setter keeps in step.
 */
using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using System.Collections.Generic;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.PresentationLayer
{
	public class MetaDataApiDTO_FilterSearchListMetaDataValue : ApiDTO
	{
		public int metaDataId { get; set; }
		public string filterValueText { get; set; }
		public string _filterValueText;
		/// <summary>
		/// Setting filterValueTextString runs the value through Helper.ConvertToString and writes
		/// the result to both _filterValueText and filterValueText. Assigning filterValueText
		/// directly leaves the backing field and this property unchanged.
		/// </summary>
		public string filterValueTextString { get { return _filterValueText; } set { _filterValueText = Helper.ConvertToString(value); filterValueText = _filterValueText; } }
		public List<string> filterValues { get; set; }


		public MetaDataApiDTO_FilterSearchListMetaDataValue()
		{
			metaDataId = -1;
			filterValueText = string.Empty;
			filterValueTextString = string.Empty;
			filterValues = new List<string>();
			_filterValueText = string.Empty;
		}
	}
	public class MetaDataApiDTO_GetFilterSearchListMetaDataValue : ApiDTO
	{
		public List<DTO_FilterValue> MetaDataValues { get; set; }
		public List<DTO_FilterValue> searchListValues { get; set; }
		public int totalRows { get; set; }

		public MetaDataApiDTO_GetFilterSearchListMetaDataValue()
		{

			MetaDataValues = new List<DTO_FilterValue>();
			searchListValues = new List<DTO_FilterValue>();
			totalRows = 0;
		}
	}
	public class MetaDataApiDTO_FilterSearchListMetaDataValueResponse : ApiDTO
	{
		public List<DTO_FilterValue> metaDataValues { get; set; }
		public int totalValuesCount { get; set; }
		public List<DTO_FilterValue> filterValueList { get; set; }

		public int totalRowCount { get; set; }
		/// <summary>
		/// totalRowCount is not set here and keeps the int default of 0.
		/// </summary>
		public MetaDataApiDTO_FilterSearchListMetaDataValueResponse()
		{
			metaDataValues = new List<DTO_FilterValue>();
			filterValueList = new List<DTO_FilterValue>();
			totalValuesCount = 0;
		}
	}
}
