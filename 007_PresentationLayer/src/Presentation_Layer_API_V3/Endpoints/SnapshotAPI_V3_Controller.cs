/*
 * Serves authenticated snapshot endpoints under API/v3/Snapshot: listing and searching the user's
 * snapshot feed, loading one snapshot with its notes as ready-made HTML fragments, returning a
 * snapshot image, and taking a new snapshot. Each action resolves the logged-in user from the
 * request through ControllerHelper and passes that user to the business-layer calls. GetSnapshot
 * writes an image URL that targets GetSnapshotImage, so the two actions must agree on the
 * parameter names visualUnitId, snapshotGuid and userId. All actions except SearchSnapshotFeed
 * catch exceptions, report them to ErrorHandler.UIHandleError, and return whatever was filled in
 * so far.
 */
using ValtaTo.DataTransferObjects;
using ValtaTo.PresentationLayer;
using ValtaTo.PresentationLayer.ControllerHelpers;
using ValtaTo.Utilities;
using Microsoft.AspNetCore.Mvc;
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using static ValtaTo.DataTransferObjects.MessageStatus;
using static ValtaTo.Utilities.Helper;


namespace ValtaTo.API.V3;

/// <summary>
/// Every action here carries RequiresAuthentication, so GetLoggedInUser is expected to find a user
/// on the request.
/// </summary>
[ApiController]
[Route("API/v3/Snapshot")]
public class SnapshotController : ControllerBase
{
    /// <summary>
    /// Builds the feed for the logged-in user by copying Guid, VisualUnitId and VisualUnit from
    /// each business-layer item. The bound request is used only in the error text. After an
    /// exception, the list holds the items copied before the failure.
    /// </summary>
    [HttpPost]
    [Route("GetSnapshotInfoForFeed")]

    [RequiresAuthentication]
    public SnapshotApiDTO_SnapshotInfoForFeed GetSnapshotInfoForFeed([FromForm] SnapshotApiDTO_SnapshotInfoForFeed request)
    {
        SnapshotApiDTO_SnapshotInfoForFeed response = new SnapshotApiDTO_SnapshotInfoForFeed();

        var loggedInUser = ControllerHelper.GetLoggedInUser(Request);

        try
        {
            DTO_SnapshotInfoForFeed clientResponse = BusinessLayer.SnapshotBL.GetSnapshotInfoForFeed(loggedInUser);

            foreach (var eachSnapshotForFeed in clientResponse.SnapshotsForFeed)
            {
                SnapshotApiDTO_SnapshotForFeed currentSnapshot = new SnapshotApiDTO_SnapshotForFeed();
                currentSnapshot.Guid = eachSnapshotForFeed.Guid;
                currentSnapshot.VisualUnitId = eachSnapshotForFeed.VisualUnitId;
                currentSnapshot.VisualUnit = eachSnapshotForFeed.VisualUnit;

                response.snapshotsForFeed.Add(currentSnapshot);
            }


        }
        catch (Exception er)
        {
            ErrorHandler.UIHandleError(er, loggedInUser.FullName + "request:" + request.ToString());
        }
        return response;
    }


    /// <summary>
    /// Searches the feed. A null searchText throws FoundationsException, while an empty string is
    /// passed on to SearchSnapshotsFeed. Results are assigned directly, without the per-item copy
    /// that GetSnapshotInfoForFeed does.
    /// </summary>
    [HttpPost]
    [Route("SearchSnapshotsFeed")]

    [RequiresAuthentication]

    public SnapshotApiDTO_SearchSnapshotsFeed SearchSnapshotFeed([FromForm] SnapshotApiDTO_SearchSnapshotsFeed request)
    {
        SnapshotApiDTO_SearchSnapshotsFeed response = new SnapshotApiDTO_SearchSnapshotsFeed();

        var loggedInUser = ControllerHelper.GetLoggedInUser(Request);

        if (request.searchText != null)
        {
            DTO_SnapshotInfoForFeed snapshotFeed = BusinessLayer.SnapshotBL.SearchSnapshotsFeed(request.searchText, loggedInUser);

            response.snapshotsForFeed = snapshotFeed.SnapshotsForFeed;
        }
        else
        {
            throw new FoundationsException("Search String Not Found", "Search string is null", false);
        }

        return response;
    }


    #region Get Snapshot

    /// <summary>
    /// Loads one snapshot selected by visualUnitId and snapshotGuid from the query string. It
    /// returns creator, date, image and notes both as separate values and as HTML fragments.
    /// </summary>
    [HttpGet]
    [Route("GetSnapshot")]
    [RequiresAuthentication]
    public SnapshotApiDTO_GetSnapshot GetSnapshot([FromQuery] SnapshotApiDTO_GetSnapshot snapshotApiDTO_GetSnapshot)
    {
        var loggedInUser = ControllerHelper.GetLoggedInUser(Request);

        SnapshotApiDTO_GetSnapshot response = new SnapshotApiDTO_GetSnapshot();

        try
        {
            DTO_GetSnapshotRequest requestSnapshot = new DTO_GetSnapshotRequest();

            requestSnapshot.VisualUnitId = snapshotApiDTO_GetSnapshot.visualUnitId;
            requestSnapshot.SnapshotGuid = snapshotApiDTO_GetSnapshot.snapshotGuid;

            DTO_SnapShot dsSnapshot = BusinessLayer.SnapshotBL.GetSnapshotData(requestSnapshot, loggedInUser);

            if (dsSnapshot != null)
            {
                // For a negative visual unit id, the request guid stands in for the snapshot guid
                // and the delete link is dropped. The resolved guid is written back onto the input
                // DTO, so the image URL, notes lookup and delete link below all use it.
                snapshotApiDTO_GetSnapshot.snapshotGuid = (requestSnapshot.VisualUnitId < 0) ? dsSnapshot.RequestGuid : dsSnapshot.SnapshotGuid;
                string snapshotCreatedByFullName = string.Format("{0} {1}", dsSnapshot.FirstName, dsSnapshot.LastName);
                string deleteSnapshotLink = string.Format("<a id='link_delete_snapshot' href=\"javascript:void(0);\" onclick=\"javascript:valtaToWorkspaceVU.showDeleteSnapshotDialog('{0}'); return false;\">Delete this snapshot</a>", snapshotApiDTO_GetSnapshot.snapshotGuid);
                if (snapshotApiDTO_GetSnapshot.visualUnitId < 0)
                {
                    deleteSnapshotLink = "";
                }

                // The creator name is HTML-encoded. The span shows the relative age measured from
                // DateTime.Now, with the full timestamp in its title attribute.
                response.createdInfoAsHtml = string.Format("<div class='snapshot-info'><span class='strong sub-info'>By</span> <span>{0}</span> <span class='strong sub-info'>on</span> <span title='{1}'>{2}</span></div><div class='delete-snapshot-btn'>{3}</div>", snapshotCreatedByFullName.Encode(EncodeType.HtmlEncode), Helper.GetDateTimeFormattedFull(dsSnapshot.CreatedOn), Helper.GetDateTimeFormattedDiff(DateTime.Now, dsSnapshot.CreatedOn), deleteSnapshotLink);

                response.createdByFullName = snapshotCreatedByFullName;

                response.GetDateTimeFormattedFull = Helper.GetDateTimeFormattedFull(dsSnapshot.CreatedOn);

                response.GetDateTimeFormattedDiff = Helper.GetDateTimeFormattedDiff(DateTime.Now, dsSnapshot.CreatedOn);

                // Url.Action builds the GetSnapshotImage URL with visualUnitId, snapshotGuid and
                // the logged-in user's id as route values. Replace turns any %2F in it back into a
                // slash.
                response.imageAsHtml = string.Format("<img id='snapshot_image_{0}' src='{1}' alt='' title='' class='section-image'/>", snapshotApiDTO_GetSnapshot.snapshotGuid,
                    Url.Action("GetSnapshotImage", "API/v3/Snapshot", new { visualUnitId = snapshotApiDTO_GetSnapshot.visualUnitId, snapshotGuid = snapshotApiDTO_GetSnapshot.snapshotGuid, userId = loggedInUser.Id }).Replace("%2F", "/"));

                DTO_GetSnapshotNotesRequest requestSnapshotNotes = new DTO_GetSnapshotNotesRequest();

                requestSnapshotNotes.VisualUnitId = snapshotApiDTO_GetSnapshot.visualUnitId;
                requestSnapshotNotes.SnapshotGuid = snapshotApiDTO_GetSnapshot.snapshotGuid;

                // Notes are fetched with the resolved guid. notesCount falls back to 0 when the
                // list is null.
                response.responseSnapshotNotes = BusinessLayer.SnapshotBL.GetSnapshotNotes(requestSnapshotNotes, loggedInUser);
                StringBuilder sbNotes = new StringBuilder();
                sbNotes.Append("<ul id='snapshot_notes_list' class='notes-list'>");
                sbNotes.Append(GetSnapshotNotes(loggedInUser.Id, response.responseSnapshotNotes));
                sbNotes.Append("</ul>");

                response.notesCount = response.responseSnapshotNotes != null ? response.responseSnapshotNotes.Count : 0;
                response.notesAsHtml = sbNotes.ToString();
            }
        }
        catch (Exception er)
        {
            ErrorHandler.UIHandleError(er, loggedInUser.FullName + "clientDtoRequest:" + snapshotApiDTO_GetSnapshot.snapshotGuid);
        }

        return response;
    }

    #endregion Get Snapshot


    #region Process Request

    /// <summary>
    /// Returns the stored PNG for a snapshot. The visual unit must resolve for the logged-in user,
    /// the VUSnapshots setting must be true and the user must have RetrieveSnapshotImage.
    /// Otherwise, or when the object is not found or an exception occurs, the method returns null.
    /// </summary>
    [HttpGet]
    [Route("GetSnapshotImage")]
    [RequiresAuthentication]
    public ActionResult ProcessRequest(int visualUnitId, string snapshotGuid, int userId)
    {

        DTO_User loggedInUser = ControllerHelper.GetLoggedInUser(Request);
        try
        {
            DTO_VisualUnit visualUnit = BusinessLayer.VisualUnitBL.GetVisualUnit(visualUnitId, loggedInUser, "displaytime", true, false);

            if (visualUnit != null)
            {
                string returnContent = string.Empty;

                if ((bool)BusinessLayer.AppSettingBL.GetAppSettingValue("VUSnapshots", "yes", false) &&
                loggedInUser.IsFeatureAllowed(HLOperation.RetrieveSnapshotImage))
                {
                    DTO_ObjectStorageAbstraction requestImageObject = new DTO_ObjectStorageAbstraction();
                    requestImageObject.consumingtype = "png";
                    // A snapshotGuid that is not a valid Guid makes new Guid throw. The exception
                    // is caught below, logged with the user's name, and the method returns null.
                    requestImageObject.guid = new Guid(snapshotGuid);
                    requestImageObject.encrypt = true;
                    // ReadObject is asked for an encrypted png object by guid. The returned object
                    // replaces the request, and its objectfound, readobjectbuffer and filename are
                    // what the code uses.
                    requestImageObject = BusinessLayer.AbstractionBL.ReadObject(requestImageObject);
                    requestImageObject.functionalmodule = FunctionalModule.Snapshots;

                    if (requestImageObject.objectfound)
                    {
                        MemoryStream ms = new MemoryStream(requestImageObject.readobjectbuffer);

                        var response = new HttpResponseMessage(HttpStatusCode.OK)
                        {
                            Content = new StreamContent(ms)
                        };
                        response.Content.Headers.ContentType =
                            new MediaTypeHeaderValue(Helper.GetMimeMapping(requestImageObject.filename));

                        // Streams the buffer with a MIME type taken from the stored file name, and
                        // passes that file name as the download name.
                        return File(ms, Helper.GetMimeMapping(requestImageObject.filename), requestImageObject.filename);
                    }
                    else
                    {
                        return null;
                    }
                }
            }
        }
        catch (Exception er)
        {
            ErrorHandler.UIHandleError(er, loggedInUser.FullName);
        }

        return null;
    }

    #endregion Process Request


    /// <summary>
    /// Renders each note as an li element. Note text is HTML-encoded and then passed through
    /// ConvertBreaks. A single captured "now" gives every relative time the same reference point.
    /// An empty list yields one "No notes found." item with id row_snapshot_note_0.
    /// </summary>
    private string GetSnapshotNotes(int signedInUserId, List<DTO_SnapshotNote_Details> dsSnapshotNotes)
    {
        StringBuilder sbNote = new StringBuilder();

        int notesCount = dsSnapshotNotes.Count;

        if (notesCount > 0)
        {
            DateTime now = DateTime.Now;

            foreach (var dsSnapshotNote in dsSnapshotNotes)
            {
                string id = dsSnapshotNote.Id.ToString();
                string guid = dsSnapshotNote.NoteGuid;
                string fullName = string.Format("{0} {1}", dsSnapshotNote.FirstName, dsSnapshotNote.LastName);
                DateTime createdOn = dsSnapshotNote.CreatedOn;
                string createdOnCompleteText = GetDateTimeFormattedFull(createdOn);
                string createdOnText = GetDateTimeFormattedDiff(now, createdOn);

                sbNote.AppendFormat("<li id='row_snapshot_note_{0}'>", guid);
                sbNote.AppendFormat("<div class='note' style='word-wrap: break-word'>{0}</div>", dsSnapshotNote.Note.Encode(EncodeType.HtmlEncode).ConvertBreaks());
                sbNote.AppendFormat("<div class='note-wrapper'>");
                sbNote.AppendFormat("<div class='note-info smaller'><div>{0}</div><div class='sub-info' title='{1}'>{2}</div></div>", fullName.Encode(EncodeType.HtmlEncode), createdOnCompleteText, createdOnText);
                // Only notes written by the signed-in user get a delete link, which carries both
                // the numeric id and the note guid. Other notes get an empty action cell, so the
                // layout stays aligned.
                if (dsSnapshotNote.UserId == signedInUserId)
                {
                    sbNote.AppendFormat("<div class='note-actions'><a id='link_delete_snapshot_note_{0}' href='javascript:void(0);' onclick=\"javascript:valtaToWorkspaceVU.showDeleteSnapshotNoteDialog('{1}', '{2}'); return false;\">Delete</a></div>", id, id, guid);
                }
                else
                {
                    sbNote.Append("<div class='note-actions'>&nbsp;</div>");
                }
                sbNote.AppendFormat("</div>");
                sbNote.Append("</li>");
            }
        }
        else
        {
            sbNote.Append("<li id='row_snapshot_note_0' class='no-notes'>No notes found.</li>");
        }

        return sbNote.ToString();

    }


    #region Take Snapshot

    /// <summary>
    /// Takes a snapshot of a visual unit from the posted note, chart SVG and chart type. The
    /// business layer's SnapshotGuid is returned even when the request fails.
    /// </summary>
    [HttpPost]
    [Route("TakeSnapshot")]
    [RequiresAuthentication]
    public SnapshotApiDTO_TakeSnapshotResponse TakeSnapshot([FromBody] SnapshotApiDTO_TakeSnapshot reqTakeNewSnapshot)
    {
        SnapshotApiDTO_TakeSnapshotResponse response = new SnapshotApiDTO_TakeSnapshotResponse();
        DTO_User loggedInUser = ControllerHelper.GetLoggedInUser(Request);
        try
        {
            DTO_TakeNewSnapshotRequest requestNewSnapshot = new DTO_TakeNewSnapshotRequest();
            requestNewSnapshot.VisualUnitId = reqTakeNewSnapshot.visualUnitId;
            requestNewSnapshot.Note = reqTakeNewSnapshot.note;
            requestNewSnapshot.ChartSvg = reqTakeNewSnapshot.chartSvg;
            requestNewSnapshot.ChartType = reqTakeNewSnapshot.chartType;

            DTO_TakeNewSnapshotResponse newSnapshotResponse = BusinessLayer.SnapshotBL.TakeNewSnapshot(requestNewSnapshot, loggedInUser);

            response.snapshotGuid = newSnapshotResponse.SnapshotGuid;

            // Any message returned by TakeNewSnapshot is treated as a refusal, and a generic
            // "Operation Not Allowed" failure is added after it. A null list leaves the response's
            // MessageResults unchanged.
            if (newSnapshotResponse.MessageResults != null)
            {
                if (newSnapshotResponse.MessageResults.Count > 0)
                {
                    newSnapshotResponse.MessageResults.Add(new MessageResult("Snapshot Cannot be added", "Operation Not Allowed", Status.FAILURE, string.Empty));

                }
                response.MessageResults = newSnapshotResponse.MessageResults;
            }
           

        }
        catch (Exception er)
        {
            ErrorHandler.UIHandleError(er, loggedInUser.FullName + "clientDtoRequest:" + reqTakeNewSnapshot.ToString());
        }

        return response;
    }

    #endregion Take Snapshot
}
