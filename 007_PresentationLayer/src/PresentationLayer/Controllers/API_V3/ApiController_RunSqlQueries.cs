/*
 * Runs read-only SQL queries sent by users with CAN_AUDIT rights and returns their rows under
 * API/v3/RunSqlQueries/run. RunQuery walks each query in the request and rejects any that does not
 * start with select or that contains a write keyword, using two separate checks. The remaining
 * queries go to RunQueryBL.GetQuery together with the user. Results collect in QueryResult, keyed
 * by position among the queries that returned rows. The message field keeps only the last problem
 * seen, so a later query's message overwrites an earlier one.
 */
using ValtaTo.BusinessLayer;
using ValtaTo.DataTransferObjects;
using System.Collections.Generic;
using System.Linq;
using ValtaTo.PresentationLayer.ControllerHelpers;
using static ValtaTo.Utilities.Helper;
using Microsoft.AspNetCore.Mvc;
using PresentationLayer.APIDTOs;
using System;
using System.Text.RegularExpressions;

namespace ValtaTo.PresentationLayer.Controllers.API_V3
{
    [ApiController]
    [Microsoft.AspNetCore.Mvc.Route("api/v3/RunSqlQueries")]
    public class RunSqlQueriesController : ControllerBase
    {
        [HttpOptions]
        [Microsoft.AspNetCore.Mvc.Route("")]
        public IActionResult GetSqlQueriesOption()
        {
            OptionsHeaderProvider.addOptionHeadersToResponse(this.HttpContext);
            return new EmptyResult();
        }

        [HttpPost]
        [Microsoft.AspNetCore.Mvc.Route("run")]
        [RequiresAuthentication]
        [AuditThisAPICall]
        [RequiresAuthorizationFor(new HLOperation[] { HLOperation.CAN_AUDIT }, true)]
        public RunSqlQueriesApiDTO_RunSqlQuery RunQuery(RunSQLQueriesRequest SqlQuery)
        {
            var response = new RunSqlQueriesApiDTO_RunSqlQuery();
            // Counts only the queries whose rows were added and supplies their keys "0", "1" and
            // so on. Rejected, blank or empty queries do not advance it.
            int sqlQueryCount = 0;

            response.message = null;
            
       
            DTO_User loggedinuser = ControllerHelper.GetLoggedInUser(Request);
            if (SqlQuery.SqlRequest == null || SqlQuery.SqlRequest.Count == 0)
            {
                response.message = "Please enter valid query in the box.";
                return response;
            }
            else
            {
                foreach (var query in SqlQuery.SqlRequest)
                {
                    // Entries that are blank or only newlines fall to the else branch and set the
                    // generic invalid-query message.
                    if (SqlQuery.SqlRequest.Count != 0 && query.Replace("\n",string.Empty) != string.Empty)
                    {
                        int isSqlError = 0;
                        // Splitting is on single spaces only, so words[0] is everything before the
                        // first space. For " select 1", words[0] is empty and the select check
                        // below rejects the query.
                        string[] words = query.Split(' ');//splitting an query with space as delimiter to get unwanted Commands.
                        // The first check flags any word containing ';' or '(' that also contains
                        // a lowercase keyword, such as "drop(" or ";delete". It is case-sensitive.
                        for (int i = 0; i < words.Length; i++)
                            if (words[i].Contains(';') || words[i].Contains('('))
                            {
                                if (words[i].Contains(@"truncate") || words[i].Contains(@"update") || words[i].Contains(@"delete") || words[i].Contains(@"alter") || words[i].Contains(@"insert") || words[i].Contains(@"create") || words[i].Contains(@"drop"))
                                {
                                    isSqlError = 1;
                                }

                            }
                        // The second check first blanks out single-quoted literals and bracketed
                        // names, then looks for whole keywords in any case. "select * from t where
                        // a='drop'" passes, while "select 1; DROP table t" is rejected.
                        if (Regex.IsMatch(Regex.Replace(query, @"'[^']*'|\[[^\]]*\]", " "), @"\b(truncate|update|delete|alter|insert|create|drop)\b", RegexOptions.IgnoreCase))
                        {
                            isSqlError = 1;
                        }
                        
                        if (!words[0].ToLower().StartsWith("select") || isSqlError == 1)
                        {
                            response.message = "Only Select command can be used.Cannot use the following Commands : Update, Delete, Alter, Insert, Create, Drop, Truncate";
    
                        }
                        else
                        {
                            // QueryResult is created on the first accepted query, so it stays null
                            // when no query reaches the business layer.
                            response.QueryResult = response.QueryResult == null ? new Dictionary<string, List<Dictionary<string, object>>>() : response.QueryResult;
                            Dictionary<string, List<Dictionary<string, object>>> queryData = RunQueryBL.GetQuery(query, loggedinuser);
                            if (queryData == null)
                            {
                                response.message = "Please enter valid query in the box.";
                                // An invalid query throws away all earlier results. A later
                                // accepted query creates the dictionary again, but sqlQueryCount
                                // is not reset, so keys may then start above 0.
                                response.QueryResult = null;
                            }
                            else if (sqlQueryCount == 0 && queryData.Values.FirstOrDefault().Count == 0)
                            {
                                response.message = "No data found.";
                            }                 
                            else
                            {
                                // Only the first result set that GetQuery returns is kept for each
                                // query.
                                response.QueryResult.Add(sqlQueryCount.ToString(), queryData.Values.FirstOrDefault());
                                sqlQueryCount++;
                            }
                            
                        }

                    }
                    else
                    {
                        response.message = "Please enter valid query in the box.";
                    }
                }
                return response;
            }
        }

    }   
}
