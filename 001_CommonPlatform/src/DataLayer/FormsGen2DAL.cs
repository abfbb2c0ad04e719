using System;
using System.Collections.Generic;
using System.Linq;
using Foundations.CommonPlatform.DataLayer;
using Newtonsoft.Json.Linq;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;

namespace ValtaTo.DataLayer
{
    /// <summary>
    /// The forms engine's forms (z_Form_Config), their widgets (z_Form_Widgets: id, section group, validator), the lists their
    /// fields offer, the checkbox audit messages (z_Form_CheckboxAuditMessages), and a form row's read-only flag and workflow
    /// status: the form table's IsReadOnly and status columns, with each change written to its workflow table.
    /// </summary>
    public class FormsGen2DAL : BaseDAL
    {
        private const string FormColumns = @"[FormConfigId], [Template], [TitleBgColor], [FormName], [TableName], [Description], [StatusTable_fk], [WorkFlowTable], [FilterOn],
                                             [FieldMapTable], [FieldAuditsTable], [SQLHelper], [EnableNavigationPopup], [IsGlobal], [IsSingleton]";

        public static void Initialize()
        {
            SchemaInitHelper.check_create_table("z_Form_Config", @"CREATE TABLE [z_Form_Config] (
                [FormConfigId] INT IDENTITY(1,1) PRIMARY KEY,
                [Template] NVARCHAR(128) NULL,
                [TitleBgColor] NVARCHAR(32) NULL,
                [FormName] NVARCHAR(256) NOT NULL,
                [TableName] NVARCHAR(256) NOT NULL,
                [Description] NVARCHAR(1024) NULL,
                [StatusTable_fk] NVARCHAR(256) NULL,
                [WorkFlowTable] NVARCHAR(256) NULL,
                [FilterOn] NVARCHAR(256) NULL,
                [FieldMapTable] NVARCHAR(256) NULL,
                [FieldAuditsTable] NVARCHAR(256) NULL,
                [SQLHelper] NVARCHAR(MAX) NULL,
                [AdditionalJsFiles] NVARCHAR(MAX) NULL,
                [EnableNavigationPopup] BIT NOT NULL DEFAULT (0),
                [IsGlobal] BIT NOT NULL DEFAULT (0),
                [IsSingleton] BIT NOT NULL DEFAULT (0))");
            SchemaInitHelper.check_create_table("z_dim_Form_multiselectFields", @"CREATE TABLE [z_dim_Form_multiselectFields] (
                [_key] INT IDENTITY(1,1) PRIMARY KEY,
                [FriendlyName] NVARCHAR(256) NOT NULL,
                [ETLMatchValue] NVARCHAR(256) NULL)");
            SchemaInitHelper.check_create_table("z_Form_CheckboxAuditMessages", @"CREATE TABLE [z_Form_CheckboxAuditMessages] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [FieldName] NVARCHAR(256) NOT NULL,
                [CheckedMessage] NVARCHAR(1024) NULL,
                [UncheckedMessage] NVARCHAR(1024) NULL)");
            FormsWidgetMasterDALInitialize();
        }

        public static void FormsWidgetMasterDALInitialize()
        {
            SchemaInitHelper.check_create_table("z_Form_Widgets", @"CREATE TABLE [z_Form_Widgets] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [FormConfigId] INT NOT NULL,
                [WidgetId] NVARCHAR(256) NOT NULL,
                [SectionGroup] BIT NOT NULL DEFAULT (0),
                [Validator] NVARCHAR(MAX) NULL,
                [DisplayOrder] INT NOT NULL DEFAULT (0))");
        }

        public List<DTO_FormsEngineForm> GetForms()
        {
            List<DTO_FormsEngineForm> forms = Query<DTO_FormsEngineForm>("SELECT " + FormColumns + " FROM [z_Form_Config] ORDER BY [FormName]");
            Dictionary<int, string> jsFiles = Query("SELECT [FormConfigId], [AdditionalJsFiles] FROM [z_Form_Config]").Tables[0].Rows.Cast<System.Data.DataRow>()
                .ToDictionary(row => Convert.ToInt32(row["FormConfigId"]), row => row["AdditionalJsFiles"] as string);
            forms.ForEach(form => form.AdditionalJsFiles = (jsFiles[form.FormConfigId] ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList());
            return forms;
        }

        /// <summary>
        /// A list's values (its key, a column, and a second one as Value1), filtered and ordered as asked.
        /// </summary>
        public List<DTO_FormsEngineTable> GetList(string tableName, string selectColumn, string additionalSelColumn = "", string displayOrderColumn = "", string filter = "")
        {
            return Query<DTO_FormsEngineTable>("SELECT [_key], [" + selectColumn + "] AS Value" + (string.IsNullOrEmpty(additionalSelColumn) ? "" : ", [" + additionalSelColumn + "] AS Value1")
                + " FROM [" + tableName + "]" + (string.IsNullOrEmpty(filter) ? "" : " WHERE " + filter)
                + (string.IsNullOrEmpty(displayOrderColumn) ? "" : " ORDER BY [" + displayOrderColumn + "]"));
        }

        public static Dictionary<string, ResponseCheckboxAuditMessage> GetAuditMessages()
        {
            return Query<ResponseCheckboxAuditMessage>("SELECT [FieldName], [CheckedMessage], [UncheckedMessage] FROM [z_Form_CheckboxAuditMessages]")
                .GroupBy(message => message.FieldName).ToDictionary(group => group.Key, group => group.First());
        }

        public static IList<DTO_FormsEngineWidget> getWidgets(DTO_FormsEngineForm form)
        {
            return Query<DTO_FormsEngineWidget>("SELECT [WidgetId] AS id FROM [z_Form_Widgets] WHERE [FormConfigId] = @formId ORDER BY [DisplayOrder], [Id]",
                new Dictionary<string, object> { { "formId", form.FormConfigId } });
        }

        /// <summary>
        /// The form's validators (JSON objects), comma separated.
        /// </summary>
        public static string GetFormValidators(DTO_FormsEngineForm form)
        {
            return string.Join(",", Query<string>("SELECT [Validator] FROM [z_Form_Widgets] WHERE [FormConfigId] = @formId AND [Validator] IS NOT NULL ORDER BY [DisplayOrder], [Id]",
                new Dictionary<string, object> { { "formId", form.FormConfigId } }));
        }

        /// <summary>
        /// The ids of the form's widgets that make its section group, quoted and comma separated.
        /// </summary>
        public static string GetFormSectionGroups(DTO_FormsEngineForm form)
        {
            return string.Join(",", Query<string>("SELECT [WidgetId] FROM [z_Form_Widgets] WHERE [FormConfigId] = @formId AND [SectionGroup] = 1 ORDER BY [DisplayOrder], [Id]",
                new Dictionary<string, object> { { "formId", form.FormConfigId } }).Select(id => "\"" + id + "\""));
        }

        /// <summary>
        /// Runs the procedure of the form's object viewer (the viewer named as the form) with the parameters given.
        /// </summary>
        public static StoredProcResults GetFormOCV(JObject storedProcParams, DTO_User userContext)
        {
            DTO_OCVSettings viewer = OCVSettingsDAL.GetOCVSettingFromId(OCVSettingsDAL.GetOCVSetting((string)storedProcParams["formName"]))
                ?? throw new FoundationsException("No object viewer for the form " + storedProcParams["formName"] + ".", "Please check your configuration.", false);
            return RunStoredProcedure(viewer.StoredProcedure, storedProcParams.Properties().ToDictionary(p => p.Name, p => (object)p.Value.ToString()));
        }

        public static bool isReadOnly(DTO_FormsEngineFormStatus formData, string tableName, string primaryKey)
        {
            return Query<bool?>("SELECT [IsReadOnly] FROM [" + tableName + "] WHERE [" + primaryKey + "] = @id",
                new Dictionary<string, object> { { "id", formData.dataObjectId } }).FirstOrDefault() ?? false;
        }

        /// <summary>
        /// Sets the row's read-only flag as the form data says; the rows written.
        /// </summary>
        public static int ToggleReadOnly(DTO_FormsEngineFormStatus formData, DTO_FormsEngineForm form, string primaryKey)
        {
            return Execute("UPDATE [" + form.TableName + "] SET [IsReadOnly] = @readOnly WHERE [" + primaryKey + "] = @id",
                new Dictionary<string, object> { { "readOnly", formData.isReadOnly }, { "id", formData.dataObjectId } });
        }

        /// <summary>
        /// Gives the row the status (the form table's status column), and writes the change with its comment (escaped by the caller)
        /// to the workflow table, or has the workflow procedure named do it; the rows written.
        /// </summary>
        public static int updateWorkflowStatus(DTO_FormsEngineFormStatus formData, DTO_FormsEngineForm form, string primaryKey, string foreignKey)
        {
            var parameters = new Dictionary<string, object> { { "id", formData.dataObjectId }, { "status", formData.formStatus }, { "statusValue", formData.formStatusVal },
                { "highlight", formData.commentHighLight }, { "userId", formData.formUser?.Id ?? -1 }, { "now", DateTime.Now } };
            string comment = "N'" + formData.formComment + "'";
            if (!string.IsNullOrEmpty(formData.workflowProcName))
                return Execute("EXEC [" + formData.workflowProcName + "] @id = @id, @status = @status, @comment = " + comment + ", @commentHighlight = @highlight, @userId = @userId", parameters);
            Execute("UPDATE [" + form.TableName + "] SET [" + form.StatusTable_fk + "] = @status WHERE [" + primaryKey + "] = @id", parameters);
            return Execute("INSERT INTO [" + form.WorkFlowTable + "] ([" + foreignKey + "], [Status], [StatusValue], [Comment], [CommentHighlight], [UpdatedById], [UpdatedOn]) VALUES (@id, @status, @statusValue, "
                + comment + ", @highlight, @userId, @now)", parameters);
        }

        /// <summary>
        /// The row's status, read-only flag and last change (from its workflow table, whose key to the row is named as the form table's).
        /// </summary>
        public static DTO_FormsEngineResponse_Status getReportStatus(DTO_FormsEngineFormStatus formData, DTO_FormsEngineForm form, string primaryKey)
        {
            var parameters = new Dictionary<string, object> { { "id", formData.dataObjectId } };
            DTO_FormsEngineResponse_Status status = Query<DTO_FormsEngineResponse_Status>("SELECT [" + form.StatusTable_fk + "] AS StatusId, [IsReadOnly] FROM [" + form.TableName
                + "] WHERE [" + primaryKey + "] = @id", parameters).FirstOrDefault() ?? new DTO_FormsEngineResponse_Status();
            var last = Query("SELECT TOP 1 w.[StatusValue], w.[UpdatedOn], u.[DisplayName] FROM [" + form.WorkFlowTable + "] w LEFT JOIN [Users] u ON u.[Id] = w.[UpdatedById] WHERE w.["
                + primaryKey + "] = @id ORDER BY w.[UpdatedOn] DESC", parameters).Tables[0].Rows;
            if (last.Count > 0)
            {
                status.ReportStatus = Helper.ConvertToString(last[0]["StatusValue"]);
                status.LastUpdatedOn = Helper.ConvertToString(last[0]["UpdatedOn"]);
                status.LastUpdatedBy = Helper.ConvertToString(last[0]["DisplayName"]);
            }
            return status;
        }

        /// <summary>
        /// The data layer keeps no forms of its own to drop: each read goes to the database.
        /// </summary>
        public static void ClearFormFieldCache()
        {
        }
    }
}
