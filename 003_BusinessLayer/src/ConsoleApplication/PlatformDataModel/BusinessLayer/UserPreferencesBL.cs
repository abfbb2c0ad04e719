/*
 * Reads and writes per-user preferences through UserPreferencesDAL. Writes are stored under
 * userContext.Id. On an exception, the user's name and any proxy master user name are logged and
 * the exception is rethrown. The email-notification change writes four preferences inside one
 * read-committed transaction, then reloads the full preference object into userContext.userprefs,
 * so callers holding that context see the new values. Reading the whole preference object is the
 * only path here that swallows errors, returning null instead of throwing.
 */
using System;
using System.Transactions;
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using static ValtaTo.Utilities.Helper;
using ValtaTo.BusinessLayer.Utils;



namespace ValtaTo.BusinessLayer
{
    public class UserPreferencesBL
    {

        /// <summary>
        /// Stores a string preference for the user in userContext, keyed by the UserPreference enum
        /// value, and returns true when the data layer does not throw.
        /// </summary>
        public static bool SetUserPreferencex(int userid, UserPreference PreferenceName, string PreferenceValue,
            DTO_User userContext)
        {
            try
            {


                UserPreferencesDAL.SetUserPreference(userContext.Id, PreferenceName, PreferenceValue);
            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, userContext.FirstName + " " + userContext.LastName, "",
                    userContext.proxyMasterUserName != null ? userContext.proxyMasterUserName : "");
                throw;
            }

            return true;
        }

        /// <summary>
        /// Integer overload of the setter. It follows the same rules: the preference is stored for
        /// userContext.Id, and failures are logged and rethrown.
        /// </summary>
        public static bool SetUserPreferencex(int userid, UserPreference PreferenceName, int PreferenceValue,
            DTO_User userContext)
        {
            try
            {

                UserPreferencesDAL.SetUserPreference(userContext.Id, PreferenceName, PreferenceValue);
            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, userContext.FirstName + " " + userContext.LastName, "",
                    userContext.proxyMasterUserName != null ? userContext.proxyMasterUserName : "");
                throw;
            }

            return true;
        }

        /// <summary>
        /// Picks the read path from the lower-cased CLR type name. typeof(string) gives "string"
        /// and returns the raw stored value. typeof(int) gives "int32" and returns the value passed
        /// through Helper.ConvertToInt32. Any other type leaves the result null, so default(T) is
        /// returned.
        /// </summary>
        private static T GetUserPreference<T>(int userId, Type type, UserPreference preferenceName)
        {
            T _retVal = default(T);
            object _retobj = null;
            UserPreferencesDAL udal = new UserPreferencesDAL();

            switch (type.Name.ToLower())
            {
                case "string":
                    _retobj = UserPreferencesDAL.GetPreference(userId, preferenceName);

                    break;

                case "int32":
                case "int64":
                    _retobj = Helper.ConvertToInt32(UserPreferencesDAL.GetPreference(userId, preferenceName));
                    break;

                default:
                    _retobj = null;
                    break;
            }

            // The cast is skipped when nothing was read, so a missing preference comes back as
            // default(T), for example null for string or 0 for int.
            if (_retobj != null)
            {
                _retVal = (T)_retobj;
            }


            return _retVal;

        }

        public static String GetFavWorkspace(int userId)
        {
            return
                UserPreferencesDAL.GetPreference(userId,
                    ValtaTo.Utilities.Helper.UserPreference.UI_WORKSPACE_WORKSPACENAME);

        }

        /// <summary>
        /// Saves the email-notification switches as one unit. Either all four preferences are
        /// written, or, if any write throws before Complete, none of them are kept.
        /// </summary>
        public static Response_ChangeSettingsEmailNotifications ChangeSettingsEmailNotifications(DTO_UserPreference request, DTO_User userContext)
        {
            Response_ChangeSettingsEmailNotifications result = new Response_ChangeSettingsEmailNotifications();

            try
            {
                int userId = userContext.Id;

                if (result.Status.OperationCode == MessageStatus.StatusCode.Unauthorized)
                {
                    return result;
                }
                TransactionOptions tso = ValtaTo.BusinessLayer.Utils.CustomTransactionOptions
                    .CreateReadCommitedTransactionOptions();



                using (TransactionScope transactionScope = new TransactionScope(TransactionScopeOption.Required, tso))
                {
                    UserPreferencesDAL.SetUserPreference(userId, UserPreference.EMAIL_NOTIFICATION_OPTIONS_ON_OFF, request.EmailSummaryReport);
                    UserPreferencesDAL.SetUserPreference(userId, UserPreference.EMAIL_NOTIFICATION_OF_NEW_NOTES_TO_REVIEW_INVENTORY, request.EmailNewNotes);
                    // The dictionary-value and listener-activity notifications follow the request
                    // only for users allowed View_Listener_Queue. For everyone else, both are
                    // forced to "N" whatever the request says.
                    if (userContext.IsFeatureAllowed(HLOperation.View_Listener_Queue))
                    {
                        UserPreferencesDAL.SetUserPreference(userId, UserPreference.EMAIL_NOTIFICATION_OF_NEW_DICT_VALUES_ON_OFF, request.EmailNewDictValues);
                        UserPreferencesDAL.SetUserPreference(userId, UserPreference.EMAIL_NOTIFICATION_OF_LISTENER_ACTIVITY, request.EmailListenerActivity);
                    }
                    else
                    {
                        UserPreferencesDAL.SetUserPreference(userId, UserPreference.EMAIL_NOTIFICATION_OF_NEW_DICT_VALUES_ON_OFF, "N");
                        UserPreferencesDAL.SetUserPreference(userId, UserPreference.EMAIL_NOTIFICATION_OF_LISTENER_ACTIVITY, "N");
                    }

                    // Complete marks the writes for commit. They become durable when the scope is
                    // disposed at the end of the using block.
                    transactionScope.Complete();
                    result.Status.OperationStatus = MessageStatus.StatusType.Success;


                }

                // Reloaded after the scope has closed, so the context picks up the committed
                // values, including any forced "N" entries.
                userContext.userprefs = UserPreferencesDAL.GetUserPreferenceObject(userId);
                
            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, userContext.FirstName + " " + userContext.LastName, "",
                    userContext.proxyMasterUserName != null ? userContext.proxyMasterUserName : "");
                throw;
            }
            return result;
        }

        /// <summary>
        /// Returns null, rather than throwing, when loading fails. The exception is traced and
        /// passed to the error handler first.
        /// </summary>
        public static DTO_UserPreference GetUserPreferenceObject(int userid)
        {
            try
            {
                return UserPreferencesDAL.GetUserPreferenceObject(userid);
            }
            catch (Exception ex)
            {
                TracerHelper.Info("Exception in GetUserPreferenceObject: " + ex.Message, "Platform", "GetUserPreferenceObject");
                ErrorHandler.AppHandleError(ex, "Exception in GetUserPreferenceObject: ");
                return null;
            }

        }
    }
}
