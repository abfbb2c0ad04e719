using System;
using System.Collections.Generic;
using System.Linq;
using Foundations.CommonPlatform.DataLayer;
using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.BusinessLayer
{
    /// <summary>
    /// Business parameters: named values that the targets of visual units take, kept by the users who manage them.
    /// </summary>
    public class BusinessParameterBL
    {
        public const string ERR_NOT_ADDED = "PARAMETER NOT ADDED";
        public const string ERR_NOT_EDITED = "UNABLE TO EDIT BUSINESS PARAMETER";
        public const string ERR_NOT_DELETED = "UNABLE TO DELETE BUSINESS PARAMETER";
        public const string ERR_NOT_SHOWN = "UNABLE TO SHOW BUSINESS PARAMETER";

        public static Dictionary<string, string> Validation_err_message_hints = new Dictionary<string, string>
        {
            { ERR_NOT_ADDED, "Please give the parameter a name and a value of its type." },
            { ERR_NOT_EDITED, "Please give the parameter a name and a value of its type." },
            { ERR_NOT_DELETED, "Please try again later." },
            { ERR_NOT_SHOWN, "Please try again later." }
        };

        public static void Initialize(string moreinfo, string defaultDatabase)
        {
            BusinessParameterDAL.Initialize();
        }

        public static List<DTO_BusinessParameter> GetBusinessParameters(DTO_User userContext)
        {
            return BusinessParameterDAL.GetBusinessParameters(userContext.Id);
        }

        /// <summary>
        /// The parameters that a user may use, of one data type (all when none is named).
        /// </summary>
        public static List<DTO_BusinessParameter> GetBusinessParametersList(string dataType, DTO_User userContext)
        {
            List<DTO_BusinessParameter> parameters = GetBusinessParameters(userContext);
            if (string.IsNullOrEmpty(dataType))
                return parameters;
            HLDataType wanted = EnumParse<HLDataType>(dataType);
            return parameters.Where(parameter => parameter.DataType == wanted).ToList();
        }

        public static List<DTO_BusinessParameter> GetBusinessParameter(string guid, DTO_User userContext)
        {
            return BusinessParameterDAL.GetBusinessParameterByGuid(guid);
        }

        public static DTO_BusinessParameter GetBusinessParameterById(float id)
        {
            return new BusinessParameterDAL().GetBusinessParameterById((int)id).FirstOrDefault();
        }

        public static string ConvertBPValue(DTO_BusinessParameter parameter)
        {
            return BusinessParameterDAL.ConvertBPValue(parameter);
        }

        /// <summary>
        /// Records a parameter; its guid, or null when it has no name or its value does not read as its type.
        /// </summary>
        public static string AddNewBusinessParameter(DTO_BusinessParameter parameter, DTO_User userContext)
        {
            if (!IsValid(parameter))
                return null;
            string guid = BusinessParameterDAL.AddBusinessParameter(parameter, userContext.Id);
            AuditBL.AddAudit(userContext, AuditType.Administration, "Business parameter '" + parameter.Name + "' added.");
            return guid;
        }

        /// <summary>
        /// Writes a parameter; its guid, or null when it is not valid or there is no such parameter.
        /// </summary>
        public static string EditBusinessParameter(DTO_BusinessParameter parameter, DTO_User userContext)
        {
            if (!IsValid(parameter) || BusinessParameterDAL.UpdateBusinessParameter(parameter, userContext.Id) == 0)
                return null;
            AuditBL.AddAudit(userContext, AuditType.Administration, "Business parameter '" + parameter.Name + "' changed.");
            return parameter.Guid;
        }

        /// <summary>
        /// Deletes a parameter unless a target uses it; null when there is no such parameter.
        /// </summary>
        public static DTO_DeleteBusinessParameter DeleteBusinessParameter(string guid, DTO_User userContext)
        {
            DTO_BusinessParameter parameter = BusinessParameterDAL.GetBusinessParameterByGuid(guid).FirstOrDefault();
            if (parameter == null)
                return null;
            var result = new DTO_DeleteBusinessParameter { referenced = parameter.UsedIn > 0 };
            if (!result.referenced)
            {
                result.deleted = BusinessParameterDAL.DeleteBusinessParameter(guid) > 0;
                AuditBL.AddAudit(userContext, AuditType.Administration, "Business parameter '" + parameter.Name + "' deleted.");
            }
            return result;
        }

        private static bool IsValid(DTO_BusinessParameter parameter)
        {
            return !string.IsNullOrWhiteSpace(parameter.Name) && !string.IsNullOrWhiteSpace(parameter.BPValue)
                && (ConvertBPValue(new DTO_BusinessParameter { BPValue = parameter.BPValue, DataType = parameter.DataType }) != "-1" || parameter.BPValue.Trim() == "-1");
        }
    }
}
