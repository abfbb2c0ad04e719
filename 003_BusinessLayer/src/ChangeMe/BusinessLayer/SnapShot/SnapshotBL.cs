/*
 * Handles chart snapshots for a visual unit: counting, listing, reading, creating and deleting
 * snapshots and their notes, and building the snapshot feed. Each public method creates its own
 * DAL objects, makes its calls and, on any exception, logs through ErrorHandler.AppHandleError
 * with the user's full name and proxy master name before rethrowing. Writes that touch several
 * tables run inside a read-committed TransactionScope that is completed only when every step
 * reports at least one affected row, so an earlier failure leaves the scope uncompleted and its
 * disposal rolls the writes back. Taking a snapshot first stores the rendered chart through
 * AbstractionBL and then uses the returned storage guid as the snapshot's key in the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using ValtaTo.DataTransferObjects;
using ValtaTo.DataLayer;
using ValtaTo.Utilities;
using ValtaTo.CommonPlatform;
using ValtaTo.BusinessLayer.Utils;
using System.Transactions;

namespace ValtaTo.BusinessLayer
{
    public class SnapshotBL
    {
        public SnapshotBL() 
        { 
        }

        // Init
        /// <summary>
        /// Initializes static classes.
        /// </summary>
        public static void Initialize()
        {
            // Prepares the static state of SnapshotDAL; a failure is logged with a fixed context
            // message and then thrown again to the caller.
            try
            {
                SnapshotDAL.Initialize();
            }
            catch (Exception e)
            {
                ErrorHandler.AppHandleError(e, "exception in SnapshotBL Initialize: ", "", "");
                throw e;
            }
        }

        /// <summary>
        /// Returns the caller's user id when the visual unit has at least one filter-axis detail
        /// (AxisType "F") whose FilterValue contains the personalization phrase; otherwise returns
        /// null. For example, a unit with no details, or with only non-"F" rows, yields null.
        /// </summary>
        private static int? GetPersonalizedUserId(int visualUnitId, DTO_User userContext)
        {
            int? personalizedUserId = null;

            VisualUnitDetailDAL visualUnitDetailDAL = new VisualUnitDetailDAL();
            List<DTO_VisualUnitDetail> details = visualUnitDetailDAL.GetVisualUnitDetails(visualUnitId);
            if (details.Count > 0)
            {
                IEnumerable<DTO_VisualUnitDetail> personalize =
                        from row in details
                        where row.AxisType == "F" && row.FilterValue.Contains("personalized via user setting")
                        select row;
                if (personalize.Count() > 0)
                {
                    personalizedUserId = userContext.Id;
                }
            }

            return personalizedUserId;
        }

        public static Response_GetSnapshotCount GetSnapshotCount(int VisualUnitId, DTO_User userContext)
        {
            Response_GetSnapshotCount response = new Response_GetSnapshotCount();
            try
            {
                SnapshotDAL DAL = new SnapshotDAL();
                // The count comes from the same per-user list that GetSnapshotGuids reads, so the
                // two methods agree for a given unit and user.
                response.SnapshotCount = DAL.GetSnapshots(VisualUnitId, userContext.Id).Count();
                response.Status.OperationStatus = MessageStatus.StatusType.OK;
            }
            catch (Exception e)
            {
                ErrorHandler.AppHandleError(e, userContext.FirstName + " " + userContext.LastName, "", userContext.proxyMasterUserName ?? "");
                throw;
            }
            return response;
        }

        public static List<DTO_SnapshotForFeed> GetSnapshotGuids(int VisualUnitId, DTO_User userContext)
        {
            List<DTO_SnapshotForFeed> snapshotList = new List<DTO_SnapshotForFeed>();
            try
            {
                SnapshotDAL DAL = new SnapshotDAL();
                List<DTO_SnapshotForFeed> temp = DAL.GetSnapshots(VisualUnitId, userContext.Id);
                foreach (DTO_SnapshotForFeed r in temp)
                {
                    // Each row gets an empty DTO_VisualUnit instead of a loaded one, unlike the
                    // feed methods below, which fetch the real unit.
                    r.VisualUnit = new DTO_VisualUnit();
                    snapshotList.Add(r);
                }
            }
            catch (Exception e)
            {
                ErrorHandler.AppHandleError(e, userContext.FirstName + " " + userContext.LastName, "", userContext.proxyMasterUserName ?? "");
                throw;
            }
            return snapshotList;
        }

        public static DTO_SnapShot GetSnapshotData(DTO_GetSnapshotRequest request, DTO_User userContext)
        {
            DTO_SnapShot snapshot = new DTO_SnapShot();
            try
            {
                SnapshotDAL DAL = new SnapshotDAL();
                // Any call that does not throw replaces the empty DTO created above with the DAL
                // result.
                snapshot = DAL.GetSnapshot(request.VisualUnitId, request.SnapshotGuid);
            }
            catch (Exception e)
            {
                ErrorHandler.AppHandleError(e, userContext.FirstName + " " + userContext.LastName, "", userContext.proxyMasterUserName ?? "");
                throw;
            }
            return snapshot;
        }

        public static List<DTO_SnapshotNote_Details> GetSnapshotNotes(DTO_GetSnapshotNotesRequest request, DTO_User userContext)
        {
            List<DTO_SnapshotNote_Details> snapshot = new List<DTO_SnapshotNote_Details>();
            try
            {
                SnapshotNoteDAL DAL = new SnapshotNoteDAL();
                // The snapshot guid arrives as a string and is converted with Helper.ConvertToGuid
                // before the query.
                snapshot = DAL.GetSnapshotNotes(request.VisualUnitId, Utilities.Helper.ConvertToGuid(request.SnapshotGuid));
                if (snapshot.Count > 0)
                {
                    // The time is captured once so that every note's relative age is measured
                    // against the same instant.
                    DateTime now = DateTime.Now;
                    foreach (DTO_SnapshotNote_Details note in snapshot)
                    {
                        DateTime dtSaved = note.CreatedOn;
                        // actualCreatedOn keeps the full formatted timestamp, while
                        // displayCreatedOn holds the difference between now and the save time.
                        note.actualCreatedOn = Utilities.Helper.GetDateTimeFormattedFull(dtSaved); ;
                        note.displayCreatedOn = Utilities.Helper.GetDateTimeFormattedDiff(now, dtSaved);
                    }
                }
            }
            catch (Exception e)
            {
                ErrorHandler.AppHandleError(e, userContext.FirstName + " " + userContext.LastName, "", userContext.proxyMasterUserName ?? "");
                throw;
            }
            return snapshot;
        }

        /// <summary>
        /// Pairs a file extension with a "-m &lt;mime&gt;" option string for one supported chart
        /// MIME type.
        /// </summary>
        private class ChartTypeInfo
        {
            public string ExtensionName { get; set; }
            public string ChartTypeString { get; set; }
        }

        /// <summary>
        /// Maps png, jpeg, pdf and svg MIME types; for example "image/jpeg" gives extension "jpg"
        /// and option "-m image/jpeg". Any other value leaves both properties null, and callers
        /// treat a null ChartTypeString as an unsupported type.
        /// </summary>
        private static ChartTypeInfo GetChartTypeInfo(string chartType)
        {
            ChartTypeInfo ctype = new ChartTypeInfo();
            switch (chartType)
            {
                case "image/png":
                    ctype.ChartTypeString = "-m image/png";
                    ctype.ExtensionName = "png";
                    break;
                case "image/jpeg":
                    ctype.ChartTypeString = "-m image/jpeg";
                    ctype.ExtensionName = "jpg";
                    break;
                case "application/pdf":
                    ctype.ChartTypeString = "-m application/pdf";
                    ctype.ExtensionName = "pdf";
                    break;
                case "image/svg+xml":
                    ctype.ChartTypeString = "-m image/svg+xml";
                    ctype.ExtensionName = "svg";
                    break;
                default:
                    break;
            }

            return ctype;
        }

        /// <summary>
        /// The flow is: validate the note, render and store the chart image, then insert the
        /// snapshot row, its first note and a notification in one transaction. SnapshotGuid is set
        /// on the response only when every step succeeds.
        /// </summary>
        public static DTO_TakeNewSnapshotResponse TakeNewSnapshot(DTO_TakeNewSnapshotRequest request, DTO_User userContext)
        {
            DTO_TakeNewSnapshotResponse response = new DTO_TakeNewSnapshotResponse();
            ValidationResults Results = new ValidationResults();
            try
            {
                string snapshotNote = string.Empty;
                if (!string.IsNullOrEmpty(request.Note))
                {
                    snapshotNote = request.Note.Trim();
                }
                // A null, empty or whitespace-only note ends here with a validation message,
                // before anything is stored.
                if (snapshotNote == string.Empty)
                {
                    Results.AddResult(new ValidationResult("Snapshots Notes Cannot be empty.", null, "VUSnapshotsFolderNotConfigured", "VUSnapshotsFolderNotConfigured", null));
                    response.MessageResults = MessageResults.Populate(Results).Values.ToList();
                    return response;
                }

                bool bSuccess = false;
                DTO_ObjectStorageAbstraction obj = new DTO_ObjectStorageAbstraction();
                ChartTypeInfo ctype = GetChartTypeInfo(request.ChartType);
                // For an unsupported chart type, nothing is stored and bSuccess stays false, so
                // the response comes back with no guid and no message.
                if (!string.IsNullOrEmpty(ctype.ChartTypeString))
                {
                    // The SVG sent by the client is converted to a stream in the target format,
                    // selected by the extension.
                    MemoryStream ms = Helper.ConvertSVG(request.ChartSvg, ctype.ExtensionName);
                    obj.consumingtype = ctype.ExtensionName;
                    obj.functionalmodule = Helper.FunctionalModule.VisualUnit;
                    obj.ms = ms;
                    obj.encrypt = true;

                    // CreateObject returns the storage object; a non-empty guid is the sign that
                    // the image was stored.
                    obj = AbstractionBL.CreateObject(obj);
                    if (!obj.guid.Equals(Guid.Empty))
                    {
                        bSuccess = true;
                    }

                    // The stream is closed once the storage call returns, whether or not a guid
                    // came back.
                    obj.ms.Close();
                }

                if (bSuccess)
                {
                    // The transaction covers only the database inserts and the notification; the
                    // stored image is not part of it.
                    var transactionOptions = CustomTransactionOptions.CreateReadCommitedTransactionOptions();
                    using (TransactionScope Scope = new TransactionScope(TransactionScopeOption.Required, transactionOptions))
                    {

                        // snapshot
                        SnapshotDAL DAL = new SnapshotDAL();
                        // Reusing the storage guid as the snapshot guid links the row to its
                        // stored image, which DeleteSnapshot relies on later.
                        DAL.SnapshotGuid = obj.guid;
                        DAL.VisualUnitId = request.VisualUnitId;
                        DAL.UserId = userContext.Id;
                        DAL.Deleted = "N";
                        DAL.CreatedOn = DateTime.Now;
                        DAL.LastUpdatedOn = DateTime.Now;
                        // The return value is used as the new snapshot's id; it becomes the note's
                        // SnapshotId below.
                        int retVal = DAL.CreateNewSnapshot();
                        if (retVal >= 1)
                        {
                            // snapshot note
                            string noteToStore = request.Note.Trim();
                            if (!string.IsNullOrEmpty(noteToStore))
                            {
                                SnapshotNoteDAL snDAL = new SnapshotNoteDAL();
                                snDAL.NoteGuid = Guid.NewGuid();
                                snDAL.SnapshotId = retVal;
                                snDAL.UserId = userContext.Id;
                                snDAL.Note = noteToStore;
                                snDAL.Deleted = "N";
                                snDAL.CreatedOn = DateTime.Now;
                                snDAL.LastUpdatedOn = DateTime.Now;

                                // retVal is reused here and now holds the note insert's result
                                // rather than the snapshot id.
                                retVal = snDAL.CreateNewSnapshotNote();
                                if (retVal >= 1)
                                {
                                    // notification
                                    DTO_NewNotification notification = new DTO_NewNotification();
                                    notification.ObjectId = snDAL.SnapshotId;
                                    notification.ObjectType = Helper.NotificationObjectType.Snapshot;
                                    notification.Action = Helper.NotificationAction.New;
                                    notification.CreatedOn = DateTime.Now;
                                    notification.UpdatedOn = notification.CreatedOn;
                                    // The notification expires seven days after creation; for
                                    // example, one created on day 1 expires on day 8.
                                    notification.ExpiredBy = notification.CreatedOn.AddDays(7);
                                    notification.IssuerId = userContext.Id;
                                    // A recipient id of -1 is paired with the VisualUnit recipient
                                    // type, so the notification is not tied to a single user id.
                                    notification.RecipientId = -1;
                                    notification.RecipientType = Helper.NotificationRecipientType.VisualUnit;
                                    NotificationBL_New notificationDAL = new NotificationBL_New();
                                    notificationDAL.CreateNotification(notification);

                                    // Complete is reached only after the snapshot, note and
                                    // notification steps have all run; any earlier exit lets
                                    // disposal roll back the inserts.
                                    Scope.Complete();
                                    response.SnapshotGuid = obj.guid.ToString();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ErrorHandler.AppHandleError(e, userContext.FirstName + " " + userContext.LastName, "", userContext.proxyMasterUserName ?? "");
                throw;
            }
            return response;
        }

        /// <summary>
        /// Adds a note to an existing snapshot, bumps the snapshot's last-updated time and raises a
        /// notification, all in one transaction. If the snapshot is not found, an empty DTO is
        /// returned.
        /// </summary>
        public static DTO_SnapshotNote_Details AddNewSnapshotNote(DTO_SnapshotNote_Details request, DTO_User userContext)
        {
            DTO_SnapshotNote_Details retVal = new DTO_SnapshotNote_Details();
            try
            {
                SnapshotDAL DAL = new SnapshotDAL();

                DTO_SnapShot snapShot = null;
                snapShot = DAL.GetSnapshot(request.VisualUnitId, request.SnapshotGuid);

                if (snapShot != null)
                {
                    // Create newly generated GUID for Snapshot Note
                    Guid NoteGuid = Guid.NewGuid();

                    var transactionOptions = CustomTransactionOptions.CreateReadCommitedTransactionOptions();
                    using (TransactionScope Scope = new TransactionScope(TransactionScopeOption.Required, transactionOptions))
                    {
                        // One timestamp serves as both CreatedOn and LastUpdatedOn, so the two
                        // values are equal for a new note.
                        DateTime now = DateTime.Now;
                        SnapshotNoteDAL snapshotNoteDAL = new SnapshotNoteDAL();
                        int result = 0;

                        snapshotNoteDAL.NoteGuid = NoteGuid;
                        snapshotNoteDAL.SnapshotId = snapShot.Id;
                        snapshotNoteDAL.UserId = userContext.Id;
                        snapshotNoteDAL.Note = request.Note.Trim();
                        snapshotNoteDAL.Deleted = "N";
                        snapshotNoteDAL.CreatedOn = now;
                        snapshotNoteDAL.LastUpdatedOn = now;

                        result = snapshotNoteDAL.CreateNewSnapshotNote();
                        if (result >= 1)
                        {
                            // update last updated timestamp in snapshot table
                            DAL.UpdateSnapshotLastUpdatedOn(Helper.ConvertToGuid(request.SnapshotGuid));

                            // Create new Snapshot note notification
                            DTO_NewNotification notification = new DTO_NewNotification();
                            notification.ObjectId = snapshotNoteDAL.SnapshotId;
                            // The object type is SnapshotNote, but ObjectId carries the snapshot's
                            // id, not the note's.
                            notification.ObjectType = Helper.NotificationObjectType.SnapshotNote;
                            notification.Action = Helper.NotificationAction.New;
                            notification.CreatedOn = DateTime.Now;
                            notification.UpdatedOn = notification.CreatedOn;
                            notification.ExpiredBy = notification.CreatedOn.AddDays(7);
                            notification.IssuerId = userContext.Id;
                            notification.RecipientId = -1;
                            notification.RecipientType = Helper.NotificationRecipientType.VisualUnit;
                            NotificationBL_New notificationDAL = new NotificationBL_New();
                            notificationDAL.CreateNotification(notification);

                            Scope.Complete();
                            retVal.NoteGuid = NoteGuid.ToString();
                            // Id holds the value returned by CreateNewSnapshotNote, and NoteGuid
                            // holds the guid generated before the insert.
                            retVal.Id = result;
                        }
                    }

                    // The audit text names the visual unit, which is looked up again by id at this
                    // point.
                    if (retVal != null)
                        AuditBL.AddAudit(userContext, AuditType.Snapshots, "Snapshot taken for report " + VisualUnitBL.GetVisualUnit(request.VisualUnitId).Name, null);
                }
            }
            catch (Exception e)
            {
                ErrorHandler.AppHandleError(e, userContext.FirstName + " " + userContext.LastName, "", userContext.proxyMasterUserName ?? "");
                throw;
            }
            return retVal;
        }

        public static int DeleteSnapshotNote(DTO_DeleteSnapshotNote request, DTO_User userContext)
        {
            // < 0, error
            // = 0, OK
            // > 0, count of Snapshot Note record remaining
            int retVal = -1;
            try
            {
                SnapshotNoteDAL snapshotNoteDAL = new SnapshotNoteDAL();

                var transactionOptions = CustomTransactionOptions.CreateReadCommitedTransactionOptions();
                // The note delete is committed only if at least one row was affected; otherwise
                // disposal rolls it back.
                using (TransactionScope Scope = new TransactionScope(TransactionScopeOption.Required, transactionOptions))
                {
                    if (snapshotNoteDAL.DeleteSnapshotNote(Helper.ConvertToGuid(request.noteGuid)) >= 1)
                        Scope.Complete();
                }
                // The notes are re-read after the scope is disposed, so the count reflects the
                // committed state. For example, deleting one of three notes returns 2.
                List<DTO_SnapshotNote_Details> noteList =
                    snapshotNoteDAL.GetSnapshotNotes(request.visualUnitId, Helper.ConvertToGuid(request.snapshotGuid));
                retVal = noteList.Count;
            }
            catch (Exception e)
            {
                ErrorHandler.AppHandleError(e, userContext.FirstName + " " + userContext.LastName, "", userContext.proxyMasterUserName ?? "");
                throw;
            }
            return retVal;
        }

        // Delete snapshot
        // <summary>
        // Delete a Snapshot and its note
        // </summary>
        // <param name="request">Object having a Snapshot info</param>
        public static bool DeleteSnapshot(DTO_SnapshotNote_Details request, DTO_User userContext)
        {
            // Deletes the snapshot row and all of its notes in one transaction, then, if a
            // snapshots folder is configured, removes the stored png image. Returns true only when
            // both deletes affected rows.
            bool retVal = false;
            try
            {
                // Read the Snapshot folder path from config
                string snapshotFilePath = (string)AppSettingBL.GetAppSettingValue("VUSnapshotsFolder", "", false);

                SnapshotDAL snapshotDAL = new SnapshotDAL();
                SnapshotNoteDAL noteDAL = new SnapshotNoteDAL();
                var transactionOptions = CustomTransactionOptions.CreateReadCommitedTransactionOptions();
                using (TransactionScope Scope = new TransactionScope(TransactionScopeOption.Required, transactionOptions))
                {
                    // Both deletes must report at least one row; a snapshot with no notes makes
                    // the second delete return 0, so the scope is not completed, the snapshot
                    // delete rolls back and false is returned.
                    if (snapshotDAL.DeleteSnapshot(Helper.ConvertToGuid(request.SnapshotGuid)) >= 1)
                    {
                        // Delete the associated snapshot note record
                        if (noteDAL.DeleteSnapshotAllNotes(Helper.ConvertToGuid(request.SnapshotGuid)) >= 1)
                        {
                            Scope.Complete();
                            retVal = true;

                            // now remove the snapshot image file of all varieties
                            if (string.IsNullOrEmpty(snapshotFilePath))
                            {
                                // no need to do anything
                            }
                            else
                            {
                                // Only the png extension is used when removing the stored object.
                                ChartTypeInfo ctype = GetChartTypeInfo("image/png");
                                if (!string.IsNullOrEmpty(ctype.ChartTypeString))
                                {
                                    // Exceptions from parsing the guid or deleting the stored
                                    // object are caught here and do not reach the outer handler,
                                    // so retVal stays true.
                                    try
                                    {
                                        DTO_ObjectStorageAbstraction obj = new DTO_ObjectStorageAbstraction();
                                        // Guid.Parse is used on the request string here, while the
                                        // database deletes above use Helper.ConvertToGuid.
                                        obj.guid = Guid.Parse(request.SnapshotGuid);
                                        obj.consumingtype = ctype.ExtensionName;
                                        AbstractionBL.DeleteObject(obj);
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ErrorHandler.AppHandleError(e, userContext.FirstName + " " + userContext.LastName, "", userContext.proxyMasterUserName ?? "");
                throw;
            }
            return retVal;
        }

        public static DTO_SnapshotInfoForFeed GetSnapshotInfoForFeed(DTO_User userContext)
        {
            DTO_SnapshotInfoForFeed snapshotInfo = new DTO_SnapshotInfoForFeed();
            try
            {
                VisualUnitDAL visualUnitDAL = new VisualUnitDAL();
                SnapshotDAL snapshotDAL = new SnapshotDAL();
                // The fixed first argument 2 is passed through to the DAL together with the user
                // id.
                List<DTO_SnapshotForFeed> snapShot = snapshotDAL.GetSnapshotsForFeed(2, userContext.Id);
                foreach (DTO_SnapshotForFeed r in snapShot)
                {
                    // Each feed row is given its full visual unit through the static
                    // VisualUnitDAL.GetVisualUnit, which makes one lookup per row.
                    r.VisualUnit = VisualUnitDAL.GetVisualUnit(r.VisualUnitId, false);
                    snapshotInfo.SnapshotsForFeed.Add(r);
                }
            }
            catch (Exception e)
            {
                ErrorHandler.AppHandleError(e, userContext.FirstName + " " + userContext.LastName, "", userContext.proxyMasterUserName ?? "");
                throw;
            }
            return snapshotInfo;
        }

        public static DTO_SnapshotInfoForFeed SearchSnapshotsFeed(string SearchText, DTO_User userContext)
        {
            DTO_SnapshotInfoForFeed snapshotInfo = new DTO_SnapshotInfoForFeed();
            try
            {
                VisualUnitDAL visualUnitDAL = new VisualUnitDAL();
                SnapshotDAL snapshotDAL = new SnapshotDAL();
                // Works like GetSnapshotInfoForFeed but passes the search text to the DAL, along
                // with the same fixed argument 2 and the user id.
                List<DTO_SnapshotForFeed> snapShot = snapshotDAL.SearchSnapshotsFeed(2, SearchText, userContext.Id);
                foreach (DTO_SnapshotForFeed r in snapShot)
                {
                    r.VisualUnit = VisualUnitDAL.GetVisualUnit(r.VisualUnitId, false);
                    snapshotInfo.SnapshotsForFeed.Add(r);
                }
            }
            catch (Exception e)
            {
                ErrorHandler.AppHandleError(e, userContext.FirstName + " " + userContext.LastName, "", userContext.proxyMasterUserName ?? "");
                throw;
            }
            return snapshotInfo;
        }
    }
}
