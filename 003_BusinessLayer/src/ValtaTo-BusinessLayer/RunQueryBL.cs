using System;
using System.Collections.Generic;
using System.Linq;


using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using ValtaTo.CommonPlatform;

namespace ValtaTo.BusinessLayer
{
    public class RunQueryBL
    {
        public RunQueryBL()
        {

        }
        /// <summary>
        /// Gets the rows as a List of Dictionary with KeyValue entries for requested command.
        /// Limited rows to 10000 by default as this is only intended for retrieving Query for reports and audit purposes.
        /// </summary>
        /// <param name="command">The query string</param>
        /// <returns><see cref="Dictionary"/> with a <see cref="List"/> of <see cref="Dictionary"/> with KeyValue entries</returns>
        public static Dictionary<string, List<Dictionary<string, object>>> GetQuery(string command, DTO_User userContext)
        {
            string result = string.Format("SQL Query Executed: {0}", command);
            AuditBL.AddAudit(userContext, AuditType.DataManipulationQuery, result);
            try
            {
                // Runs the command text with no parameters. Every command is audited above, before
                // it runs, so failed ones are recorded too.
                Dictionary<string, List<Dictionary<string, object>>> unLimitedDictionary = Foundations.CommonPlatform.DataLayer.BaseDAL.rawQuery(command, new Dictionary<string, object>());

                Dictionary<string, List<Dictionary<string, object>>> resultDictionary = new Dictionary<string, List<Dictionary<string, object>>>();

                foreach (KeyValuePair<string, List<Dictionary<string, object>>> entry in unLimitedDictionary)
                {
                    // Caps each result set at 10000 rows, so for example 25000 rows come back as
                    // the first 10000.
                    resultDictionary[entry.Key] = entry.Value.Take(10000).ToList();
                }
                return resultDictionary;
            }
            catch (Exception)
            {
                // Every failure comes back as null, so callers must check for it.
                return null;
            }
        }
    }
}
