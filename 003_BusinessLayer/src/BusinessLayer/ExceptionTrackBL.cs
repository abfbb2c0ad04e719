/*
 * Registers reporting metadata for user exception records. One method links
 * UserExceptionDetails.UserId to Users and adds four ExceptionDetails fields. Another builds a
 * Fact-type descriptor for UserExceptionDetails when MetaDataTable has no row for it, then creates
 * an ExceptionDetails drill-through set. A third hands a table relation straight to the data
 * layer; the methods share no state.
 */
using System;
using static ValtaTo.Utilities.Helper;
using ValtaTo.DataTransferObjects;
using ValtaTo.DataLayer;
namespace ValtaTo.BusinessLayer;

public class ExceptionTrackBL{
	public static void InsertMetadatadetailsForException()
	{
		MetaDataBL.InsertMetadataTableRelation("UserExceptionDetails", "UserId", "Users");
		ValtaTo.BusinessLayer.MetaDataBL.InsertMetadata("System", "Exception User", HLDataType.HLText, true, false, "DisplayName", "Users", "ExceptionDetails", true, "UserId", "UserExceptionDetails", "ExceptionDetails");
		ValtaTo.BusinessLayer.MetaDataBL.InsertMetadata("System", "Exception Created On", HLDataType.HLDateTime, false, true, "ExceptionTime", "UserExceptionDetails", "ExceptionDetails", false, null, null, "ExceptionDetails");
		// Exception Count repeats Id and UserExceptionDetails as its second column and table pair,
		// while the date and details fields pass null there.
		ValtaTo.BusinessLayer.MetaDataBL.InsertMetadata("System", "Exception Count", HLDataType.HLInteger, true, false, "Id", "UserExceptionDetails", "ExceptionDetails", false, "Id", "UserExceptionDetails", "ExceptionDetails");
		ValtaTo.BusinessLayer.MetaDataBL.InsertMetadata("System", "Exception Details", HLDataType.HLText, false, false, "Exception_Details", "UserExceptionDetails", "ExceptionDetails", false, null, null, "ExceptionDetails");
	}
	
	public static void InsertMetadataTableForExceptionDetails()
	{
		DTO_MetaDataTable dTO_MetaDataTable = new DTO_MetaDataTable();
		MetaDataBL metaDataBL = new MetaDataBL();
		string tableName = "UserExceptionDetails";
		bool checkrows = SchemaInitDAL.check_row_exist("MetaDataTable", "TableName", tableName);
		// The check matches on MetaDataTable.TableName, so the descriptor is only built when no
		// row names UserExceptionDetails; the drill-through call below runs either way.
		if (!checkrows)
		{
			dTO_MetaDataTable.TableName="UserExceptionDetails";
			dTO_MetaDataTable.PrimaryKeyName="Id";
			dTO_MetaDataTable.AliasName="excep";
			dTO_MetaDataTable.TableType="Fact";
			DTO_MetaDataTable mDT = MetaDataBL.GetMetaDataTableWithTableName(dTO_MetaDataTable);
		}
		AuditBL.CreateExceptionDetailsDrillthruSet("ExceptionDetails", "Exception Details", "ExceptionDetails", "ExceptionDetails", "UserExceptionDetails", 1, 1);
	}

	public static DTO_MetaDataTableRelation CreateMetaDataTableRelation(DTO_MetaDataTableRelation mdtr)
	{
		// The data layer's result is returned unchanged, with no checks here.
		DTO_MetaDataTableRelation result = Foundations.CommonPlatform.DataLayer.MetaDataDAL.create_metadataTableRelation(mdtr);
		return result;
	}
 }
