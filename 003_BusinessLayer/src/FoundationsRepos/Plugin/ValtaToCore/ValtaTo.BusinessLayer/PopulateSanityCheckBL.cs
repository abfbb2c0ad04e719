/*
 * Runs a one-off background check of metadata definitions against the actual database schema and
 * emails the findings. Initialize starts SanityCheck on a task and returns at once. The check
 * waits for the critical bootstrap and loads the schema table list and metadata fields. It
 * collects missing tables, missing columns and drill-through types defined more than once as HTML
 * rows in one builder. Mail goes out only when something was found, to the developer address when
 * production telemetry is enabled, otherwise to the configured recipient.
 */
using ValtaTo.Utilities;
using System;
using Foundations.CommonPlatform.DataLayer;
using System.Text;
using System.Threading.Tasks;
using ValtaTo.DataTransferObjects;
using System.Linq;

namespace ValtaTo.BusinessLayer
{
    public class PopulateSanityCheckBL
    {
        public static void Initialize(string defaultDatabase)
        {
            // The task is not awaited; SanityCheck catches its own exceptions, so failures reach
            // only the trace and error logs.
            var createEmailThread = Task.Factory.StartNew(() =>
            {
                SanityCheck(defaultDatabase);
            });
        }

        /// <summary>
        /// The work runs synchronously on the task's thread, and the task it returns has already
        /// completed.
        /// </summary>
        static Task SanityCheck(string defaultDatabase)
        {
            AppSettingBL.WaitForCriticalBootStrap();
            var builder = new StringBuilder();
            try
            {
                TracerHelper.Info("SanityCheck email thread started.", "Platform", "SanityCheck");
                var builderTablenames = new StringBuilder();
                var builderColumnnames = new StringBuilder();
                // With an empty schema list the table and column checks are skipped, and only the
                // drill-through check runs.
                var allTablenames = ValtaTo.DataLayer.SchemaInitDAL.SanityCheck();
                if (allTablenames.Count > 0)
                {
                    // Fields are sorted and made distinct by table and column pair, so duplicate
                    // metadata rows are checked once.
                    var myMetadataFields = Foundations.CommonPlatform.DataLayer.MetaDataDAL.GetMetaDataFields().OrderBy(m => m.ColumnName).ThenBy(m => m.TableName).DistinctBy(m => new { m.TableName, m.ColumnName }).ToList();
                    if (myMetadataFields.Count > 0)
                    {
                        myMetadataFields.ForEach(x =>
                            {
                                // Names are trimmed in place on the loaded field objects before
                                // any comparison.
                                x.ColumnName = x.ColumnName.TrimStart().TrimEnd();
                                x.TableName = x.TableName.TrimStart().TrimEnd();
                                // The schema name is compared with the lowercased metadata name,
                                // so only schema entries already stored in lowercase match.
                                var isPresent = allTablenames.Any(t => t.TableName == x.TableName.ToLower());
                                // Computed pseudo tables are never reported as missing, and the
                                // Contains test on the builder keeps the same table row from being
                                // added twice.
                                if (!isPresent && !x.TableName.ToLower().Equals("computed") && !x.TableName.ToLower().Equals("bpcomputed") && !x.TableName.ToLower().Equals("singlevaluereport") && !builderTablenames.ToString().Contains("<tr><td>" + x.TableName + "</td><td></td></tr>"))
                                {
                                    builderTablenames.Append("<tr><td>" + x.TableName + "</td><td></td></tr>");
                                }

                                // Bracketed expressions are reduced to their inner name:
                                // "SUM(Amount)" splits into "SUM", "Amount", "" and keeps
                                // "Amount"; "MAX([Col])" becomes "[Col]" and then "Col".
                                if (x.ColumnName.Contains("(") || x.ColumnName.Contains("["))//split and take the part inside the brackets
                                {
                                    if (x.ColumnName.Contains("("))
                                    {
                                        x.ColumnName = x.ColumnName.Split(new char[] {'(', ')' })[1];
                                    }
                                    if (x.ColumnName.Contains("["))
                                    {
                                        x.ColumnName = x.ColumnName.Split(new char[] { '[', ']' })[1];
                                    }
                                }
                                
                                // Columns are checked only for tables present in a database other
                                // than MetaDataPaletteConfiguration. The lookup uses the database
                                // of the first schema entry for that table, and missing tables get
                                // no column rows because they were reported above.
                                if (allTablenames.Any(t => t.TableName == x.TableName.ToLower() && !t.DatabaseName.Equals("MetaDataPaletteConfiguration",StringComparison.OrdinalIgnoreCase)) && !SchemaInitHelper.check_column_exist(x.TableName, x.ColumnName, allTablenames.FirstOrDefault(t => t.TableName == x.TableName.ToLower()).DatabaseName))
                                {
                                        builderColumnnames.Append("<tr><td>" + x.TableName + "</td><td>" + x.ColumnName + "</td></tr>");
                                }
                            }
                        );
                    }

                    // Section headers are added only when their section has rows.
                    if (builderTablenames.Length > 0)
                    {
                        builder.Append("<tr><td><b>--Following tables are missing--</b></td></tr>");
                        builder.Append(builderTablenames);
                    }
                    if (builderColumnnames.Length > 0)
                    {
                        builder.Append("<tr><td><b>--Following Columns in the table are missing--</b></td></tr>");
                        builder.Append("<tr><td>TableName</td><td>ColumnName</td></tr>");
                        builder.Append(builderColumnnames);
                    }
                }

                var allMds = MetadataDrillThruBL.GetAllMds(false);
                if (allMds != null)
                {
                    // Groups the drill-through definitions by type and keeps the keys of types
                    // that occur more than once.
                    var related = from c in allMds
                                  group c by c.DrillThruType into grp
                                  where grp.Count() > 1
                                  select grp.Key;
                    if (related.Count() > 0)
                    {
                        builder.Append("<tr><td><b>--Following DrillThruTypes have more than one default Drillthrus configured--</b></td></tr>");
                        foreach (string drillThru in related)
                        {
                            builder.Append(drillThru);
                        }
                    }
                }

                // An empty builder means nothing was found, so no email is sent.
                if (builder.Length > 0)
                {
                    string sendDevEmail = string.Empty;
                    if (ValtaTo.Utilities.Helper.ConvertToBool(ValtaTo.Utilities.Helper.GetNodeConfigurationAppSetting(ValtaTo.Utilities.Helper.AppSetting.EnableHLProdTelemetry)))
                    {
                        sendDevEmail = ValtaTo.Utilities.Helper.GetNodeConfigurationAppSetting(ValtaTo.Utilities.Helper.AppSetting.DevEmail);
                    }
                    else
                    {
                        sendDevEmail = ValtaTo.Utilities.Helper.GetNodeConfigurationAppSetting(ValtaTo.Utilities.Helper.AppSetting.ToEmailAddress);
                    }

                    // If the chosen address setting is empty, nothing is sent and no error is
                    // raised.
                    if (!string.IsNullOrEmpty(sendDevEmail))
                    {
                        EmailNotificationBL.SendNotifications("Foundations - Sanity Check for AppCustomerGuid: " + Helper.GetNodeConfigurationAppSetting("AppCustomerGuid"), defaultDatabase, builder, sendDevEmail, "SanityCheck", null, null);
                        TracerHelper.Info("SanityCheck email sent.", "Platform", "SanityCheck");
                    }
                }
            }
            catch (Exception ex)
            {
                TracerHelper.Info("SanityCheck email failed to send.", "Platform", "SanityCheck");
                ErrorHandler.AppHandleError(ex, "exception in SanityCheck Task: ", "", "");
            }
            // The result is always "sent", whether or not an email went out or an exception was
            // caught.
            return Task.FromResult("sent");
        }
    }
}
