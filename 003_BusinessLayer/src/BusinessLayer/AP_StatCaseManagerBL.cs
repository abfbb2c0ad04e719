using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.Json;
using ValtaTo.BusinessLayer.RunVUBL;
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using static ValtaTo.Utilities.Helper;
using FoundationsRequest = ValtaTo.BusinessLayer.Utils.FoundationsRequest;
using FoundationsResponse = ValtaTo.BusinessLayer.Utils.FoundationsResponse;

namespace ValtaTo.BusinessLayer
{
    /// <summary>
    /// The active panel's stat cases: the stat portal form, the worklist, the case form's fields and lists, notes, and
    /// linking and merging cases.
    /// </summary>
    public class AP_StatCaseManagerBL : RunVisualUnitBase
    {
        public const string ERR_INVALID_CASE_ID = "Invalid Case ID";

        public static Dictionary<string, string> Validation_err_message_hints = new Dictionary<string, string>
        {
            { ERR_INVALID_CASE_ID, "Please give the id of an existing case." }
        };

        public static void Initialize(string mode)
        {
            AP_StatCaseManagerDAL.Initialize();
        }

        public static string GenerateCaseId()
        {
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// The stat portal's form for the visual unit; only for users allowed the stat portal.
        /// </summary>
        public static FoundationsResponse.RunActivePanel RunStatCase_Form(DTO_VisualUnit visualUnit, DTO_User userContext, FoundationsRequest.RunActivePanelWithId request)
        {
            if (!userContext.IsFeatureAllowed(HLOperation.STAT_PORTAL))
                throw new FoundationsException(HttpStatusCode.Forbidden, "STAT PORTAL NOT ALLOWED", "Please connect with Foundations Admin to get portal access.");
            return new FoundationsResponse.RunActivePanel
            {
                userContext = userContext,
                vuDetails = visualUnit,
                viewerType = VisualUnitViewerType.STAT_PORTAL,
                AllowStatPortal = true,
                pageNumber = request.pageNumber > 0 ? request.pageNumber : 1,
                pageSize = request.pageSize > 0 ? request.pageSize : 10
            };
        }

        /// <summary>
        /// The visual unit's actions section, on a workspace of the privacy lock and app given; empty without a visual unit.
        /// </summary>
        public static string GetActionsDisplaySection_ActivePanel(DTO_VisualUnit visualUnit, DTO_User userContext, VisualUnitViewerType viewerType, List<VisualUnitViewerType> availableChartTypes,
            int totalRows, DTO_ChartSwitch chartSwitch, string includeInEmail, PrivacyLock privacyLock, string appGuid)
        {
            if (visualUnit == null || userContext == null)
                return string.Empty;
            var dashBoard = new DTO_DashBoard { PrivacyLock = privacyLock, AppGUID = appGuid };
            return GetActionsDisplaySection(false, visualUnit, visualUnit.VisualUnitId, userContext, viewerType, availableChartTypes, totalRows, chartSwitch, includeInEmail, 0, dashBoard, 0, null, null, -1);
        }

        public static List<DTO_AP_StatCase> GetStatCaseList(DTO_AP_StatCase filter, DTO_User userContext)
        {
            return AP_StatCaseManagerDAL.GetStatCases(filter);
        }

        /// <summary>
        /// The case of the accession number; null when there is none.
        /// </summary>
        public static DTO_AP_StatCase GetStatCase(DTO_AP_StatCase filter, DTO_User userContext)
        {
            return string.IsNullOrEmpty(filter.accessionnumber) ? null : AP_StatCaseManagerDAL.GetStatCases(filter).FirstOrDefault();
        }

        /// <summary>
        /// Writes the case form's fields (the CaseId field names the case); the case's row id.
        /// </summary>
        public static int SaveCase(List<KeyValueItem> formData, DTO_User userContext)
        {
            string caseId = FieldText(formData, "CaseId");
            if (string.IsNullOrEmpty(caseId))
                throw new FoundationsException(HttpStatusCode.BadRequest, ERR_INVALID_CASE_ID, Validation_err_message_hints[ERR_INVALID_CASE_ID]);
            string symptoms = FieldText(formData, "Symptoms");
            return AP_StatCaseManagerDAL.SaveCase(caseId, FieldText(formData, "AccessionNumber"), ConvertToInt32(FieldText(formData, "State")),
                FieldInt(formData, "fk_ConsultService"), FieldInt(formData, "fk_FollowUp"), string.IsNullOrEmpty(symptoms) ? null : symptoms,
                JsonSerializer.Serialize(formData), userContext.Id);
        }

        private static string FieldText(List<KeyValueItem> formData, string key)
        {
            object value = formData.FirstOrDefault(item => string.Equals(item.key, key, StringComparison.OrdinalIgnoreCase))?.Value;
            if (value is JsonElement element)
                return element.ValueKind == JsonValueKind.String ? element.GetString() : element.ValueKind == JsonValueKind.Null ? null : element.GetRawText();
            return value is IEnumerable<int> list ? JsonSerializer.Serialize(list) : value?.ToString();
        }

        private static int FieldInt(List<KeyValueItem> formData, string key)
        {
            string text = FieldText(formData, key);
            return string.IsNullOrEmpty(text) ? -1 : ConvertToInt32(text);
        }

        /// <summary>
        /// The case form's fields as saved; empty when there is no such case.
        /// </summary>
        public static List<KeyValueItem> GetCaseDetails(string caseId)
        {
            string formData = AP_StatCaseManagerDAL.GetCaseData(caseId)?.Item1;
            return string.IsNullOrEmpty(formData) ? new List<KeyValueItem>() : JsonSerializer.Deserialize<List<KeyValueItem>>(formData);
        }

        public static List<int> GetCaseSymptoms(string caseId)
        {
            string symptoms = AP_StatCaseManagerDAL.GetCaseData(caseId)?.Item2;
            return string.IsNullOrEmpty(symptoms) ? new List<int>() : JsonSerializer.Deserialize<List<int>>(symptoms);
        }

        public static List<DTO_NTSPCaseNote> GetCaseNotes(string caseId, List<string> noteTypes)
        {
            return AP_StatCaseManagerDAL.GetCaseNotes(caseId, noteTypes);
        }

        /// <summary>
        /// The case and the cases linked to it, each with its notes of the types given.
        /// </summary>
        public static List<DTO_NTSPCase> GetProviderNotes(string caseId, List<string> noteTypes)
        {
            List<DTO_NTSPCase> cases = AP_StatCaseManagerDAL.GetCaseFamily(caseId);
            foreach (DTO_NTSPCase statCase in cases)
                statCase.ProviderCaseNotes = AP_StatCaseManagerDAL.GetCaseNotes(statCase.CaseId, noteTypes);
            return cases;
        }

        /// <summary>
        /// Writes a note of an existing case; the note with its id, or null when there is no such case.
        /// </summary>
        public static DTO_NTSPCaseNote SaveCaseNote(DTO_NTSPCaseNote note)
        {
            if (string.IsNullOrEmpty(note.CaseId) || !AP_StatCaseManagerDAL.CaseExists(note.CaseId))
                return null;
            note.Id = AP_StatCaseManagerDAL.AddCaseNote(note);
            return note;
        }

        /// <summary>
        /// Links the case to an existing parent case, or unlinks it when the parent is empty; whether the case was written.
        /// </summary>
        public static bool LinkCaseToParent(string caseId, string parentCaseId, DTO_User userContext)
        {
            if (!string.IsNullOrEmpty(parentCaseId) && !AP_StatCaseManagerDAL.CaseExists(parentCaseId))
                return false;
            return AP_StatCaseManagerDAL.SetParentCase(caseId, string.IsNullOrEmpty(parentCaseId) ? null : parentCaseId, userContext.Id) > 0;
        }

        /// <summary>
        /// Merges the source case into the target (both existing): its notes and linked cases go to the target.
        /// </summary>
        public static bool MergeCases(string sourceCaseId, string targetCaseId, DTO_User userContext)
        {
            if (!AP_StatCaseManagerDAL.CaseExists(sourceCaseId) || !AP_StatCaseManagerDAL.CaseExists(targetCaseId))
                return false;
            return AP_StatCaseManagerDAL.MergeCases(sourceCaseId, targetCaseId, userContext.Id) > 0;
        }

        /// <summary>
        /// The choices of each of the case form's lists.
        /// </summary>
        public static DTO_NTSPUI_ElementList GetNTSPUI_ElementList()
        {
            var lists = new DTO_NTSPUI_ElementList();
            ILookup<string, DTO_NTSPElement> elements = AP_StatCaseManagerDAL.GetElements();
            foreach (var property in typeof(DTO_NTSPUI_ElementList).GetProperties().Where(p => p.PropertyType == typeof(List<DTO_NTSPElement>)))
                property.SetValue(lists, elements[property.Name].ToList());
            return lists;
        }
    }
}
