/*
 * Saves, reads and deletes rubrics attached to a user's visual units, passing storage work to
 * RubricDAL and UserVisualUnitDAL. SaveVURubric makes sure the user's visual-unit row exists.
 * Inside a read-committed scope it then either adds a new rubric and a detail row pointing at it,
 * or updates an existing rubric and repoints the detail row. DeleteVURubric drops the visual unit
 * from cache and then removes either the rubric and its link, or only the link, depending on a
 * request flag. Both log failures and rethrow, and the remaining statics forward straight to
 * RubricDAL.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using ValtaTo.BusinessLayer.Utils;
using System.Transactions;

using Newtonsoft.Json;

namespace ValtaTo.BusinessLayer
{
    public class RubricBL
    {

        /// <summary>
        /// Maps the error code constants below to user-facing text; referring to them before their
        /// declaration works because const values are fixed at compile time.
        /// </summary>
        public static Dictionary<string, string> Validation_err_message_hints = new Dictionary<string, string>()
        {
            { RubricBL.ERR_RUBRIC_DATA_NOT_SAVED, "Could not save the Visual Unit Rubric, unexpected error occoured." },
            { RubricBL.ERR_RUBRIC_NOT_VALID, "The given details for rubric has some invalid data. Please correct." }
        };

        public const string ERR_RUBRIC_DATA_NOT_SAVED = "RUBRIC DATA NOT SAVED";
        public const string ERR_RUBRIC_NOT_VALID = "RUBRIC DATA NOT VALID";


        #region Constructors and class level variables ..
        public RubricBL()
        {
         

        }
        #endregion

        #region Business Layer Methods start from here..

        /// <summary>
        /// Any failure in RubricDAL.Initialize is logged with a fixed context string and then
        /// rethrown, so callers still see it.
        /// </summary>
        public static void Initialize()
        {
            try
            {
                ValtaTo.DataLayer.RubricDAL.Initialize();
            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, "exception in RubricBL Initialize: " , "", "");
                throw ex;
            }
        }

		
        /// <summary>
        /// Returns the id of the rubric now linked to the visual unit in response.userRubricId; any
        /// exception rolls back the scope and is rethrown.
        /// </summary>
        public static Response_ModifyVURubric SaveVURubric(DTO_ModifyVURubric request, DTO_User userContext)
        {
            Response_ModifyVURubric response = new Response_ModifyVURubric();

            try
            {
                int userContextId = userContext.Id;
                int rubricId = -1;
                int userRubricId = request.UserRubricId;
                DTO_Rubric dtoRubric = new DTO_Rubric();
                // Parsed once; the enum goes into the rubric and its string form into the visual
                // unit detail row.
                Helper.HLDataType dataType = Helper.EnumParse<Helper.HLDataType>(request.DataType, false);
                Helper.HLAggregateFunction aggregateFunction = Helper.EnumParse<Helper.HLAggregateFunction>(request.AggregateFunction, false);
                //visual unit is not Validated here as is done at the front end

                // Make sure the user's master entry exists for VU too.
                ValtaTo.DataLayer.UserVisualUnitDAL.CheckAndInsertDefaultRow(userContext.Id, request.VisualUnitId);

                // The CheckAndInsertDefaultRow call above runs before this scope is created, so
                // its row is not covered by the scope opened here.
                TransactionOptions topts = ValtaTo.BusinessLayer.Utils.CustomTransactionOptions.CreateReadCommitedTransactionOptions();

                using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required, topts))
                {
                    ValtaTo.DataLayer.RubricDAL rubricDAL = new ValtaTo.DataLayer.RubricDAL();

                    dtoRubric.UserId = userContextId;
                    dtoRubric.MetaDataId = request.MetaDataId;
                    dtoRubric._DataType = dataType;
                    dtoRubric._AggregateFunction = aggregateFunction;
                    dtoRubric.CreatedOn = DateTime.Now;
                    dtoRubric.LastUpdatedOn = DateTime.Now;
                    dtoRubric.TargetId = request.TargetId;
                    dtoRubric.emailnotify = request.emailnotify;

                    ValtaTo.DataLayer.UserVisualUnitDAL vuDAL = new ValtaTo.DataLayer.UserVisualUnitDAL();

                    // An id of zero or less means a new rubric: it is inserted and a detail row is
                    // added for this user, visual unit and metadata.
                    if (userRubricId <= 0)
                    {
                        rubricId = rubricDAL.AddNewRubric(dtoRubric);

                        DTO_UserVisualUnitDetail vuDetailDTO = new DTO_UserVisualUnitDetail();
                        vuDetailDTO.UserId = userContextId;
                        vuDetailDTO.VisualUnitId = request.VisualUnitId;
                        vuDetailDTO.MetaDataId = request.MetaDataId;
                        // The new detail row is always stored with axis type "M".
                        vuDetailDTO.AxisType = "M";
                        vuDetailDTO.RubricId = rubricId;
                        vuDetailDTO.AggregateFunction = aggregateFunction.ToString();
                        vuDAL.InsertUserVisualUnitDetail(vuDetailDTO);

                        response.userRubricId = rubricId;
                    }
                    else
                    {
                        // update existing rubric record
                        rubricId = userRubricId;
                        // If the given id has no rubric, a new one is added and its id replaces
                        // the request's; for example, a missing 42 becomes whatever id
                        // AddNewRubric returns, and that id is sent back.
                        DTO_Rubric existingRubric = rubricDAL.GetRubricDetail(rubricId);
                        if (existingRubric != null)
                        {
                            existingRubric.Id = rubricId;
                            existingRubric.emailnotify = request.emailnotify;
                            existingRubric.TargetId = request.TargetId;
                            // Only emailnotify and TargetId are copied onto an existing rubric;
                            // the parsed data type and aggregate function reach only the detail
                            // row update below.
                            ValtaTo.DataLayer.RubricDAL.UpdateRubricRange(existingRubric);
                        }
                        else
                        {
                            rubricId = rubricDAL.AddNewRubric(dtoRubric);
                        }

                        vuDAL.UpdateUserVisualUnitDetail(userContextId, request.VisualUnitId, request.MetaDataId, rubricId, aggregateFunction.ToString());
                        response.userRubricId = rubricId;
                    }

                    // Reached only when no call above threw, so any DAL exception leaves the scope
                    // uncompleted and everything in it rolls back.
                    scope.Complete();
                    response.Status.OperationStatus = MessageStatus.StatusType.Success;
                    response.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.Rubric.ToString(), "Rubric saved successfully", Helper.Status.Success, string.Empty));
                }
            }
            catch (Exception ex)
            {
                TracerHelper.Error("Exception in SaveVURubric method: " + ex.Message, "Platform", "SaveVURubric");
                ErrorHandler.AppHandleError(ex, userContext.FirstName + " " + userContext.LastName, "", userContext.proxyMasterUserName != null ? userContext.proxyMasterUserName : "");
                // The exception is rethrown next, so callers get the exception rather than this
                // response.
                response.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.Rubric.ToString(), ex.Message, Helper.Status.Failure, ex.StackTrace));
                throw;
            }

            return response;
        }

		public static DTO_Rubric GetRubricDetail(int rubricId)
        {
            ValtaTo.DataLayer.RubricDAL rubricDAL = new ValtaTo.DataLayer.RubricDAL();
            return rubricDAL.GetRubricDetail(rubricId);
        }



        public static DTO_Rubric GetRubricByTargetAndUser(int targetId, int UserId)
        {
            return ValtaTo.DataLayer.RubricDAL.GetRubricByTargetAndUser(targetId,UserId);
        }

        /// <summary>
        /// The visual unit is dropped from cache before the try and outside the transaction, so
        /// this happens even if the delete later fails.
        /// </summary>
        public static Response_ModifyVURubric DeleteVURubric(DTO_ModifyVURubric request, DTO_User userContext)
        {
            Response_ModifyVURubric response = new Response_ModifyVURubric();
            ValtaTo.DataLayer.VisualUnitDAL.DeCacheVisualUnit(request.VisualUnitId);

            try
            {
                int userContextId = userContext.Id;

                TransactionOptions topts = ValtaTo.BusinessLayer.Utils.CustomTransactionOptions.CreateReadCommitedTransactionOptions();

                using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required, topts))
                {
                    // When the flag is set, the rubric row is deleted and DeleteUserRubric is
                    // called with false; otherwise only DeleteUserRubric runs, with true.
                    if (request.DeleteUserRubric)
                    {
                        ValtaTo.DataLayer.RubricDAL rubricDAL = new ValtaTo.DataLayer.RubricDAL();
                        rubricDAL.DeleteRubric(request.UserRubricId);
                        UserVisualUnitBL.DeleteUserRubric(request, userContextId, false);
                    }
                    else
                    {
                        UserVisualUnitBL.DeleteUserRubric(request, userContextId, true);
                    }

                    // Success is set only after the scope completes, so an exception in either
                    // branch skips both the commit and the message.
                    scope.Complete();
                    response.Status.OperationStatus = MessageStatus.StatusType.Success; //if U r here it means the data has been saved successfully
                }

                if (response.Status.OperationStatus == MessageStatus.StatusType.Success)
                {
                    response.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.Rubric.ToString(), "Rubric deleted successfully", Helper.Status.Success, string.Empty));
                }
                else
                {
                    response.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.Rubric.ToString(), "Failed to delete rubric", Helper.Status.Failure, string.Empty));
                }

            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, userContext.FirstName + " " + userContext.LastName, "", userContext.proxyMasterUserName != null ? userContext.proxyMasterUserName : "");
                throw;

            }

            return response;
        }

        /// <summary>
        /// Forwards to RubricDAL; which rubrics count as due is decided there.
        /// </summary>
        public static List<DTO_Rubric> GetAllDueKMIRubricDetailsNew()
        {
            ValtaTo.DataLayer.RubricDAL rubricDAL = new ValtaTo.DataLayer.RubricDAL();
            return rubricDAL.GetAllDueKMIRubricDetailsNew();
        }

        /// <summary>
        /// Forwards the whole list of visual unit ids to RubricDAL in one call.
        /// </summary>
        public static void DeleteOrphanVuRubric(List<int> vuIDsToBeDeleted)
        {
            DataLayer.RubricDAL.DeleteOrphanVuRubric(vuIDsToBeDeleted);
        }

        /// <summary>
        /// Forwards the last-notified update for a single rubric detail id to RubricDAL.
        /// </summary>
        public static void UpdateRubricLastNotified(int rubricDetailId)
        {
            DataLayer.RubricDAL.UpdateRubricLastNotified(rubricDetailId);
        }
        #endregion

    }

   
}
