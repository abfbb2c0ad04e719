/*
 * Exposes the help-request API under API/v3/Help: creating and editing requests, reading a request
 * with its notes, adding and deleting notes, uploading and downloading attachments, building the
 * option lists for the request form, and following or unfollowing requests. Every action first
 * resolves the signed-in user through ControllerHelper.GetLoggedInUser. Most actions then map the
 * incoming API DTO onto a business-layer request object, call HelpRequestBL or a data-access
 * class, and copy the result into an API response DTO. Business-layer failures are mostly turned
 * into FoundationsException with a short message. Attachments pass through AbstractionBL:
 * UploadAttachment stores an encrypted object and can link it to a request as an attachment note,
 * getAttachment reads it back with the same storage settings, and GetHelpRequestWithNotes renders
 * notes as HTML whose attachment links point at getAttachment.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.IO;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

using ValtaTo.BusinessLayer;
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.PresentationLayer.ControllerHelpers;
using ValtaTo.Utilities;
using static ValtaTo.Utilities.Helper;
using System.Globalization;

namespace PresentationLayer.Controllers.API_V3
{
    /// <summary>
    /// All actions are routed under API/v3/Help. The attachment links built by GetHelpRequestNotes
    /// hard-code this prefix plus getAttachment, so renaming the route or that action breaks the
    /// links in rendered notes.
    /// </summary>
    [ApiController]
    [Route("API/v3/Help")]
    public class HelpController : ControllerBase
    {
        private const int HELP_REQUEST_DESCRIPTION_MAXLENGTH = 5000;
        private const int HELP_REQUEST_SUBJECT_MAXLENGTH = 100;
        private const int HELP_REQUEST_NOTE_MAXLENGTH = 4000;

        /// <summary>
        /// To Add Help Request
        /// </summary>
        [Route("HelpRequest")]
        [HttpPost]
        [RequiresAuthorizationFor(new HLOperation[] { HLOperation.LogAFHRequest }, true)]
        [AuditThisAPICall]
        public PresentationLayer.APIDTOs.HelpAPIDto_Addhelprequest AddHelpRequest([FromForm] PresentationLayer.APIDTOs.HelpApiDto_HelpRequest HelpRequest)
        {
            // Copies the form fields onto a new DTO_HelpRequest. The creator id comes from the
            // signed-in user rather than from the form, so the form cannot choose who created the
            // request.
            PresentationLayer.APIDTOs.HelpAPIDto_Addhelprequest response = new PresentationLayer.APIDTOs.HelpAPIDto_Addhelprequest();
            DTO_User signedInUser = ControllerHelper.GetLoggedInUser(Request);
            DTO_HelpRequest newAFHRequest = new DTO_HelpRequest();
            newAFHRequest.Subject = HelpRequest.subject;
            newAFHRequest.Description = HelpRequest.body;
            newAFHRequest.CreatorId = signedInUser.Id;
            newAFHRequest.functionalArea = HelpRequest.functionalArea;
            newAFHRequest.priority = HelpRequest.priority;
            newAFHRequest.typeOfRequest = HelpRequest.typeOfRequest;
            newAFHRequest.helpRequestGuid = HelpRequest.helpRequestGuid;
            newAFHRequest.attachmentGuids = HelpRequest.attachmentGuids;
            newAFHRequest.attachmentNotes = HelpRequest.attachmentNotes;
            Response_HelpRequest newHelpRequest = HelpRequestBL.AddHelpRequest(newAFHRequest, signedInUser);
            // The business layer signals success through a positive HelpRequestId. For example, an
            // id of 42 gives AddHelRequest true, while 0 gives false; the id itself is returned
            // either way.
            response.AddHelRequest = newHelpRequest.HelpRequestId > 0;
            response.HelpRequestId = newHelpRequest.HelpRequestId;
            // If the business layer returned any message results, a generic Operation Not Allowed
            // failure entry is appended before the list is passed back. An empty list is passed
            // back unchanged, and a null list leaves MessageResults unset.
            if (newHelpRequest.MessageResults != null)
            {
                if (newHelpRequest.MessageResults.Count > 0)
                {
                    newHelpRequest.MessageResults.Add(new MessageResult(MessageResultFieldTypes.Unknown.ToString(), "Operation Not Allowed", Status.Failed, String.Empty));
                }
                response.MessageResults = newHelpRequest.MessageResults;
            }
            return response;
        }

        /// <summary>
        /// Update Progress of Help Request
        /// </summary>
        [Route("ProgressOfHelpRequest")]
        [HttpPut]
        [RequiresAuthorizationFor(new HLOperation[] { HLOperation.LogAFHRequest }, true)]
        [AuditThisAPICall]
        public PresentationLayer.APIDTOs.HelpAPIDto_Edithelprequest EditProgressofHelpRequest([FromForm] PresentationLayer.APIDTOs.HelpApiDto_HelpRequest HelpRequest)
        {
            // Only the fields mapped below reach UpdateHelpRequest. The editor's first and last
            // name come from the signed-in user, not from the form.
            PresentationLayer.APIDTOs.HelpAPIDto_Edithelprequest response = new PresentationLayer.APIDTOs.HelpAPIDto_Edithelprequest();
            DTO_User signedInUser = ControllerHelper.GetLoggedInUser(Request);
            DTO_HelpRequest updateHelpRequest = new DTO_HelpRequest();
            updateHelpRequest.Id = HelpRequest.Id;
            updateHelpRequest.assignedTo = HelpRequest.assignedTo;
            updateHelpRequest.FirstName = signedInUser.FirstName;
            updateHelpRequest.LastName = signedInUser.LastName;
            // Both date fields must arrive as a two-digit month, a two-digit day and a four-digit
            // year separated by slashes. ParseExact with the invariant culture throws
            // FormatException for any other shape, such as a dash-separated value or one with a
            // time part. That aborts the whole update before the business layer is called.
            string dateFormat = "MM/dd/yyyy";
            updateHelpRequest.Subject = HelpRequest.subject;
            updateHelpRequest.Description = HelpRequest.body;
            updateHelpRequest.typeOfRequest = HelpRequest.typeOfRequest;
            updateHelpRequest.priority = HelpRequest.priority;
            updateHelpRequest.status = HelpRequest.status;
            updateHelpRequest.functionalArea = HelpRequest.functionalArea;

            // An empty or missing estimatedCompletion leaves the DTO field unassigned; only a
            // non-empty string is parsed. actualCompletionDate below follows the same rule.
            if (!Helper.IsNullOrEmpty(HelpRequest.estimatedCompletion))
            {
                updateHelpRequest.estimatedCompletion = DateTime.ParseExact(HelpRequest.estimatedCompletion, dateFormat, CultureInfo.InvariantCulture);
            }

            updateHelpRequest.estimatedHours = HelpRequest.estimatedHours;
            updateHelpRequest.percentage_completion = HelpRequest.percentage_completion;

            if (!Helper.IsNullOrEmpty(HelpRequest.actualCompletionDate))
            {
                updateHelpRequest.actualCompletionDate = DateTime.ParseExact(HelpRequest.actualCompletionDate, dateFormat, CultureInfo.InvariantCulture);
            }

            updateHelpRequest.actual_hours = HelpRequest.actual_hours;
            // EditHelRequest becomes true only when the business layer returns a non-null, empty
            // message list. Any message makes the response carry those messages instead, and a
            // null list sets neither field.
            DTO_HelpRequest UpdatedHelp = HelpRequestBL.UpdateHelpRequest(updateHelpRequest, signedInUser);
            if (UpdatedHelp.MessageResults != null)
            {
                if (UpdatedHelp.MessageResults.Count > 0)
                {
                    response.MessageResults = UpdatedHelp.MessageResults;
                }
                else
                {

                    response.EditHelRequest = true;
                }
            }
            return response;
        }

        /// <summary>
        /// To get help admin
        /// </summary>
        [Route("HelpAdmin")]
        [HttpGet]
        [RequiresAuthentication]
        public PresentationLayer.APIDTOs.HelprequestAPIDto_HelpAdmin GetHelpAdmin()
        {
            // Works as a permission probe. A user with ManageAFHRequest gets gethelpadmin true;
            // any other user gets a FoundationsException instead of a response body.
            PresentationLayer.APIDTOs.HelprequestAPIDto_HelpAdmin response = new PresentationLayer.APIDTOs.HelprequestAPIDto_HelpAdmin();
            DTO_User signedInUser = ControllerHelper.GetLoggedInUser(Request);
            if (!signedInUser.IsFeatureAllowed(HLOperation.ManageAFHRequest))
            {
                response.gethelpadmin = false;
                throw new FoundationsException(" Featured not allowed ", "Featured not allowed");

            }
            else
            {
                response.gethelpadmin = true;

            }
            return response;
        }


        /// <summary>
        /// To get option menu
        /// </summary>
        [Route("OptionMenu")]
        [HttpGet]
        [RequiresAuthorizationFor(new HLOperation[] { HLOperation.LogAFHRequest }, true)]
        [AuditThisAPICall]
        public PresentationLayer.APIDTOs.HelprequestAPIDto_helpList BuildOptionMenu()
        {

            // Builds five lists of key/value pairs in a fixed order: functional areas, progress
            // values, request types, priorities, then assignable users. The response carries them
            // only by position in allList, so reordering the Add calls changes what each index
            // means.
            DTO_User signedInUser = ControllerHelper.GetLoggedInUser(Request);
            PresentationLayer.APIDTOs.HelprequestAPIDto_helpList response = new PresentationLayer.APIDTOs.HelprequestAPIDto_helpList();

            // One shared KVPair with key -1 and value Unknown is appended to the functional-area
            // and priority lists only. The progress and request-type lists get no such entry.
            KVPair unknown = new KVPair();
            unknown.key = "-1";
            unknown.value = "Unknown";
            List<List<KVPair>> allList = new List<List<KVPair>>();
            List<KVPair> OptionMenuFunctionalArea = new List<KVPair>();
            // Each lookup table is read by name through FormsGen2BL.GetList, with the same
            // FriendlyName argument and empty remaining arguments. Each row's _key becomes the
            // pair key as a string and its Value becomes the label, in the order GetList returns
            // them.
            List<DTO_FormsEngineTable> functionalArea = FormsGen2BL.GetList("dim_functionalarea", "FriendlyName", "", "", "");

            foreach (var item in functionalArea)
            {
                KVPair functionalAreaList = new KVPair();
                functionalAreaList.key = item._key.ToString();
                functionalAreaList.value = item.Value;
                OptionMenuFunctionalArea.Add(functionalAreaList);
            }

            OptionMenuFunctionalArea.Add(unknown);

            allList.Add(OptionMenuFunctionalArea);

            List<KVPair> progressmenu = new List<KVPair>();
            List<DTO_FormsEngineTable> progress = FormsGen2BL.GetList("dim_progress", "FriendlyName", "", "", "");

            foreach (var item in progress)
            {
                KVPair progt = new KVPair();
                progt.key = item._key.ToString();
                progt.value = item.Value;
                progressmenu.Add(progt);
            }

            allList.Add(progressmenu);

            List<KVPair> optiontyperequest = new List<KVPair>();
            List<DTO_FormsEngineTable> typeRequest = FormsGen2BL.GetList("dim_tor", "FriendlyName", "", "", "");

            foreach (var item in typeRequest)
            {
                KVPair typerequest = new KVPair();
                typerequest.key = item._key.ToString();
                typerequest.value = item.Value;
                optiontyperequest.Add(typerequest);
            }

            allList.Add(optiontyperequest);

            List<KVPair> priorityreq = new List<KVPair>();
            List<DTO_FormsEngineTable> requestpriority = FormsGen2BL.GetList("dim_requestpriority", "FriendlyName", "", "", "");

            foreach (var item in requestpriority)
            {
                KVPair priority = new KVPair();
                priority.key = item._key.ToString();
                priority.value = item.Value;
                priorityreq.Add(priority);
            }

            priorityreq.Add(unknown);

            allList.Add(priorityreq);


            List<KVPair> AssigneUser = new List<KVPair>();
            // Assignable users come back as ids only. Each id therefore costs one
            // UserDAL.GetUserInfo call, with includeDeleted false, to get the FullName used as the
            // label; the key is the id itself.
            List<int> assigne = HelpRequestBL.getAssignableUsers(signedInUser);

            foreach (int assignedperson in assigne)
            {

                DTO_User assignee = UserDAL.GetUserInfo(assignedperson, includeDeleted: false, includeApplicationRoles: true);
                KVPair assigUser = new KVPair();
                assigUser.key = assignedperson.ToString();
                assigUser.value = assignee.FullName;
                AssigneUser.Add(assigUser);
            }


            allList.Add(AssigneUser);

            response.helplistItems = allList;

            if (response.helplistItems != null)
            {
                return response;

            }
            else
            {
                throw new FoundationsException("Internal Server Error : No Help Request Found", "No Help Request Found");
            }

        }

        /// <summary>
        /// To get help request with notes
        /// </summary>
        [Route("RequestWithNotes")]
        [HttpPost]
        [RequiresAuthorizationFor(new HLOperation[] { HLOperation.LogAFHRequest }, true)]
        [AuditThisAPICall]
        public PresentationLayer.APIDTOs.HelpAPIDto_ResponseHRWithNotes GetHelpRequestWithNotes(PresentationLayer.APIDTOs.HelpAPIDto_HRWithNotes hrwithnotes)
        {
            // A non-success status from GetHelpRequestDataWithNotes throws. A success with null
            // HelpRequestData returns the empty response without an error.
            PresentationLayer.APIDTOs.HelpAPIDto_ResponseHRWithNotes response = new PresentationLayer.APIDTOs.HelpAPIDto_ResponseHRWithNotes();

            DTO_User signedInUser = ControllerHelper.GetLoggedInUser(Request);

            Request_GetSingleHelpRequest reqSingleHelp = new Request_GetSingleHelpRequest();
            reqSingleHelp.Id = hrwithnotes.HelpRequestId;
            Response_GetSingleHelpRequest resHelp = HelpRequestBL.GetHelpRequestDataWithNotes(reqSingleHelp, signedInUser);

            if (resHelp.Status.OperationStatus == MessageStatus.StatusType.Success)
            {
                DTO_HelpRequest currHelp = resHelp.HelpRequestData;
                if (currHelp != null)
                {
                    response.helpReqdata = resHelp.HelpRequestData;
                    response.HelpRequestId = currHelp.Id;

                    DTO_User assigneduser = UserDAL.GetUserInfo(currHelp.assignedTo, includeDeleted: false, includeApplicationRoles: true);
                    response.assignedUser = assigneduser.FullName;

                    DateTime CreatedOn = currHelp.createdOn;
                    string createdDate = Helper.GetDateTimeFormattedFull(CreatedOn);
                    response.createdOn = createdDate;


                    // createdOn and actualCompletionDate are returned as strings from
                    // Helper.GetDateTimeFormattedFull. A missing completion date becomes an empty
                    // string rather than null.
                    response.actualCompletionDate = currHelp.actualCompletionDate.HasValue ? Helper.GetDateTimeFormattedFull(currHelp.actualCompletionDate) : "";

                    Request_GetHelpRequestNotes reqGetHelpReqNotes = new Request_GetHelpRequestNotes();
                    reqGetHelpReqNotes.HelpRequestId = response.HelpRequestId;

                    response.helpReqdata = resHelp.HelpRequestData;
                    // isUserCurrentOwner is false whenever assignedTo is 0 or negative, so an
                    // unassigned request never matches any user. Otherwise it compares the
                    // assignee id with the signed-in user's id.
                    response.isUserCurrentOwner = resHelp.HelpRequestData.assignedTo > 0 ? resHelp.HelpRequestData.assignedTo == signedInUser.Id : false;

                    Response_GetHelpRequestNotes resGetHelpReqNotes = HelpRequestBL.GetHelpRequestNotes(reqGetHelpReqNotes, signedInUser);

                    List<DTO_HelpComment> dsHelpNotes = new List<DTO_HelpComment>();

                    dsHelpNotes = resGetHelpReqNotes.HelpRequestNotes;

                    // The notes HTML, count and raw comments are filled only when the notes call
                    // succeeds and returns a list. Otherwise those fields stay unset while the
                    // rest of the response is still returned.
                    if (resGetHelpReqNotes.Status.OperationStatus == MessageStatus.StatusType.Success)
                    {

                        if (dsHelpNotes != null)
                        {
                            // The wrapping list carries the id snapshot_notes_list. An empty note
                            // list still yields one No notes found item from GetHelpRequestNotes,
                            // with notesCount 0.
                            StringBuilder snapshotNotes = new StringBuilder();
                            snapshotNotes.Append("<ul style='margin-left:110px;width: inherit;' id='snapshot_notes_list' class='notes-list'>");
                            snapshotNotes.Append(GetHelpRequestNotes(signedInUser.Id, dsHelpNotes));
                            snapshotNotes.Append("</ul>");
                            response.notesCount = dsHelpNotes.Count;
                            response.notesAsHtml = snapshotNotes.ToString();
                            response.helpComments = resGetHelpReqNotes.HelpRequestNotes;

                        }
                    }

                    // isRequestFollower is set only when the signed-in user's id appears among the
                    // watching users. A null or empty list leaves it unset.
                    List<int> requestFollowingList = HelpRequestDAL.getWatchingUsers(response.HelpRequestId);

                    if (requestFollowingList != null && requestFollowingList.Count > 0)
                    {
                        bool isRequestFollower = requestFollowingList.Contains(signedInUser.Id);
                        if (isRequestFollower)
                        {
                            response.isRequestFollower = true;
                        }
                    }



                }
            }
            else
            {
                throw new FoundationsException("Internal Server Error : No Help Request Found", "No Help Request Found");
            }

            return response;
        }

        /// <summary>
        /// Renders each note as an li element with id row_snapshot_note_ followed by the note id,
        /// choosing one of three bodies. An attachment note that has an object id gets an
        /// attachment block, text that parses as an absolute http or https URI gets a link, and
        /// anything else gets the text itself. Note text and file names go through Helper.Encode
        /// with HTMLEncode before insertion, and ConvertBreaks is applied after encoding.
        /// </summary>
        [RequiresAuthorizationFor(new HLOperation[] { HLOperation.LogAFHRequest }, true)]
        private string GetHelpRequestNotes(int signedInUserId, List<DTO_HelpComment> dsHelpNotes)
        {
            StringBuilder notes = new StringBuilder();
            int noteCount = dsHelpNotes.Count;
            if (noteCount > 0)
            {
                foreach (var dRow in dsHelpNotes)
                {
                    int noteId = dRow.Id;
                    string fullName = string.Format("{0} {1}", dRow.FirstName, dRow.LastName);
                    notes.AppendFormat("<li id='row_snapshot_note_{0}'>", noteId);

                    // An attachment-type note without an ALObjectId falls through to the text
                    // branch below.
                    if (dRow.noteType == NoteType.attachment && dRow.ALObjectId.HasValue)
                    {
                        // The storage record is read here only for its original file name, which
                        // decides the MIME type and the caption.
                        DTO_ObjectStorageAbstraction data = AbstractionDAL.ReadALObjectFromDBUsingId(dRow.ALObjectId.Value);


                        // The download link targets this controller's getAttachment action by
                        // comment id, prefixed with the PvtShareURL setting. For comment id 7, the
                        // path after the setting's value is
                        // /API/v3/Help/getAttachment?commentId=7.
                        string downloadpath = String.Format("{0}/API/v3/Help/getAttachment?commentId=" + dRow.Id.ToString(), Helper.GetNodeConfigurationAppSetting(AppSetting.PvtShareURL));
                        // contentType starts as default, so a record without fromFile takes the
                        // generic-icon branch.
                        var contentType = "default";
                        if (!Helper.IsNullOrEmpty(data.fromFile))
                        {
                            contentType = Helper.GetMimeMapping(data.fromFile);
                        }
                        // Only JPEG, PNG and SVG attachments are shown inline, using the download
                        // link itself as a thumbnail capped at 100 pixels. Every other type shows
                        // the application's generic file icon, linked to the same download.
                        if (contentType == "image/jpeg" || contentType == "image/png" || contentType == "image/svg+xml")
                        {

                            notes.Append("<div class='note'><p>" + Helper.ConvertBreaks(Helper.Encode(dRow.Note, Helper.EncodeType.HTMLEncode)) + "</p><a href='" + downloadpath + "' target='_blank'><img src=" + downloadpath + " style='max-height:100px;max-width:100px;'/></a><div>" + Helper.Encode(data.fromFile, Helper.EncodeType.HTMLEncode) + "<a href='" + downloadpath + "' style='margin-left:10px;'>Download</a></div></div>");
                        }
                        else
                        {
                            notes.Append("<div class='note'><p>" + Helper.ConvertBreaks(Helper.Encode(dRow.Note, Helper.EncodeType.HTMLEncode)) + "</p><a href='" + downloadpath + "' target='_blank'><img src='" + Helper.GetFullyQualifiedApplicationPath() + "/images/file-icon-md.png' style='max-height:100px;max-width:100px;'/></a><div>" + Helper.Encode(data.fromFile, Helper.EncodeType.HTMLEncode) + "<a href='" + downloadpath + "' style='margin-left:10px;'>Download</a></div></div>");
                        }
                    }
                    else
                    {
                        // A note that is an absolute http or https URI becomes a link opening in a
                        // new tab. An ftp URI or relative text falls through to plain encoded
                        // text.
                        bool isUrl = Uri.TryCreate(dRow.Note, UriKind.Absolute, out Uri uriResult)
                            && (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps);
                        if (isUrl)
                        {
                            notes.AppendFormat("<div class='note'> <a href='{0}' target='_blank'>{1}</a></div>", Helper.ConvertBreaks(Helper.Encode(dRow.Note, Helper.EncodeType.HTMLEncode)), Helper.Encode(dRow.Note, Helper.EncodeType.HTMLEncode));
                        }
                        else
                        {
                            notes.AppendFormat("<div class='note'>{0}</div>", Helper.ConvertBreaks(Helper.Encode(dRow.Note, Helper.EncodeType.HTMLEncode)));
                        }

                    }
                    notes.AppendFormat("<div class='note-wrapper'>");
                    // The author line carries two timestamps. The title attribute holds CreatedOn
                    // converted to UTC in ISO form ending in Z for the apply-timeago class, and
                    // the visible text uses the unconverted value with its K offset designator.
                    notes.AppendFormat("<div class='note-info smaller'><div>{0}</div><div class='sub-info apply-timeago' title='{1}'>{2}</div></div>", Helper.Encode(fullName, Helper.EncodeType.HTMLEncode), dRow.CreatedOn.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ"), dRow.CreatedOn.ToString("yyyy-MM-ddTHH:mm:ssKZ"));
                    // Notes written by someone other than the viewer get an empty note-actions
                    // placeholder; the viewer's own notes get none.
                    if (dRow.UserId != signedInUserId)
                    {
                        notes.Append("<div class='note-actions'>&nbsp;</div>");
                    }

                    notes.AppendFormat("</div>");

                    notes.Append("</li>");

                }
            }
            else
            {
                // A list with no notes yields a single placeholder item with id
                // row_snapshot_note_0.
                notes.Append("<li id='row_snapshot_note_0' class='no-notes'>No notes found.</li>");
            }

            return notes.ToString();
        }


        /// <summary>
        /// Add New Help Note
        /// </summary>
        [Route("NewHelpNote")]
        [HttpPost]
        [RequiresAuthorizationFor(new HLOperation[] { HLOperation.LogAFHRequest }, true)]
        [AuditThisAPICall]
        public PresentationLayer.APIDTOs.HelpAPIDto_responseHelpNote AddNewHelpNote([FromForm] PresentationLayer.APIDTOs.HelpAPIDto_AddNewHelpNote helpnote)
        {
            // attachmentGuid is forwarded only for attachment notes, so any GUID sent with another
            // note type is dropped.
            PresentationLayer.APIDTOs.HelpAPIDto_responseHelpNote response = new PresentationLayer.APIDTOs.HelpAPIDto_responseHelpNote();

            DTO_User signedInUser = ControllerHelper.GetLoggedInUser(Request);
            Request_AddNewHelpRequestNote reqNewHelpReqNote = new Request_AddNewHelpRequestNote();
            reqNewHelpReqNote.HelpRequestId = helpnote.HelpRequestId;
            reqNewHelpReqNote.Note = helpnote.note;
            reqNewHelpReqNote.noteType = helpnote.noteType;
            if (reqNewHelpReqNote.noteType == NoteType.attachment)
            {
                reqNewHelpReqNote.attachmentGuid = helpnote.attachmentGuid;
            }
            Response_AddNewHelpRequestNote resNewHelpReqNote = HelpRequestBL.AddNewHelpRequestNote(reqNewHelpReqNote, signedInUser);
            // On success, the new comment id and note GUID are returned. Any other status throws,
            // so the caller never receives a partly filled response.
            if (resNewHelpReqNote.Status.OperationStatus == MessageStatus.StatusType.Success)
            {
                response.helpNoteId = resNewHelpReqNote.HelpCommentId;
                response.helpNoteGuid = resNewHelpReqNote.NoteGuid;
            }
            else
            {
                throw new FoundationsException("Intenal Server error :  Failed to add  new helpnote", "Failed to add  new helpnote");

            }

            return response;

        }


        /// <summary>
        /// Delete Help Note
        /// </summary>
        [Route("DeleteHelpNote")]
        [HttpPost]
        [RequiresAuthorizationFor(new HLOperation[] { HLOperation.ManageAFHRequest }, true)]
        [AuditThisAPICall]
        public PresentationLayer.APIDTOs.HelpAPIDto_DeleteSnapshotNote DeleteHelpNote(PresentationLayer.APIDTOs.HelpAPIDto_DeleteHelpNote delhelpnote)
        {
            // An empty noteGuid is sent as null, while null or non-empty values pass through
            // unchanged. The business layer therefore sees null for both a missing and a blank
            // GUID.
            PresentationLayer.APIDTOs.HelpAPIDto_DeleteSnapshotNote response = new PresentationLayer.APIDTOs.HelpAPIDto_DeleteSnapshotNote();
            DTO_User signedInUser = ControllerHelper.GetLoggedInUser(Request);
            Request_DeleteHelpNote reqDeleteHelpNote = new Request_DeleteHelpNote();
            reqDeleteHelpNote.HelpRequestId = delhelpnote.HelpRequestId;
            reqDeleteHelpNote.NoteId = delhelpnote.noteId;
            if (delhelpnote.noteGuid == "") { reqDeleteHelpNote.NoteGuid = null; } else { reqDeleteHelpNote.NoteGuid = delhelpnote.noteGuid; }
            Response_DeleteHelpNote resDeleteHelpNote = HelpRequestBL.DeleteHelpRequestNote(reqDeleteHelpNote, signedInUser);
            // notesCount is the count the business layer reports after the deletion.
            if (resDeleteHelpNote.Status.OperationStatus == MessageStatus.StatusType.Success)
            {
                response.notesCount = resDeleteHelpNote.NotesCount;
            }
            else
            {
                throw new FoundationsException("Intenal Server error :  Failed to delete  new helpnote", "Failed to delete  new helpnote");
            }


            return response;

        }


        /// <summary>
        /// To upload attachments
        /// </summary>
        [Route("uploadAttachment")]
        [HttpPost]
        [RequiresAuthorizationFor(new HLOperation[] { HLOperation.LogAFHRequest }, true)]
        public PresentationLayer.APIDTOs.HelpRequestApiDTO UploadAttachment([FromForm] PresentationLayer.APIDTOs.HelpAPiDtio_UploadAttachment file)
        {
            // Each uploaded attachment is reported as a tuple of storage object id, stored file
            // name, storage GUID as a string, and note text. One call produces at most one entry,
            // and none when file.file is null.
            List<Tuple<int, string, string, string>> UploadedAttachments = new List<Tuple<int, string, string, string>>();
            var httpContext = Request.HttpContext;
            DTO_User signedInUser = ControllerHelper.GetLoggedInUser(Request);

            int? helpRequestId = null;

            // helpRequestId decides whether the upload is also linked to a request below. Only
            // values of 0 or more trigger the link; a null value compares false against -1.
            helpRequestId = Helper.ConvertToInt32(file.helpRequestId);

            // The note text is read straight from the form collection rather than from the bound
            // DTO.
            string helpRequestNote = ((HttpRequest)httpContext.Request).Form["helpRequestNote"];

            // A request without a multipart boundary in its Content-Type is rejected before any
            // storage work.
            var boundary = Microsoft.AspNetCore.Http.Extensions.HttpRequestMultipartExtensions.GetMultipartBoundary(Request);
            if (boundary == null)
            {
                throw new FoundationsException("Internal server error: Send Notification: Unacceptable Content Format", "Send Notification: Unacceptable Content Format");
            }
            if (file.file != null)
            {
                // The upload is buffered fully in memory and then copied into a second
                // MemoryStream built from the byte array. That stream stays open after the using
                // block disposes the first one, and it starts at position 0.
                MemoryStream memoryStreamCopy = new MemoryStream();

                using (var memoryStream = new MemoryStream())
                {
                    file.file.CopyTo(memoryStream);
                    var fileBytes = memoryStream.ToArray();
                    memoryStreamCopy = new MemoryStream(fileBytes);
                }

                // Every upload is stored encrypted under the FormsEngine module with consumingtype
                // png, whatever its real type. getAttachment and getAttachmentPreview read objects
                // back with these same three settings, so all of them must change together.
                DTO_ObjectStorageAbstraction dto = new DTO_ObjectStorageAbstraction();
                dto.consumingtype = "png";
                dto.functionalmodule = Helper.FunctionalModule.FormsEngine;
                dto.ms = memoryStreamCopy;
                dto.filename = file.file.FileName;
                dto.fromFile = file.file.FileName;
                dto.encrypt = true;
                dto.originalFileSize = memoryStreamCopy.Length;

                // The tuple and the note below read dto.Id and dto.guid after CreateObject, so
                // this call must come before them.
                AbstractionBL.CreateObject(dto);

                UploadedAttachments.Add(new Tuple<int, string, string, string>(dto.Id, dto.filename, dto.guid.ToString(), helpRequestNote));

                if (helpRequestId > -1)
                {
                    TracerHelper.Info("Attaching Object to HR: objId: " + dto.Id.ToString() + " hrid: " + helpRequestId.ToString(), "Platform", "UploadAttachment");
                    // The link is made by adding an attachment-type note that references the
                    // stored object by id. A missing note text becomes an empty string.
                    Request_AddNewHelpRequestNote req = new Request_AddNewHelpRequestNote();
                    req.HelpRequestId = helpRequestId.Value;

                    req.noteType = NoteType.attachment;
                    req.ALObjectId = dto.Id;
                    req.Note = Helper.IsNullOrEmpty(helpRequestNote) ? "" : helpRequestNote;

                    HelpRequestBL.AddNewHelpRequestNote(req, signedInUser);
                    TracerHelper.Info("Created Help Note.", "Platform", "UploadAttachment");
                }
            }

            PresentationLayer.APIDTOs.HelpRequestApiDTO response = new PresentationLayer.APIDTOs.HelpRequestApiDTO();
            response.UploadedAttachment = UploadedAttachments;

            return response;
        }



        /// <summary>
        /// To get attachment
        /// </summary>
        [Route("getAttachment")]
        [HttpGet]
        [RequiresAuthorizationFor(new HLOperation[] { HLOperation.LogAFHRequest }, true)]
        [AuditThisAPICall]
        public ActionResult getAttachment(int commentId)
        {
            // Resolves a comment id to its stored object. The comment must have an ALObjectId; the
            // storage record is then read by that id and given the same encryption, consumingtype
            // and module settings as UploadAttachment. AbstractionBL.ReadObject then fills the
            // buffer.
            DTO_User signedInUser = ControllerHelper.GetLoggedInUser(Request);

            try
            {
                DTO_ObjectStorageAbstraction alObject = new DTO_ObjectStorageAbstraction();
                DTO_HelpComment req = HelpCommentDAL.GetHelpRequestNoteById(commentId);
                if (req.ALObjectId != null)
                {
                    alObject = AbstractionDAL.ReadALObjectFromDBUsingId(req.ALObjectId.Value);
                    alObject.encrypt = true;
                    alObject.consumingtype = "png";
                    alObject.functionalmodule = Helper.FunctionalModule.FormsEngine;
                    alObject = AbstractionBL.ReadObject(alObject);
                    if (alObject.objectfound)
                    {
                        var objContent = new MemoryStream(alObject.readobjectbuffer);
                        // The buffer is sent as a file download whose MIME type is derived from
                        // the stored file name.
                        return File(objContent, Helper.GetMimeMapping(alObject.filename), alObject.filename);
                    }
                }
                // A comment without an object, or an object not found in storage, throws here and
                // is caught below like any other failure.
                throw new FoundationsException("Internal server error: attachment not found", "attachment not found");

            }
            catch (Exception exception)
            {
                // Every exception in the try block, including the not-found one above, is logged
                // through ErrorHandler. The log gets the user's full name and the proxy master
                // name, or an empty string when that name is null. The exception is then replaced
                // with the same generic not-found exception, so the caller cannot tell a missing
                // comment from a storage error.
                ErrorHandler.AppHandleError(exception, signedInUser.FullName, "", signedInUser.proxyMasterUserName != null ? signedInUser.proxyMasterUserName : "");
                throw new FoundationsException("Internal server error: attachment not found", "attachment not found");
            }
        }

        /// <summary>
        /// To  get attachemnt preview
        /// </summary>
        [Route("getAttachmentPreview")]
        [HttpGet]
        [RequiresAuthorizationFor(new HLOperation[] { HLOperation.LogAFHRequest }, true)]
        public ActionResult getAttachmentPreview(int aloId)
        {
            // Reads a storage object directly by object id rather than through a comment, with the
            // same storage settings as getAttachment. There is no try/catch here, so errors from
            // the reads propagate as they are.
            DTO_User signedInUser = ControllerHelper.GetLoggedInUser(Request);
            DTO_ObjectStorageAbstraction alObject = new DTO_ObjectStorageAbstraction();
            alObject = AbstractionDAL.ReadALObjectFromDBUsingId(aloId);
            alObject.encrypt = true;
            alObject.consumingtype = "png";
            alObject.functionalmodule = Helper.FunctionalModule.FormsEngine;
            alObject = AbstractionBL.ReadObject(alObject);
            if (alObject.objectfound)
            {

                var objContent = new MemoryStream(alObject.readobjectbuffer);
                return File(objContent, Helper.GetMimeMapping(alObject.filename), alObject.filename);

            }
            throw new FoundationsException("Cannot Preview the Attachment", "Cannot Preview the Attachment");
        }

        /// <summary>
        /// UnFollow Help Request
        /// </summary>
        [Route("UnFollowRequest/{requestId:int}")]
        [HttpDelete]
        [RequiresAuthorizationFor(new HLOperation[] { HLOperation.ManageAFHRequest }, true)]
        [AuditThisAPICall]
        public PresentationLayer.APIDTOs.HelpApiDto_Followrequest UnFollowRequest(int requestId)
        {
            // The business layer returns a bool. False becomes a FoundationsException naming the
            // request id; true sets Unfollowrequest.
            PresentationLayer.APIDTOs.HelpApiDto_Followrequest response = new PresentationLayer.APIDTOs.HelpApiDto_Followrequest();

            DTO_User currUser = ControllerHelper.GetLoggedInUser(Request);
            int userId = currUser.Id;
            if (HelpRequestBL.UnFollowHelpRequest(requestId, userId))
            {
                response.Unfollowrequest = true;
            }
            else
            {
                throw new FoundationsException("Internal Server Error :Error in UnFollow AFH request id:" + requestId.ToString(), "Error in UnFollow AFH request");
            }

            return response;
        }

        /// <summary>
        /// Follow Help Request
        /// </summary>
        [Route("FollowRequest/{requestId:int}")]
        [HttpPut]
        [RequiresAuthorizationFor(new HLOperation[] { HLOperation.ManageAFHRequest }, true)]
        [AuditThisAPICall]
        public PresentationLayer.APIDTOs.HelpApiDto_Followrequest FollowRequest(int requestId)
        {
            // Mirrors UnFollowRequest over HTTP PUT. The follower added is the signed-in user's
            // id, not a client-supplied one, and a false result throws.
            PresentationLayer.APIDTOs.HelpApiDto_Followrequest response = new PresentationLayer.APIDTOs.HelpApiDto_Followrequest();

            DTO_User currUser = ControllerHelper.GetLoggedInUser(Request);
            int userId = currUser.Id;
            if (HelpRequestBL.FollowHelpRequest(requestId, userId))
            {
                response.Followrequest = true;
            }
            else
            {
                throw new FoundationsException("Internal Server Error :Error in Follow AFH request id:" + requestId.ToString(), "Error in Follow AFH request");
            }

            return response;
        }

    }
}
