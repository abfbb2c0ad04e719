/*
 * Serves file uploads for data-load listeners. GetListener reads a listener and its load program
 * from ListenerDAL and turns the program's relative folders into absolute ones under its base
 * path. UploadFile uses that result to check the file extension against the listener type, move
 * the file from the temp folder into the process folder's Unprocessed subfolder, record it in a
 * transaction, and raise a notification and an audit entry. GetUploadedFiles lists earlier uploads
 * with the uploader's name. Each public method logs any exception through ErrorHandler and
 * rethrows it, so callers still see the failure.
 */
using ValtaTo.CommonPlatform;
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.BusinessLayer
{
    public class ListenerBL
    {
        public const string ERR_DATA_SOURCES_NOT_FOUND = "DATA SOURCES NOT FOUND";
        public const string ERR_LISTING_DATASOURCES = "ERROR LISTING DATA SOURCES";
        public const string ERR_FILE_NOT_FOUND = "No files found, Try again later.";
        public const string ERR_DELETE_FILE_FAILED = "SOMETHING WENT WRONG, FAILED TO DELETE FILES";
        public const string OperationNotAllowed = "Not Authorized for this operation, alerting administrators";
        public const string CONTACT_SYSTEM_ADMIN = "Please contact SystemAdmin.";

        /// <summary>
        /// Maps each error constant to the hint shown to the user. Keys must stay distinct, since a
        /// duplicate key makes the static initializer throw and leaves the class unusable.
        /// </summary>
        public static System.Collections.Generic.Dictionary<string, string> Validation_err_message_hints = new System.Collections.Generic.Dictionary<string, string>()
        {
            {ERR_DATA_SOURCES_NOT_FOUND, "No data sources found." },
            {ERR_LISTING_DATASOURCES, "Error listing data sources. Try again later." },
            {ERR_FILE_NOT_FOUND, "No files found, Try again later." },
            {ERR_DELETE_FILE_FAILED, "Sorry, Failed to delete the files." },
            {CONTACT_SYSTEM_ADMIN, "Please contact SystemAdmin." },
            {OperationNotAllowed, OperationNotAllowed }
        };


        public static DTO_DataLoadListener GetListener(int ListenerId)
        {
            // The DTO is created up front and returned even when no listener row exists, so
            // callers get an object with default fields rather than null.
            DTO_DataLoadListener listenerdata = new DTO_DataLoadListener();
            try
            {
                Int32 listenerID = ListenerId;

                ListenerDAL listenerDAL = new ListenerDAL();

                var dbdetails = listenerDAL.GetListener(listenerID);

                if (dbdetails != null)
                {
                    listenerdata.Id = listenerID;
                    listenerdata.Guid = dbdetails.Guid;
                    listenerdata.Type = dbdetails.Type;
                    listenerdata.Available = Helper.ConvertToString(dbdetails.Available);
                }

                // Only one load program is read per listener, so this method leaves at most one
                // entry in ListenerProgramList.
                DTO_DataLoadListenerProgram dataLoadListenerProgram = listenerDAL.GetListenerPrograms(listenerID);

                if (dataLoadListenerProgram != null)
                {
                    dataLoadListenerProgram.ListenerId = listenerID;

                    var initialLoadProgramPath = dataLoadListenerProgram.LoadProgramPath;

                    // A non-empty program path gets a trailing backslash, so D:\Loads becomes
                    // D:\Loads\ and can serve as the base folder for the combines below.
                    initialLoadProgramPath = (initialLoadProgramPath != "" && !initialLoadProgramPath.EndsWith("\\") ? initialLoadProgramPath+"\\" : initialLoadProgramPath);

                    // Only a rooted program path becomes the base; a relative one gives an empty
                    // base. Path.Combine with an empty first part returns the second part
                    // unchanged, so relative folders then stay relative.
                    dataLoadListenerProgram.LoadFileBasePath = (Path.IsPathRooted(initialLoadProgramPath) ? initialLoadProgramPath : "");

                    // Each configured folder that is relative is joined to the base: base
                    // D:\Loads\ and source In give D:\Loads\In. Rooted or empty values are left as
                    // stored, and the same rule applies to the log, download and process folders
                    // below.
                    if (!dataLoadListenerProgram.LoadFileSourcePath.IsNullOrEmpty() && !Path.IsPathRooted(dataLoadListenerProgram.LoadFileSourcePath))
                    {
                        dataLoadListenerProgram.LoadFileSourcePath = Path.Combine(dataLoadListenerProgram.LoadFileBasePath, dataLoadListenerProgram.LoadFileSourcePath);
                    }

                    if (!dataLoadListenerProgram.LoadLogFileSourcePath.IsNullOrEmpty() && !Path.IsPathRooted(dataLoadListenerProgram.LoadLogFileSourcePath))
                    {
                        dataLoadListenerProgram.LoadLogFileSourcePath = Path.Combine(dataLoadListenerProgram.LoadFileBasePath, dataLoadListenerProgram.LoadLogFileSourcePath);
                    }



                    if (!dataLoadListenerProgram.LoadFileDownloadPath.IsNullOrEmpty() && !Path.IsPathRooted(dataLoadListenerProgram.LoadFileDownloadPath))
                    {
                        dataLoadListenerProgram.LoadFileDownloadPath = Path.Combine(dataLoadListenerProgram.LoadFileBasePath, dataLoadListenerProgram.LoadFileDownloadPath);
                    }

                    if (!dataLoadListenerProgram.LoadFileProcessPath.IsNullOrEmpty() && !Path.IsPathRooted(dataLoadListenerProgram.LoadFileProcessPath))
                    {
                        dataLoadListenerProgram.LoadFileProcessPath = Path.Combine(dataLoadListenerProgram.LoadFileBasePath, dataLoadListenerProgram.LoadFileProcessPath);
                    }
                    listenerdata.ListenerProgramList.Add(dataLoadListenerProgram);
                }

            }
            catch (Exception genex)
            {
                // Log the error.
                ErrorHandler.AppHandleError(genex, "AutoUpload", "", "");

                // Rethrow.
                throw;
            }

            return listenerdata;
        }

        /// <summary>
        /// Responsible for uplaoding file by listeners.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        /// 
        public static Response_UploadFile UploadFile(Request_UploadFile request, DTO_User userContext)
        {
            Response_UploadFile response = new Response_UploadFile();

            try
            {
                Int32 userID = userContext.Id;

                // With no file name the method returns the default response, whose status is never
                // set to Success on this path.
                if (string.IsNullOrEmpty(request.OriginalFileName))
                {
                    return response;
                }

                //Prevent user to save files into another Directory.
                request.OriginalFileName = (Path.GetFileName(request.OriginalFileName));

                //Get Listener information
                var listenerData = GetListener(request.ListenerId);
                // The upload needs the listener's first program for its process path; without one,
                // the default response is returned.
                if (listenerData == null || listenerData.ListenerProgramList.Count == 0)
                {
                    return response;
                }

                // The uploaded file is expected to sit already in the temp folder under its bare
                // file name. That folder comes from the TempFolder setting, with c:\temp as the
                // fallback.
                string tempfolderpath = (string)AppSettingBL.GetAppSettingValue("TempFolder", "c:\\temp", false);
                var sourceFilePath = Path.Combine(tempfolderpath, request.OriginalFileName);

                FileInfo sourcefile = new FileInfo(sourceFilePath);

                string allowedExtention = string.Empty;

                // Each listener type allows exactly one extension. ELISA and Data_Upload share
                // .csv, and types not listed keep an empty allowed extension.
                Helper.ListenerType listenerType = Helper.EnumParse<ListenerType>(listenerData.Type);
                switch (listenerType)
                {
                    case ListenerType.HL7:
                        allowedExtention = ".hl7";
                        break;
                    case ListenerType.Information_Only:
                        allowedExtention = ".xml";
                        break;
                    case ListenerType.SCORM:
                        allowedExtention = ".xls";
                        break;
                    case ListenerType.iCalendar:
                        allowedExtention = ".ics";
                        break;
                    case ListenerType.ELISA:
                    case ListenerType.Data_Upload:
                        allowedExtention = ".csv";
                        break;
                    case ListenerType.PSV:
                        allowedExtention = ".psv";
                        break;
                    case ListenerType.TXT:
                        allowedExtention = ".txt";
                        break;
                    default:
                        break;
                }
                // The uploaded extension is lowercased before the comparison, so Report.CSV passes
                // for a .csv listener; the allowed values are already lowercase.
                if (allowedExtention != sourcefile.Extension.ToLower())
                {
                    response.Status.OperationResult.Message = string.Format("Uploaded file extension: {0} <br/>Allowed file extension: {1}", sourcefile.Extension.ToLower(), allowedExtention);
                    return response;
                }

                // The stored name uses the current tick count, for example
                // valtato_638000000000000000.csv, so the file lands under a new name while
                // OriginalFileName keeps the user's name for the record.
                string newFileName = string.Format("valtato_{0}{1}", DateTime.Now.Ticks.ToString(), sourcefile.Extension.ToLower());

                var processedFolderPath = listenerData.ListenerProgramList[0].LoadFileProcessPath;

                // Files are dropped into the Unprocessed subfolder of the listener's process path.
                var destinationFilePath = Path.Combine(Path.Combine(processedFolderPath, "Unprocessed"), newFileName);

                // The uploader's full name is read before the move and is used only in the
                // notification text.
                DTO_User user = UserBL.GetUserShallowById(userID);
                string FullName = user.FirstName + " " + user.LastName;

                    // Move takes the file out of the temp folder. File.Move throws if the
                    // destination already exists or the source is missing, and that exception is
                    // logged and rethrown below.
                    File.Move(sourceFilePath, destinationFilePath);
                

                if (File.Exists(destinationFilePath))
                {
                    int recordsAffected = 0;

                    DTO_UploadFile dto_UploadFile = new DTO_UploadFile();
                    FileInfo processedFile = new FileInfo(destinationFilePath);

                    var txopt = Utils.CustomTransactionOptions.CreateReadCommitedTransactionOptions();
                    // The upload record is inserted inside a read-committed transaction scope;
                    // Complete lets the insert commit when the scope is disposed.
                    using (System.Transactions.TransactionScope scope = new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Required, txopt))
                    {
                        ListenerDAL listenerDAL = new ListenerDAL();
                        dto_UploadFile.UserId = userID;
                        dto_UploadFile.ListenerId = request.ListenerId;
                        dto_UploadFile.OriginalFileName = request.OriginalFileName;
                        dto_UploadFile.OriginalFileModifiedDate = processedFile.LastWriteTime;
                        dto_UploadFile.LoadFileName = newFileName;
                        recordsAffected = listenerDAL.AddNewUploadFile(dto_UploadFile);
                        scope.Complete();
                    }

                    // The notification, trace, audit and Success status follow only when the
                    // insert reports at least one affected row.
                    if (recordsAffected >= 1)//Added New
                    {
                        //Notification
                        var notification = new DTO_NewNotification();
                        notification.ObjectId = dto_UploadFile.ListenerId;
                        notification.ObjectType = NotificationObjectType.Listeners;
                        notification.Action = NotificationAction.Upload;
                        notification.CreatedOn = DateTime.Now;
                        notification.UpdatedOn = notification.CreatedOn;
                        // The notification expires seven days after it is created.
                        notification.ExpiredBy = notification.CreatedOn.AddDays(7);
                        notification.IssuerId = userContext.Id;
                        // The recipient is a role id from the UploadNotificationRecipient setting,
                        // which defaults to -1. IncludeInEmail comes from UploadNotificationEmail,
                        // which defaults to N.
                        notification.RecipientId = (Int32)(AppSettingBL.GetAppSettingValue("UploadNotificationRecipient", "-1", true)); ;
                        notification.RecipientType = NotificationRecipientType.Role;
                        notification.IncludeInEmail = Helper.ConvertToString(AppSettingBL.GetAppSettingValue("UploadNotificationEmail", "N", true));
                        notification.Message = "{0} has uploaded file. File Name: {1}. File Size: {2}kb";

                        // Size is the length divided by 1000 with integer division, so 2500 bytes
                        // shows as 2kb and any file under 1000 bytes as 0kb.
                        notification.Message = string.Format(notification.Message, FullName, dto_UploadFile.LoadFileName, processedFile.Length / 1000);
                        TracerHelper.Info(notification.Message, "Platform", "UploadFile");
                        AuditBL.AddAudit(userContext, AuditType.UploadFile, notification.Message, null);
                        NotificationBL_New notificationBL = new NotificationBL_New();
                        notificationBL.CreateNotification(notification);

                        response.Status.OperationStatus = MessageStatus.StatusType.Success;
                    }
                }
            }
            catch (Exception genex)
            {
                // Log the error.
                ErrorHandler.AppHandleError(genex, userContext.FirstName + " " + userContext.LastName, "", ((userContext.proxyMasterUserName!=null)? userContext.proxyMasterUserName : ""));

                // Rethrow.
                throw;
            }

            return response;
        }

        /// <summary>
        /// Feteches the list of uploaded files for a particular listener. 
        /// </summary>
        /// <returns></returns>
        /// 
        public static Response_GetUploadedFiles GetUploadedFiles(int ListenerId, DTO_User userContext)
        {
            Response_GetUploadedFiles response = new Response_GetUploadedFiles();

            try
            {
                Int32 userID = userContext.Id;

                ListenerDAL listenerDAL = new ListenerDAL();
                // Upload rows for the given listener come from ListenerDAL.
                response.DTOListUploadedFiles = listenerDAL.GetUploadedFiles(ListenerId);

                List<DTO_UploadedFile> files = new List<DTO_UploadedFile>();
                if (response.UploadedFiles != null)
                {
                    // Each file gets UploadedByUser through its own GetUserById call, so the
                    // number of lookups grows with the number of files.
                    foreach (var file in response.DTOListUploadedFiles)
                    {
                        file.UploadedByUser = UserBL.GetUserById(file.UserId).FullName;
                        files.Add(file);
                    }
                }

                // The list is replaced with the one built in the loop, so it is empty when the
                // loop did not run. Success is set even for an empty list.
                response.DTOListUploadedFiles = files;

                response.Status.OperationStatus = MessageStatus.StatusType.Success;

            }
            catch (Exception genex)
            {
                // Log the error.
                ErrorHandler.AppHandleError(genex, userContext.FirstName + " " + userContext.LastName, "", ((userContext.proxyMasterUserName != null) ? userContext.proxyMasterUserName : ""));

                // Rethrow.
                throw;
            }

            return response;
        }

    }
}
