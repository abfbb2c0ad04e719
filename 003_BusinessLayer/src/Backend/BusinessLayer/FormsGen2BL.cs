#pragma warning disable IDE1006 // Naming Styles
using Foundations.CommonPlatform.DataLayer;
using ValtaTo.CommonPlatform;
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Caching;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.BusinessLayer
{
    public class FormsGen2BL
    {
        protected static ConcurrentDictionary<String, String> form_statusCache = null;
        public static Dictionary<String, String> MultiselectTableList = null;
        public static List<DTO_FormsEngineForm> Forms = null;
        public static List<String> highlightPhrasesCache = null;
        public static List<String> doNotHighlightPhrasesCache = null;
        public static List<string> FormFileName = new List<string>();
        public static Dictionary<string, ResponseCheckboxAuditMessage> auditMessages = null;

        public static void Initialize(string moreinfo)
        {
            try
            {
                TracerHelper.Info("FormsGen2BL Initialize started.", TracerHelper.TracingArea.Platform, "Initialize");
                FormsGen2DAL.Initialize();
                if (form_statusCache == null)
                {
                    form_statusCache = new ConcurrentDictionary<String, String>();
                }

                if (MultiselectTableList == null)
                {
                    List<DTO_FormsEngineTable> multiSelectTables = GetList("z_dim_Form_multiselectFields", "FriendlyName", "ETLMatchValue");

                    MultiselectTableList = new Dictionary<string, string>();
                    foreach (var table in multiSelectTables)
                    {
                        MultiselectTableList.Add(Helper.ConvertToString(table.Value), Helper.ConvertToString(table.Value1));
                    }
                }

                if (Forms == null)
                {
                    Forms = GetForms();
                    GenerateFormDefinitions();
                }

                if (highlightPhrasesCache == null)
                {
                    highlightPhrasesCache = new List<string>();
                }

                if (doNotHighlightPhrasesCache == null)
                {
                    doNotHighlightPhrasesCache = new List<string>();
                }

                if (auditMessages == null)
                {
                    ResponseCheckboxAuditMessage auditMessage = new ResponseCheckboxAuditMessage();
                    //populate all audit messages in the cache
                    //IMPORTANT: If you modify these records manually, you will need to invalidate the cache
                    //to view the updated messages.
                    auditMessages = FormsGen2DAL.GetAuditMessages();
                }

            }
            catch (Exception e)
            {
                ErrorHandler.AppHandleError(e, "exception in FormsGen2BL Initialize: ", "", "");
                throw e;
            }
        }

        public static void FormsWidgetMasterBLInitialize()
        {
            FormsGen2DAL.FormsWidgetMasterDALInitialize();

            if (Forms == null)
            {
                Forms = GetForms();
                GenerateFormDefinitions();
            }
        }

        public static void RefreshHighlightCache()
        {
            if (highlightPhrasesCache != null && highlightPhrasesCache.Count > 0)
            {
                highlightPhrasesCache = new List<string>();
            }
            if (doNotHighlightPhrasesCache != null && doNotHighlightPhrasesCache.Count > 0)
            {
                doNotHighlightPhrasesCache = new List<string>();
            }
        }

        public static StoredProcResults GetFormOCV(JObject storedProcParams, DTO_User userContext)
        {
            return FormsGen2DAL.GetFormOCV(storedProcParams, userContext);
        }

        public static List<DTO_FormsEngineTable> GetList(string tableName, string selectColumn, string additionalSelColumn = "", string displayOrderColumn = "", string filter = "")
        {
            FormsGen2DAL tmp = new FormsGen2DAL();
            return tmp.GetList(tableName, selectColumn, additionalSelColumn, displayOrderColumn, filter);
        }

        public static List<DTO_FormsEngineForm> GetForms()
        {
            FormsGen2DAL tmp = new FormsGen2DAL();
            return tmp.GetForms();
        }

        public static string GetCurrentForms(String location)
        {
            StringBuilder html = new StringBuilder();

            try
            {
                if ((location.ToLower() == "db"))
                {
                    //Get Data from DB with structure Grid
                    FormsGen2DAL tmp = new FormsGen2DAL();
                    List<DTO_FormsEngineForm> Forms = tmp.GetForms();
                    Type type = typeof(DTO_FormsEngineForm);
                    PropertyInfo[] properties = type.GetProperties();
                    html.Append("<br>"
                                + "<table class=\"admin-table\" style=\"display: block; overflow-x: auto;\">");
                    html.Append("<thead><tr class=\"admin-row-header\">");
                    foreach (PropertyInfo property in properties)
                        html.Append("<th>" + property.Name + "</th>");
                    html.Append("</tr></thead>");
                    html.Append("<tbody>");
                    foreach (DTO_FormsEngineForm form in Forms)
                    {
                        html.Append("<tr>");
                        properties.Select(z => z.GetValue(form, null)).ToList().ForEach(y => { html.Append("<td>" + y + "</td>");});
                        html.Append("</tr>");
                    }
                    html.Append("</tbody>");
                    html.Append("</table>" + "<br>");

                }
                else if ((location.ToLower() == "server"))
                {
                    Array.ForEach(System.IO.Directory.GetFiles(FormSchemaFolder()), path => { html.AppendFormat(path + "<br>"); });
                }
            }
            catch (Exception ex)
            {
                html.AppendFormat("<br>Error: "+"<br>" + ex.ToString(), Environment.NewLine);
                TracerHelper.Info("FormsGen2 Error:  Failed exception: " + ex.ToString(), TracerHelper.TracingArea.Platform, "GetCurrentForms");

            }

            return html.ToString();
        }

        /// <summary>
        /// The folder of the form schema files, under the content root (made when missing).
        /// </summary>
        public static string FormSchemaFolder() =>
            Directory.CreateDirectory(Path.Combine(System.Web.HttpRuntime.AppDomainAppPath, "FormsEngine", "FormSchemaFiles")).FullName;

        public static string GenerateFormDefinitions()
        {
            StringBuilder processResult = new StringBuilder();
            try
            {
                FormsGen2DAL tmp = new FormsGen2DAL();
                List<DTO_FormsEngineForm> Forms = tmp.GetForms();

                // Delete the existing form files before regenerating them
                Array.ForEach(System.IO.Directory.GetFiles(FormSchemaFolder(), "*.js"), path => { processResult.AppendFormat("Deleted " + path + "<br>"); File.Delete(path); });

                TracerHelper.Info("FormsGen2 Trace: Total Forms to configure: " + (Forms.Count()).ToString(), TracerHelper.TracingArea.Platform, "GenerateFormDefinitions");
                processResult.AppendFormat("<br>" + "--------------------------------------------" + "<br>");
                processResult.AppendFormat("Total Forms to configure: " + (Forms.Count()).ToString() + "<br>");
                processResult.AppendFormat("--------------------------------------------" + "<br>");

                foreach (var form in Forms)
                {
                    try
                    {
                        TracerHelper.Info("FormsGen2 Trace: Building configuration for :" + form.FormName + " | Started", TracerHelper.TracingArea.Platform, "GenerateFormDefinitions");
                        processResult.AppendFormat("<br>" + "Building configuration for :" + form.FormName + " | Started " + "<br>");

                        string formTypeGeneratorString = string.Empty;

                        //new File content
                        formTypeGeneratorString += "var FormSchemaMetaData = ";

                        //Populate Fields
                        IList<DTO_FormsEngineWidget> widgets = FormsGen2DAL.getWidgets(form);

                        //[Form Validators]
                        string formValidatorsList = FormsGen2DAL.GetFormValidators(form);

                        //Populate SectionGroups
                        string sectionGroupsList = FormsGen2DAL.GetFormSectionGroups(form);

                        List<string> fieldConcat = new List<string>();

                        // Build IDs Object
                        foreach (var wid in widgets)
                        {
                            fieldConcat.Add(wid.id);
                        }

                        DTO_FormsEngineFormSchema formSchema = new DTO_FormsEngineFormSchema();
                        DTO_FormsEngineFormSection formSection = new DTO_FormsEngineFormSection();
                        DTO_FormsEngineFields formFields = new DTO_FormsEngineFields();
                        DTO_FormsEngineSectionGroupFields sectionGroupFields = new DTO_FormsEngineSectionGroupFields();

                        formFields.fields = string.Join(",", fieldConcat);
                        formSection.name = form.FormName;
                        formSection.instances.Add(formFields);
                        formSection.sectionGroups = "[{\"fields\":[" + sectionGroupsList + "]}]";
                        formSchema.feature = form.Description;
                        formSchema.name = form.FormName;
                        formSchema.titleBgColor = form.TitleBgColor;
                        formSchema.sections.Add(formSection);

                        formTypeGeneratorString += JsonConvert.SerializeObject(formSchema);
                        formTypeGeneratorString += Environment.NewLine;

                        //FormsValidator var
                        formTypeGeneratorString += "var FormValidators = [ " + formValidatorsList + " ]";
                        formTypeGeneratorString += Environment.NewLine;

                        //Form MetaData
                        formTypeGeneratorString += "var FormMetaData = ";
                        formTypeGeneratorString += Environment.NewLine;
                        formTypeGeneratorString += JsonConvert.SerializeObject(widgets).ToString();
                        formTypeGeneratorString += Environment.NewLine;

                        string outputHtml = $@"var schemataFormMap = {{ templateType: ""{form.Template}"", validatorMetaMap: {{""{form.Template}"": FormValidators}}, MetaDataMap: {{""{form.Template}"": FormMetaData}}, schemataMap: {{""{form.Template}"": {{ ""{form.FormName}"": FormSchemaMetaData }} }} }}";
                        formTypeGeneratorString += outputHtml;

                        // Save the file to the path
                        string formFilePath = Path.Combine(FormSchemaFolder(), form.FormName + ".js");
                        System.IO.File.WriteAllText(formFilePath, formTypeGeneratorString);

                        TracerHelper.Info("FormsGen2 Trace: File location: " + formFilePath, TracerHelper.TracingArea.Platform, "GenerateFormDefinitions");
                        processResult.AppendFormat("File location: " + formFilePath);
                        
                        TracerHelper.Info("FormsGen2 Trace: Configuration for :" + form.FormName + " | Success", TracerHelper.TracingArea.Platform, "GenerateFormDefinitions");
                        processResult.AppendFormat("<br>" + "Configuration for :" + form.FormName + " | Success", Environment.NewLine);
                        processResult.AppendFormat("<br>" + "--------------------------------------------");
                    }
                    catch (Exception e)
                    {
                        processResult.AppendFormat("<br>" + "Error: " + "<br>" + e.ToString(), Environment.NewLine);
                        ErrorHandler.SendCriticalEmail("FORM GENERATION FAILED: ", processResult.ToString());
                        TracerHelper.Info("FormsGen2 Error:  Failed exception: " + e.ToString(), TracerHelper.TracingArea.Platform, "GenerateFormDefinitions");
                    }
                }

                AppSettingBL.CheckAndUpdateAppSetting("FormsLastGeneratedTimeStamp", DateTime.Now.ToString("yyyyMMddHHmmss"));
            }
            catch (Exception e)
            {
                processResult.AppendFormat("<br>"+"Error: " + "<br>" + e.ToString(), Environment.NewLine);
                ErrorHandler.SendCriticalEmail("FORM GENERATION FAILED: ", processResult.ToString());
                TracerHelper.Info("FormsGen2 Error:  Failed exception: " + e.ToString(), TracerHelper.TracingArea.Platform, "GenerateFormDefinitions");
            }

            return processResult.ToString();
        }

        public static DTO_FormsEngineResponse_Status getReportStatus(DTO_FormsEngineFormStatus formData, DTO_FormsEngineForm formObject)
        {
            string primaryKey = MetaDataBL.getPrimaryKey(formObject.TableName);
            DTO_FormsEngineResponse_Status output = FormsGen2DAL.getReportStatus(formData, formObject, primaryKey);

            return output;
        }

        public static bool ToggleReadOnly(DTO_FormsEngineFormStatus formData, DTO_FormsEngineForm formObject)
        {
            string primaryKey = MetaDataBL.getPrimaryKey(formObject.TableName);
            return FormsGen2DAL.ToggleReadOnly(formData, formObject, primaryKey) > 0;
        }

        public static bool isReadOnly(DTO_FormsEngineFormStatus formData, string TableName)
        {
            string primaryKey = MetaDataBL.getPrimaryKey(TableName);
            return FormsGen2DAL.isReadOnly(formData, TableName, primaryKey);
        }

        public static bool updateWorkflowStatus(DTO_FormsEngineFormStatus formData, DTO_FormsEngineForm formObject)
        {
            if (!string.IsNullOrEmpty(formData.formStatusVal))
            {
                String auditMessage = String.Format("{0} has changed the status of the form {1} to {2}.", AuditBL.GetAuditStringForUser(formData.formUser), formData.dataObjectId, formData.formStatusVal);
                AuditBL.AddAudit(formData.formUser, AuditType.SavedFormFields, auditMessage);
            }

            var numOfRow = 0;
            var foreignKey = string.Empty;
            foreignKey = MetaDataBL.getFK_NamebyTableandRelatedTableName(formObject.WorkFlowTable, formObject.TableName);

            string primaryKey = MetaDataBL.getPrimaryKey(formObject.TableName);

            formData.formComment = formData.formComment.Replace("'", "''");

            if (formData.formStatus != "undefined" && formData.formStatus != String.Empty)
            {
                numOfRow = FormsGen2DAL.updateWorkflowStatus(formData, formObject, primaryKey, foreignKey);
            }

            return numOfRow > 0 ? true : false;
        }

        public static List<DTO_FormField> GetFormFields(DTO_FormsEngineForm formObject, DTO_User userContext)
        {
            List<DTO_FormField> formFields = new List<DTO_FormField>();
            List<DTO_SubFormField> formFieldValues = null;
            DTO_keyValues payLoad = new DTO_keyValues();
            payLoad.key = (int)DataMapperToolKey.FormsGetFormFields;
            payLoad.data = formObject;
            payLoad.action = Helper.DataMapperToolAction.Get.ToString();

            DTO_DataMapperBlob dataMapperBlob = new DTO_DataMapperBlob();
            dataMapperBlob.Value = AppDimensionBL.DataMapperAction(payLoad, userContext);

            Dictionary<string, List<DTO_FormField>> output = new Dictionary<string, List<DTO_FormField>>();

            try
            {
                string json = JsonConvert.SerializeObject(dataMapperBlob.Value);
                DTO_keyValues responseObj;
                using (TextReader reader = new StringReader(json))
                using (JsonTextReader jsonReader = new JsonTextReader(reader))
                {
                    var serializer = new JsonSerializer();
                    responseObj = serializer.Deserialize<DTO_keyValues>(jsonReader);
                }

                if (responseObj.data != null)
                {
                    // Get Sub Form Elements
                    formFieldValues = JsonConvert.DeserializeObject<List<DTO_SubFormField>>(JsonConvert.SerializeObject(responseObj.data));

                    // Map additional data along with the subform elements
                    foreach (var subElem in formFieldValues)
                    {
                        DTO_FormField ff = new DTO_FormField();
                        ff.FieldId = subElem.FieldId;
                        ff.FieldDatatype = subElem.FieldDataType;
                        ff.FieldName.Add(subElem.FieldName);
                        string[] fieldValues = subElem.FieldValue != null ? subElem.FieldValue.Split('|') : new string[] { };
                        foreach (string val in fieldValues)
                        {
                            ff.FieldValue.Add(val);
                        }

                        formFields.Add(ff);
                    }

                }
            }
            catch (Exception)
            {
                TracerHelper.Error("Error in GetForms JSON Parsing", TracerHelper.TracingArea.Platform, "GetFormFields");
            }
            return formFields;
        }

        public static void PostFormFields(DTO_FormsEnginePostFormObject formData, DTO_User user)
        {
            // FormsEngin Post data
            DTO_keyValues payLoad = new DTO_keyValues();
            if (formData.formName == "Send_Notification-618") payLoad.key = (int)DataMapperToolKey.FormsPostNotificationData;
            else payLoad.key = (int)DataMapperToolKey.FormsPostFormFieldValue;
            payLoad.data = formData;
            payLoad.action = Helper.DataMapperToolAction.Post.ToString();

            DTO_DataMapperBlob dataMapperBlob = new DTO_DataMapperBlob();
            int retryCount = 3;
            while (retryCount > 0)
            {
                try
                {
                    var transactionOptions = Utils.CustomTransactionOptions.CreateReadCommitedTransactionOptions();
                    using (var scope = new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Required, transactionOptions))
                    {
                        dataMapperBlob.Value = AppDimensionBL.DataMapperAction(payLoad, user);

                        scope.Complete();
                        break; // Break on success
                    }
                }
                catch (Exception ex) when (IsDeadlockException(ex))
                {
                    retryCount--;
                    if (retryCount == 0)
                    {
                        ErrorHandler.AppHandleError(ex, "FormsEngine: Saving Form Failed after retries for user: " + user.FullName + " for the form name: " + formData.formMetadata.FormName + " and form ID: " + formData.dataObjectId);
                        throw; // Throw after final retry fails
                    }
                    Thread.Sleep((4 - retryCount) * 100); // Back off before retrying
                }
                catch (Exception ex)
                {
                    ErrorHandler.AppHandleError(ex, "FormsEngine: Saving Form Failed for user: " + user.FullName + " for the form name: " + formData.formMetadata.FormName + " and form ID: " + formData.dataObjectId);
                    throw;
                }
            }

            // Fire and Forget for Auditing and Notification
            try
            {
                payLoad = new DTO_keyValues();
                if (formData.formName == "Send_Notification-618") payLoad.key = (int)DataMapperToolKey.FormsPostNotificationData;
                else payLoad.key = (int)DataMapperToolKey.FormsPostFormFieldValue;
                payLoad.data = formData;
                payLoad.action = Helper.DataMapperToolAction.PostForms.ToString();

                dataMapperBlob = new DTO_DataMapperBlob();

                Task.Run(() => AppDimensionBL.DataMapperAction(payLoad, user));
            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, "FormsEngine: Auditing Form Failed for user: " + user.FullName + " for the form name: " + formData.formMetadata.FormName + " and form ID: " + formData.dataObjectId);
                throw;
            }

            // Audit Trail
            String auditMessage = String.Format("{0} has saved data for report: {1}", AuditBL.GetAuditStringForUser(user), formData.formMetadata.FilterOn);
            AuditBL.AddAudit(user, AuditType.SavedFormFields, auditMessage);

        }

        private static bool IsDeadlockException(Exception ex)
        {
            return ex.Message.Contains("deadlocked") || (ex.InnerException != null && ex.InnerException.Message.Contains("deadlocked"));
        }

        public static void ClearFormFieldCache()
        {
            FormsGen2DAL.ClearFormFieldCache();
            Forms = GetForms();
        }
    }
}
