/*
 * Serves dimension lookup data from DimensionDAL, mostly as direct pass-throughs, plus key/value
 * lists for UI pickers. Initialize sets up the data layer with its context and then starts role
 * dimension creation on a background task without waiting for it. GetDimensionList_UI reads a
 * DataTable and maps each row to a KVPair, with its own column mapping for the RADS dimension.
 */
using System;
using System.Collections.Generic;
using System.Data;
using ValtaTo.DataTransferObjects;
using ValtaTo.DataLayer;
using ValtaTo.Utilities;

	namespace ValtaTo.BusinessLayer
	{
		public class DimensionBL
		{

			public static bool Initialize(string initcontext)
			{
				try
				{
					
                    DimensionDAL.Initialize(initcontext);
					// The task is started but not awaited, so Initialize returns true before role
					// dimension creation finishes, and an exception inside the task is not caught
					// by this try.
					System.Threading.Tasks.Task rolCreateRoleDimension = new System.Threading.Tasks.Task(() => RoleBL.CreateRoleDimension());
					rolCreateRoleDimension.Start();

				}
				catch (Exception ex)
				{
					ErrorHandler.AppHandleError(ex, "exception in DimensionBL Initialize: ", "", "");
					throw ex;
				}

				bool response = true;
				return response;

			}


			public static List<DTO_Dimension> GetDimension(string dimname, string dimtablename, string alternatecolumnname = null)
			{
				return DimensionDAL.GetDimension(dimname, dimtablename, alternatecolumnname);
			}

			public static List<T> GetDimensionAsList<T>(string dimname, string dimtablename, string alternatecolumnname = null) where T : new()

			{
				return DimensionDAL.GetDimensionAsList<T>(dimname, dimtablename, alternatecolumnname);
			}


			public static string GetAttributeValue(string dimName, string lookupColumn, string matchcolumnvalue, string attributename)
			{
				return DimensionDAL.GetAttributeValue(dimName, lookupColumn, matchcolumnvalue, attributename);
			}

			public static List<KVPair> GetDimensionList_UI(string dimname, DTO_User userContext)
			{
				
				try
				{
					// RADS rows map ProviderKey to the key and FullName to the value, instead of
					// the _key and FriendlyName columns used for other dimensions.
					if (dimname == "RADS")
					{
						DataTable dt = DimensionDAL.GetDimensionDataTable(dimname);
						DataRowCollection drc = dt.Rows;
						List<KVPair> radiologistNames = new List<KVPair>();

						foreach (DataRow dr in drc)
						{
							KVPair item1 = new KVPair();

							item1.key = Helper.ConvertToString(Helper.GetDataRowFieldValue(dr, "ProviderKey"));
							item1.value = Helper.GetDataRowFieldValue(dr, "FullName");
							radiologistNames.Add(item1);
						}
						return radiologistNames;

					}

					DataTable dTable = DimensionDAL.GetDimensionDataTable(dimname);
					// A missing table throws; the outer catch logs the error with the user's name
					// and rethrows it.
					if (dTable == null)
						throw new Exception("Dimension cannot be found:" + dimname + ":user:" + userContext.LastName);
					DataRowCollection dataRowCollection = dTable.Rows;

					KVPair item;
					List<KVPair> dataItemsList = new List<KVPair>();
					bool calledFromUser = true;
					foreach (DataRow row in dataRowCollection)
					{

						item = new KVPair();
						item.key = Helper.ConvertToString(Helper.GetDataRowFieldValue(row, "_key"));
						// Once reading FriendlyName throws for one row, the flag stays false. That
						// error is logged only once, and this row and every later one take
						// DisplayName instead.
						if (calledFromUser)
						{
							try
							{
								item.value = Helper.GetDataRowFieldValue(row, "FriendlyName");
							}
							catch (Exception rowex)
							{
						ErrorHandler.AppHandleError(rowex, "GetDimensionList_UI", "", "");
								calledFromUser = false;
							}
						}
						if (!calledFromUser)
						{
							item.value = Helper.GetDataRowFieldValue(row, "DisplayName");
						}

						dataItemsList.Add(item);
					}

					return dataItemsList;
				}
				catch (Exception ex)
				{
					ErrorHandler.AppHandleError(ex, userContext.FirstName + " " + userContext.LastName, "", userContext.proxyMasterUserName != null ? userContext.proxyMasterUserName:"");
					throw;
				}

			}

			public static List<T> GetDimensionAsObjectList<T>(DTO_MetaData metaData)
			{

				return DimensionDAL.GetDimensionAsObjectList<T>(metaData);
			}

		}
	}
