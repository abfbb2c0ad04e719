using System;
using System.Collections.Generic;
using ValtaTo.CommonPlatform;
using ValtaTo.Utilities;
using ValtaTo.DataTransferObjects;

namespace PresentationLayer.APIDTOs
{
    public class HelpApiDto_HelpRequest : ApiDTO
    {
        /// <summary>
        /// Both backing fields start empty, and the setters below keep them from ever becoming
        /// null.
        /// </summary>
        private string _subject = string.Empty;
        private string _body = string.Empty;

        public string subject
        {
            get
            {
                return _subject;
            }
            set
            {
                // A null assignment, for example a JSON null, is stored as an empty string, so
                // readers never see null here.
                _subject = value == null ? string.Empty : value;
            }
        }

        public string body
        {
            get
            {
                return _body;
            }
            set
            {
                _body = value == null ? string.Empty : value;
            }
        }

        public int Id { get; set; }
        public int status { get; set; }
        public int functionalArea { get; set; }
        public int assignedTo { get; set; }
        public ValtaTo.Utilities.Helper.RequestPriority priority { get; set; }
        public int typeOfRequest { get; set; }
        /// <summary>
        /// Additional key. These will be used to identify and re-map attachments even when uploading
        /// in YIC interface without an identifier from the HRDesk.
        /// If attachments are uploaded to HRDesk interface then the helpRequestGuid is specified in the call to UploadAttachment API
        /// </summary>
        public string[] attachmentGuids { get; set; }
        /// <summary>
        /// Saved against attachments.  This as well specifies the description as to which attachment is being uploaded.
        /// These can help re-create the attachments list after posting HelpRequest with attachments.
        /// </summary>
        public string[] attachmentNotes { get; set; }
        /// <summary>
        /// No default is set here, so helpRequestGuid stays null unless the client sends one.
        /// </summary>
        public string helpRequestGuid { get; set; }
        /// <summary>
        /// Integer percentage completion (0–100)
        /// </summary>
        public int? percentage_completion { get; set; } = 0;
        /// <summary>
        /// Estimated completion date in 'yyyy-MM-dd' format
        /// </summary>
        public string estimatedCompletion { get; set; }
        /// <summary>
        /// Estimated hours required (e.g., 8)
        /// </summary>
        public int? estimatedHours { get; set; }

        public string actualCompletionDate { get; set; }

        public int? actual_hours { get; set; } = 0;

        
        /// <summary>
        /// Id, functionalArea and assignedTo start at -1 as the not-set value. A check for an unset
        /// field must compare with -1, not 0.
        /// </summary>
        public HelpApiDto_HelpRequest()
        {
            _subject = string.Empty;
            // This goes through the setter while subject is set on the field directly. Both end as
            // empty strings.
            body = string.Empty;
            Id = -1;
            status = 1;
            functionalArea = -1;
            assignedTo = -1;
            priority = Helper.RequestPriority.Undefined;
            typeOfRequest = 3;
            // The property initialiser already sets 0. The value is null only if a client
            // explicitly sends null.
            this.percentage_completion = 0;
            this.actual_hours = 0;
            // Dates travel as strings here, empty when absent. The sibling helprequest DTO uses
            // DateTime? with null instead.
            this.estimatedCompletion = string.Empty;
            this.actualCompletionDate = string.Empty;
        
        }
    }

    public class HelprequestAPIDto_HelpAdmin : ApiDTO
    {
        public bool gethelpadmin { get; set; }
        public HelprequestAPIDto_HelpAdmin()
        {
            gethelpadmin = false;
        }
    }

    public class HelpAPIDto_Addhelprequest : ApiDTO
    {
        public bool AddHelRequest { get; set; }
        public int HelpRequestId { get; set; }
        public List<ValtaTo.DataTransferObjects.MessageResult> MessageResults { get; set; }
        public HelpAPIDto_Addhelprequest()
        {
            AddHelRequest = false;
        }
    }

    public class HelpAPIDto_Deletehelprequest : ApiDTO
    {
        public bool DelHelRequest { get; set; }
        public HelpAPIDto_Deletehelprequest()
        {
            DelHelRequest = false;
        }
    }
    public class HelpAPIDto_Edithelprequest : ApiDTO
    {
        public bool EditHelRequest { get; set; }
        public HelpAPIDto_Edithelprequest()
        {
            EditHelRequest = false;
        }
    }

    public class HelprequestAPIDto_helprequest : ApiDTO
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public int CreatorId { get; set; }
        public DateTime createdOn { get; set; }
        public DateTime lastUpdatedOn { get; set; }
        public DateTime CurrTime { get; set; }
        public int Id { get; set; }
        public int status { get; set; }
        public int functionalArea { get; set; }
        public int assignedTo { get; set; }
        public int typeOfRequest { get; set; }
        public Helper.RequestPriority priority { get; set; }
        /// <summary>
        /// HelpRequestGuid for existing Request of NEW HelpRequest guid to be created.  Caller application can build this field up.
        /// </summary>
        public string helpRequestGuid { get; set; }
        /// <summary>
        /// Additional key. These will be used to identify and re-map attachments even when uploading
        /// in YIC interface without an identifier from the HRDesk.
        /// If attachments are uploaded to HRDesk interface then the helpRequestGuid is specified in the call to UploadAttachment API
        /// </summary>
        public string[] attachmentGuids { get; set; }
        /// <summary>
        /// Saved against attachments.  This as well specifies the description as to which attachment is being uploaded.
        /// These can help re-create the attachments list after posting HelpRequest with attachments.
        /// </summary>
        public string[] attachmentNotes { get; set; }

        public string FirstName { get; set; }
        public string LastName { get; set; }
        public int percentage_completion { get; set; }

        public DateTime? estimatedCompletion { get; set; }

        public int? estimatedHours { get; set; }

        public DateTime? actualCompletionDate { get; set; }

        public int actual_hours { get; set; }
        /// <summary>
        /// Each new instance gets a fresh GUID. An object built without setting helpRequestGuid
        /// therefore carries a new id, not null or empty.
        /// </summary>
        public HelprequestAPIDto_helprequest()
        {
            Id = -1;
            helpRequestGuid = Guid.NewGuid().ToString();
            this.estimatedHours = null;
            // Unlike HelpApiDto_HelpRequest, the estimate fields are null when unknown rather than
            // empty strings.
            estimatedCompletion = null;
            this.actual_hours = 0;
        }
    }

    public class HelprequestAPIDto_helpComment : ApiDTO
    {
        public int Id { get; set; }
        public string NoteGuid { get; set; }
        public int HelpRequestId { get; set; }
        public int UserId { get; set; }
        public string Note { get; set; }
        public bool Deleted { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime LastUpdatedOn { get; set; }
        public ValtaTo.Utilities.Helper.NoteType noteType { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string HelpRequestGuid { get; set; }
        /// <summary>
        /// noteData has this same type, so notes can nest. It is null unless set.
        /// </summary>
        public HelprequestAPIDto_helpComment noteData { get; set; }
        public int? ALObjectId { get; set; }
        public HelprequestAPIDto_helpComment()
        {
            Id = -1;
        }
    }
    public class HelprequestAPIDto_helpList : ApiDTO
    {
        public List<List<KVPair>> helplistItems { get; set; }
        public HelprequestAPIDto_helpList()
        {
        }
    }

    public class HelpAPIDto_HRWithNotes : ApiDTO
    {
        public int HelpRequestId { get; set; }
        public HelpAPIDto_HRWithNotes()
        {
            HelpRequestId = -1;
        }
    }
    
    public class HelpAPIDto_ResponseHRWithNotes : ApiDTO
    {
        public int HelpRequestId { get; set; }
        public DTO_HelpRequest helpReqdata { get; set; }
        public List<DTO_HelpComment> helpComments { get; set; }
        public string createdInfoAsHtml { get; set; }
        public string imageAsHtml { get; set; }
        public int notesCount { get; set; }
        public string notesAsHtml { get; set; }
        public string progress { get; set; }
        public string assignedUser { get; set; }
        public string createdOn { get; set; }

        public string actualCompletionDate { get; set; }

        public bool isUserCurrentOwner { get; set; }

        public bool isRequestFollower { get; set; }

        public HelpAPIDto_ResponseHRWithNotes()
        {
            createdInfoAsHtml = string.Empty;
            imageAsHtml = string.Empty;
            notesCount = 0;
            notesAsHtml = string.Empty;
            createdOn = "";
            this.isRequestFollower = false;
        }
    }

    public class HelpAPIDto_AddNewHelpNote : ApiDTO
    {
        /// <summary>
        /// note defaults to empty while typeOfNote and attachmentGuid default to null.
        /// </summary>
        public string note { get; set; } = string.Empty;
        public string typeOfNote { get; set; }
        public int HelpRequestId { get; set; }
        /// <summary>
        /// This is the guid of OCI generated attachment for which new note will be added
        /// </summary>
        public string attachmentGuid { get; set; }

        public Helper.NoteType noteType { get; set; }
    }

    public class HelpAPIDto_responseHelpNote : ApiDTO
    {
        public int helpNoteId { get; set; }
        public string helpNoteGuid { get; set; }
        public HelpAPIDto_responseHelpNote()
        {
            // -1 and an empty guid mark a note that was not created.
            helpNoteId = -1;
            helpNoteGuid = string.Empty;
        }
    }

    public class HelpAPIDto_DeleteHelpNote : ApiDTO
    {
        public int HelpRequestId { get; set; }
        public int noteId { get; set; }
        public string noteGuid { get; set; }
        public HelpAPIDto_DeleteHelpNote()
        {
            HelpRequestId = -1;
            noteGuid = string.Empty;
        }
    }

    public class HelpAPiDtio_UploadAttachment : ApiDTO
    {
        public Microsoft.AspNetCore.Http.IFormFile file { get; set; }
        /// <summary>
        /// The request id arrives as a string in this multipart form, while other help DTOs carry
        /// it as an int.
        /// </summary>
        public string helpRequestId { get; set; }
        public string helpRequestNote { get; set; }
    }

    public class HelpAPIDto_DeleteSnapshotNote : ApiDTO
    {
        public int notesCount { get; set; }
        public HelpAPIDto_DeleteSnapshotNote()
        {
            notesCount = 0;
        }
    }

    // model for follow and unfollow request.
    public class HelpApiDto_Followrequest : ValtaTo.PresentationLayer.ApiDTO_Bool
    {
        public bool Followrequest { get; set; }
        public bool Unfollowrequest { get; set; }
    }

    public class HelpRequestApiDTO: ApiDTO 
    {
        /// <summary>
        /// Tuple items have no names, so they serialize by position. The list is null unless
        /// assigned.
        /// </summary>
        public List<Tuple<int,string,string,string>> UploadedAttachment { get; set; }
    }

}
