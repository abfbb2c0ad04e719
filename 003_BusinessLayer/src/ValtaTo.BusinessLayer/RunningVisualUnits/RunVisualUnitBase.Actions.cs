/*
 * Builds the HTML action bar for one report on a workspace and returns it as a single string. The
 * one static helper writes two lists. Inline large-screen links (Edit, Delete, Copy, Detach,
 * Refresh, snapshots, View) go into a side builder, which is spliced into the main output after
 * the loading indicator. An Actions dropdown with small-screen versions of the same actions goes
 * into the main builder. Each action is emitted either as a live link or as a greyed, not-allowed
 * item whose tooltip gives the reason. The choice depends on the dashboard and report privacy
 * locks, the report's AppGUID, the user's feature rights and super-administrator status. Reports
 * with no X or Y axis are treated as summary grids and get no inline links.
 */
#region imported namespaces

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Data;

using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;

using static ValtaTo.Utilities.Helper;
#endregion

namespace ValtaTo.BusinessLayer.RunVUBL
{
    public partial class RunVisualUnitBase
    {
        #region Helper Methods
        /// <summary>
        /// Returns the finished markup and does not write it anywhere itself. isError suppresses
        /// "Assign view as default" and the export and chart-image items. viewerType and totalRows
        /// decide whether export items appear and whether they are enabled. includeInEmail marks
        /// the selected email frequency. dtoVisualUnit, dashboard, userContext and
        /// availableChartTypes must be non-null because later steps dereference them directly.
        /// </summary>
        protected static string GetActionsDisplaySection(bool isError, DTO_VisualUnit dtoVisualUnit, int visualUnitId, DTO_User userContext, VisualUnitViewerType viewerType, List<VisualUnitViewerType> availableChartTypes, int totalRows, DTO_ChartSwitch chartSwitch, string includeInEmail, int dashboard_lastupdateuserid, DTO_DashBoard dashboard, int snapshotCount, DTO_ChartSettings chartSettings, DTO_TableSettings tableSettings, int dashBoardId, bool is3DView = false, bool isColLimitReached = false)
        {
            // sb holds the final output: the outer action list, the loading indicator, the merged
            // inline links and the Actions dropdown.
            StringBuilder sb = new StringBuilder();
            // popupSection collects the inline large-screen links and stays empty for a summary
            // grid. It is appended to sb only after the loading item, so those links render after
            // the indicator.
            StringBuilder popupSection = new StringBuilder();
            bool isSummaryGrid = false;
            if (dtoVisualUnit != null)
            {
                // A report with no X-axis and no Y-axis entries counts as a summary grid, which
                // skips inline links, snapshots, the View menu, export and chart-image items. For
                // example, counts 0 and 0 give true, and 0 and 2 give false.
                if (dtoVisualUnit.XAxisList.Count == 0 && dtoVisualUnit.YAxisList.Count == 0)
                {
                    isSummaryGrid = true;
                }
            }
            // Outer list that every item below is placed into; the final appends before return
            // close it.
            sb.Append("<ul class='dashboard-vu-action-list'>");

            // should be edit property to be enabled.
            bool isPalette = (dtoVisualUnit.MeasureList?.Any(detail => detail?.MetaData != null && detail.MetaData.DisplayInPalette) ?? false) || (dtoVisualUnit.FilterableList?.Any(detail => detail?.MetaData != null && detail.MetaData.DisplayInPalette) ?? false);

            // Inline links are built in a fixed order (Edit, Delete, Copy, Detach, Refresh)
            // separated by bullet dividers. The dropdown below repeats the same rules for small
            // screens, so a change to one set of conditions normally has to be made in both
            // places.
            if (!isSummaryGrid)
            {

                // Edit can be live only when the dashboard has no privacy lock. Any lock gives a
                // disabled item with an access tooltip, whatever the user's rights.
                if (dashboard.PrivacyLock == PrivacyLock.None)
                {
                    // The palette test must pass together with the view-dashboard right, unless
                    // the user is a super administrator, who gets Edit on any unlocked dashboard.
                    // The palette test is true when any measure or filterable field has metadata
                    // with DisplayInPalette set; null lists and null entries count as no match.
                    if ((isPalette == true && userContext.IsFeatureAllowed(Helper.HLOperation.ReportCreation_ViewDashboard)) || userContext.UserTypeNum.Equals(UserType.SuperAdministrator))
                    {
                        // The live inline Edit anchor has no onclick handler, only the edit_link_
                        // id and link_edit_vu class. The dropdown Edit item, by contrast, calls
                        // showVisualUnitParams directly. The second format argument fills the
                        // tooltip text.
                        popupSection.AppendFormat("<li title=\"Edit {1} parameters.\" class='dashboard-vu-action-item'><a id='edit_link_{0}'href='javascript:void(0);' class='large-screen-link medium popup-menu-link-vu-actions link_edit_vu'>Edit</a></li>", visualUnitId, "report");
                    }
                    else
                    {
                        // The dashboard is unlocked but the user fails both the palette-plus-right
                        // test and the super-administrator test, so the item is rendered disabled
                        // with a privilege tooltip.
                        popupSection.AppendFormat("<li title=\"Security privilege is not assigned for this action.\" style='cursor:not-allowed' class='dashboard-vu-action-item'><a id='edit_link_{0}'href='javascript:void(0);' class='large-screen-link ui-state-disabled medium popup-menu-link-vu-actions'>Edit</a></li>", visualUnitId, "report");
                    }

                }
                else
                {
                    popupSection.AppendFormat("<li title=\"User does not have access to edit report.\" style='cursor:not-allowed'  class='dashboard-vu-action-item'><a id='edit_link_{0}'href='javascript:void(0);' class='large-screen-link ui-state-disabled medium popup-menu-link-vu-actions'>Edit</a></li>", visualUnitId);
                }

                popupSection.Append("<span class='dashboard-menu-divider large-screen-link'>&bull;</span>");
                // A report with a non-empty AppGUID can never be deleted from this bar, whatever
                // the locks or rights. This check runs before any lock test.
                if (!IsNullOrEmpty(dtoVisualUnit.AppGUID))
                {
                    popupSection.AppendFormat("<li title=\"Cannot delete software restricted report \" style='cursor:not-allowed' class='dashboard-vu-action-item'><a id='delete_link_{0}' href='javascript:void(0);' class='large-screen-link ui-state-disabled medium popup-menu-link-vu-actions'>Delete</a></li>", visualUnitId);
                }
                else
                {
                    // Delete needs both the dashboard and the report unlocked. Unlike Edit and
                    // Copy, it gives super administrators no bypass: the delete-unit right is
                    // required in every case.
                    if (dashboard.PrivacyLock == PrivacyLock.None && dtoVisualUnit.PrivacyLock == PrivacyLock.None)
                    {
                        if (userContext.IsFeatureAllowed(Helper.HLOperation.ReportCreation_DeleteUnit))
                        {
                            // A report still referenced as a single-value measure by another
                            // report is shown disabled, even when every other rule would allow
                            // deletion.
                            if (VisualUnitBL.IsVUExistAsSingleValueReport(visualUnitId))
                            {
                                popupSection.AppendFormat("<li title=\"Report cannot be deleted as it is used as a Single Value Report Measure in other report.\" class=\"dashboard-vu-action-item\" style='cursor:not-allowed'><a id='delete_link_{0}' href='javascript:void(0);' class='large-screen-link ui-state-disabled medium popup-menu-link-vu-actions'>Delete</a></li>", visualUnitId);
                            }
                            else
                            {
                                // Only the live Delete uses the button_vu_params_delete_ id; every
                                // disabled variant keeps delete_link_ instead.
                                popupSection.AppendFormat("<li class='dashboard-vu-action-item link_delete_vu'><a id=\"button_vu_params_delete_{0}\" href='javascript:void(0);' class='large-screen-link medium popup-menu-link-vu-actions'>Delete</a></li>", visualUnitId);
                            }
                        }
                        else
                        {
                            popupSection.AppendFormat("<li title=\"Security privilege is not assigned for this action.\" class=\"dashboard-vu-action-item\" style='cursor:not-allowed'><a id='delete_link_{0}' href='javascript:void(0);' class='large-screen-link ui-state-disabled medium popup-menu-link-vu-actions'>Delete</a></li>", visualUnitId);
                        }
                    }
                    else
                    {
                        popupSection.AppendFormat("<li title=\"User does not have access to delete report.\" class=\"dashboard-vu-action-item\" style='cursor:not-allowed' ><a id='delete_link_{0}' href='javascript:void(0);' class='large-screen-link ui-state-disabled medium popup-menu-link-vu-actions'>Delete</a></li>", visualUnitId);
                    }

                }


                popupSection.Append("<span class='dashboard-menu-divider large-screen-link'>&bull;</span>");
                // Copy rules differ by sharing. When the workspace is reported as shared with
                // another admin and a non-creator, any dashboard lock other than Create or Modify
                // is tolerated. The else branch below instead requires the dashboard to be fully
                // unlocked. In both cases the report itself must carry no lock.
                if (isWorkspaceSharedWithAnotherAdminAndNonCreatorUser(dtoVisualUnit, userContext))
                {
                    if (dashboard.PrivacyLock != PrivacyLock.Create && dashboard.PrivacyLock != PrivacyLock.Modify && dtoVisualUnit.PrivacyLock == PrivacyLock.None)
                    {
                        // Same palette-plus-right or super-administrator test as Edit, but
                        // checking the perform-action right instead of view-dashboard.
                        if ((isPalette == true && userContext.IsFeatureAllowed(Helper.HLOperation.ReportCreation_PerformAction)) || userContext.UserTypeNum.Equals(UserType.SuperAdministrator))
                        {
                            popupSection.AppendFormat("<li class='dashboard-vu-action-item link_copy_vu'><a id='copy_link_{0}'href='javascript:void(0);' class='large-screen-link medium popup-menu-link-vu-actions'>Copy</a></li>", visualUnitId);
                        }
                        else
                        {
                            popupSection.AppendFormat("<li title=\"Security privilege is not assigned for this action.\" style='cursor:not-allowed' class='dashboard-vu-action-item'><a id='copy_link_{0}' href='javascript:void(0);' class='large-screen-link ui-state-disabled medium popup-menu-link-vu-actions'>Copy</a></li>", visualUnitId);
                        }
                    }
                    else
                    {
                        popupSection.AppendFormat("<li title=\"User does not have access to copy report.\" style='cursor:not-allowed' class='dashboard-vu-action-item'><a id='copy_link_{0}' href='javascript:void(0);' class='large-screen-link ui-state-disabled medium popup-menu-link-vu-actions'>Copy</a></li>", visualUnitId);
                    }

                }
                else
                {

                    // Workspace not shared in that way: the dashboard and the report must both
                    // carry no lock before any rights are considered.
                    if (dashboard.PrivacyLock == PrivacyLock.None && dtoVisualUnit.PrivacyLock == PrivacyLock.None)
                    {
                        if ((isPalette == true && userContext.IsFeatureAllowed(Helper.HLOperation.ReportCreation_PerformAction)) || userContext.UserTypeNum.Equals(UserType.SuperAdministrator))
                        {
                            popupSection.AppendFormat("<li class='dashboard-vu-action-item link_copy_vu' ><a id='copy_link_{0}'href='javascript:void(0);' class='large-screen-link medium popup-menu-link-vu-actions'>Copy</a></li>", visualUnitId);
                        }
                        else
                        {
                            popupSection.AppendFormat("<li title=\"Security privilege is not assigned for this action.\" style='cursor:not-allowed' class='dashboard-vu-action-item'><a id='copy_link_{0}' href='javascript:void(0);' class='large-screen-link ui-state-disabled medium popup-menu-link-vu-actions'>Copy</a></li>", visualUnitId);
                        }
                    }
                    else
                    {
                        popupSection.AppendFormat("<li title=\"User does not have access to copy report.\" style='cursor:not-allowed' class='dashboard-vu-action-item'><a id='copy_link_{0}' href='javascript:void(0);' class='large-screen-link ui-state-disabled medium popup-menu-link-vu-actions'>Copy</a></li>", visualUnitId);
                    }

                }

                popupSection.Append("<span class='dashboard-menu-divider large-screen-link'>&bull;</span>");

                // Detach compares lock values numerically, so any dashboard lock whose enum value
                // is below Modify permits it. Modify and every value above it give a disabled
                // item.
                if ((int)dashboard.PrivacyLock < (int)PrivacyLock.Modify)
                {
                    // A report with an AppGUID on a dashboard without one can be detached with no
                    // feature-right check. If both carry an AppGUID, the item is disabled with a
                    // software-restricted tooltip.
                    if (IsNullOrEmpty(dashboard.AppGUID) && !IsNullOrEmpty(dtoVisualUnit.AppGUID))
                    {
                        popupSection.AppendFormat("<li class='dashboard-vu-action-item link_detatch_vu '><a id='detach_link_{0}'href='javascript:void(0);' class='large-screen-link medium popup-menu-link-vu-actions'>Detach</a></li>", visualUnitId);
                    }
                    else if ((!IsNullOrEmpty(dashboard.AppGUID) && !IsNullOrEmpty(dtoVisualUnit.AppGUID)))
                    {
                        popupSection.AppendFormat("<li  title=\"Cannot detach software restricted report \" style='cursor:not-allowed' class='dashboard-vu-action-item'><a id='detach_link_{0}'href='javascript:void(0);' class='large-screen-link ui-state-disabled medium popup-menu-link-vu-actions'>Detach</a></li>", visualUnitId);
                    }
                    else if ((int)dashboard.PrivacyLock < (int)PrivacyLock.Modify)
                    {
                        // Reached when the report has no AppGUID. The link/delink right decides
                        // here: with it the live link is added; without it no Detach item is
                        // emitted at all, not even a disabled one.
                        if (userContext.IsFeatureAllowed(Helper.HLOperation.ReportCreation_LinkDelinkUnitFromWorkspace) && (int)dashboard.PrivacyLock < (int)PrivacyLock.Modify)
                        {
                            popupSection.AppendFormat("<li class='dashboard-vu-action-item link_detatch_vu '><a id='detach_link_{0}'href='javascript:void(0);' class='large-screen-link medium popup-menu-link-vu-actions'>Detach</a></li>", visualUnitId);
                        }
                    }
                    else
                    {
                        popupSection.AppendFormat("<li  title=\"Security privilege is not assigned for this action.\" style='cursor:not-allowed' class='dashboard-vu-action-item'><a id='detach_link_{0}'href='javascript:void(0);' class='large-screen-link ui-state-disabled medium popup-menu-link-vu-actions'>Detach</a></li>", visualUnitId);
                    }
                }
                else
                {
                    popupSection.AppendFormat("<li title=\"Security privilege is not assigned for this action.\" style='cursor:not-allowed' class='dashboard-vu-action-item'><a id='detach_link_{0}'href='javascript:void(0);' class='large-screen-link ui-state-disabled medium popup-menu-link-vu-actions'>Detach</a></li>", visualUnitId);
                }

                popupSection.Append("<span class='dashboard-menu-divider large-screen-link'>&bull;</span>");
                // Refresh is always emitted for non-summary reports, with no lock or rights check.
                popupSection.AppendFormat("<li class='dashboard-vu-action-item link_refresh_vu_new'><a id='refresh_link_{0}' href='javascript:void(0);' class='large-screen-link medium popup-menu-link-vu-actions'>Refresh</a></li>", visualUnitId);
                popupSection.Append("<span class='dashboard-menu-divider large-screen-link'>&bull;</span>");
            }
            // Loading
            sb.AppendFormat("<li class='dashboard-vu-action-item'><span id='vu_header_loading_{0}' class='padding-right-large hide'><span class='ajax-loading-box'><span class='ajax-loading-image'>{1}</span></span></span></li>", visualUnitId, isSummaryGrid ? "&nbsp;" : "Loading...");

            // condition is used for summary grid;
            if (!isSummaryGrid)
            {
                // View Snapshots
                if (HelperBL.IsSnapshotEnabled() && userContext.IsFeatureAllowed(Helper.HLOperation.Reportcreation_ViewSnapshot))
                {
                    // The snapshot link appears only when snapshots are enabled and the user has
                    // the view-snapshot right.
                    popupSection.Append("<li class='dashboard-vu-action-item'>");
                    // The label pluralises on the count: 0 gives "0 Snapshot", 1 gives "1
                    // Snapshot", 3 gives "3 Snapshots". visualUnitId fills both the id and the
                    // showVisualUnitSnapshots argument.
                    popupSection.AppendFormat("<a id='link_snapshots_{0}' href=\"javascript:void(0);\" class='popup-menu-link-vu-actions' onclick=\"javascript:valtaToWorkspaceVU.showVisualUnitSnapshots({1}); return false;\" title='View Snapshots'><span class='name medium'>{2} {3}</span></a>", visualUnitId, visualUnitId, snapshotCount, snapshotCount <= 1 ? "Snapshot" : "Snapshots");
                    popupSection.Append("</li>");

                    // The divider after the snapshot link is wrapped in its own list item, unlike
                    // the bare dividers between the earlier inline links.
                    popupSection.Append("<li class='dashboard-vu-action-item'>");
                    popupSection.Append("<span class='dashboard-menu-divider'>&bull;</span>");
                    popupSection.Append("</li>");


                }

                // View Options
                if (availableChartTypes.Count > 0)
                {
                    // With at least one chart type available, the View trigger may gain a hidden
                    // Switch entry.
                    bool isViewActionEnabled = false;

                    popupSection.Append("<li class='dashboard-vu-action-item'>");
                    popupSection.AppendFormat("<a id='link_dashboard_vu_chart_actions_{0}' href=\"javascript:void(0);\" class='popup-menu-link-vu-actions'><span class='name medium'>View</span><span class='image smaller'>&#9660;</span></a>", visualUnitId);
                    // Switch content is generated only when IsChartSwitchAllowed accepts this
                    // report and viewer type. It goes into a hidden wrapper keyed by visualUnitId,
                    // with false passed as the first argument to GetChartSwitchContent.
                    if(IsChartSwitchAllowed(dtoVisualUnit, viewerType))
                    {
                        popupSection.AppendFormat("<li id='link_dashboard_vu_switch_{0}' class='divider hide'><span class='menu-item-icon menu-item-icon-left'></span><span class='menu-item-label'><span class='name medium'>Switch</span>", visualUnitId);
                        popupSection.AppendFormat("<div id='dashboard_vu_switch_wrapper_{0}' class='hide'>", visualUnitId);
                        popupSection.Append(GetChartSwitchContent(false, dtoVisualUnit, visualUnitId, chartSwitch, viewerType));
                        popupSection.Append("</div>");
                        popupSection.Append("</li>");
                        isViewActionEnabled = true;
                    }
                    popupSection.Append("</li>");
                }
                else
                {
                    // With no chart types available, the View trigger is still rendered, but
                    // without a Switch entry.
                    popupSection.Append("<li class='dashboard-vu-action-item'>");
                    popupSection.AppendFormat("<a id='link_dashboard_vu_chart_actions_{0}' href=\"javascript:void(0);\" class='popup-menu-link-vu-actions'><span class='name medium'>View</span><span class='image smaller'>&#9660;</span></a>", visualUnitId);
                }

                // This divider and closing tag finish the View item opened in whichever branch ran
                // above.
                popupSection.Append("<span class='dashboard-menu-divider'>&bull;</span>");
                popupSection.Append("</li>");
                // Only now is the inline section merged into the output, after the loading item
                // already written to sb.
                sb.Append(popupSection.ToString());
            }
            else
            {
                // Summary grid: each measure's drill-through set is looked up with -1 as the first
                // argument, and measures without one are dropped. For example, measures mapping to
                // sets 7, 7 and none leave [7, 7].
                var mmList = dtoVisualUnit.MeasureList.Select(x => VisualUnitDrillThruBL.GetDrillThruSet(-1, x.MetaDataId)).Where(y => y != null).ToList();
                // Counts distinct set ids: [7, 7] gives 1, [7, 9] gives 2, and an empty list gives
                // 0.
                var BidDrillDistinctList = mmList.Select(x => x.Id).Distinct().Count();
                // True only when every measure that has a drill-through set shares the same one;
                // zero sets, or two or more distinct sets, give false.
                var DrillDistinct = BidDrillDistinctList == 1;

                // All four must hold: the SupportWorkListForSVU setting reads true, the user has
                // the stewardship worklist right, AllowDrillThru converts to true, and there is a
                // single shared drill-through set.
                if (((bool)AppSettingBL.GetAppSettingValue("SupportWorkListForSVU", "false", true) && userContext.IsFeatureAllowed(Helper.HLOperation.Stewardship_WorklistReports) && ConvertToBool(dtoVisualUnit.AllowDrillThru)) && DrillDistinct)
                {
                    StringBuilder cascadeData = new StringBuilder();

                    sb.Append(cascadeData);
                }
            }

            // Actions list
            sb.Append("<li class='dashboard-vu-action-item'>");
            // The Actions trigger takes a different class for summary grids. The trigger, the
            // wrapper and the menu ids all share the visualUnitId suffix.
            sb.AppendFormat("<a id='link_dashboard_vu_actions_{0}' href=\"javascript:void(0);\" class='vu-actions-link {1}''><span class='name medium'>Actions</span><span class='image smaller'>&#9660;</span></a>",
                visualUnitId, isSummaryGrid == true ? "popup-menu-link-vu-summary-actions" : "popup-menu-link-vu-actions");
            // The dropdown wrapper starts hidden, and its class also switches between the summary
            // and normal variants.
            sb.AppendFormat("<div id='dashboard_vu_actions_wrapper_{0}' href=\"javascript:void(0);\" class='hide popup-menu-wrapper {1}'>", visualUnitId, isSummaryGrid == true ? "dashboard-vu-summary-actions-wrapper" : "dashboard-vu-actions-wrapper");
            sb.AppendFormat("<ul id='dashboard_vu_actions_menu_items_{0}' class='popup-menu-items'>", visualUnitId);


            // Refresh
            bool enableNewEngine = (bool)AppSettingBL.GetAppSettingValue("EnableNewEngine", "yes", false);
            var defaultSelectPalette = (string)AppSettingBL.GetAppSettingValue("DefaultSelectPalette", "wide", false);
            // The dropdown Refresh always passes 'newengine' to refreshVisualUnitWithId. It is
            // marked small-screen-link, pairing it with the inline Refresh.
            sb.AppendFormat("<li id=\"vu_action_menu_item_refresh_{0}\" class=\"small-screen-link link_refresh_vu_new\" onclick=\"javascript:valtaToWorkspaceVU.refreshVisualUnitWithId({0},'newengine'); return false;\">Refresh {1}</li>", visualUnitId, "report");

            // Ask for Help depends only on the ask-for-help right. The allowed markup has no
            // placeholder, so visualUnitId is used only for the disabled variant's id.
            sb.AppendFormat(userContext.IsFeatureAllowed(Helper.HLOperation.Foundations_AskForHelp) ? "<li onclick=\"javascript:foundationsAskForHelp.launchAFHDrillThru(); return false;\">Ask for Help</li>" : "<span title=\"Security privilege is not assigned for this action.\" style='cursor:not-allowed'> <li  id=\"vu_action_menu_item_afh_{0}\" class='divider small-screen-link ui-state-disabled'>Ask for Help</li></span>", visualUnitId);
            // The frequency options are built separately so they can be embedded inside the Email
            // list item below.
            var emailNotificationMenuItem = new StringBuilder();
            emailNotificationMenuItem.Append("<div class='email-report-wrapper'>");
            // Frequency codes map to options: "N" or an empty string selects no, "Y" or "D"
            // selects daily, "W" weekly and "M" monthly. Any other value, including null, leaves
            // no option selected; for example, "Y" marks daily.
            emailNotificationMenuItem.AppendFormat("<span class='email-report-item item-never {0}' onclick=\"javascript:valtaToWorkspaceVU.toggleVUInEmailNotifications({1}, 'N'); return false;\">no</span>", (includeInEmail == "N" || includeInEmail == "" ? "selected" : ""), visualUnitId);
            emailNotificationMenuItem.AppendFormat("<span class='email-report-item {0}' onclick=\"javascript:valtaToWorkspaceVU.toggleVUInEmailNotifications({1}, 'D'); return false;\">daily</span>", (includeInEmail == "Y" || includeInEmail == "D" ? "selected" : ""), visualUnitId);
            emailNotificationMenuItem.AppendFormat("<span class='email-report-item {0}' onclick=\"javascript:valtaToWorkspaceVU.toggleVUInEmailNotifications({1}, 'W'); return false;\">weekly</span>", (includeInEmail == "W" ? "selected" : ""), visualUnitId);
            emailNotificationMenuItem.AppendFormat("<span class='email-report-item {0}' onclick=\"javascript:valtaToWorkspaceVU.toggleVUInEmailNotifications({1}, 'M'); return false;\">monthly</span>", (includeInEmail == "M" ? "selected" : ""), visualUnitId);
            emailNotificationMenuItem.Append("</div>");

            // Format argument {1} is the embedded frequency markup and {2} is the word "report",
            // giving "Email report" followed by the options.
            sb.AppendFormat("<li class='divider' id='vu_action_menu_item_{0}_toggle_emailnotifications'>Email {2} {1}</li>", visualUnitId, emailNotificationMenuItem.ToString(), "report");

            // Dropdown Edit follows the same lock and rights rules as the inline Edit. Its live
            // item opens the parameter editor directly through showVisualUnitParams, passing -1
            // and 'summaryList'.
            if (dashboard.PrivacyLock == PrivacyLock.None)
            {

                if ((isPalette == true && userContext.IsFeatureAllowed(Helper.HLOperation.ReportCreation_ViewDashboard)) || userContext.UserTypeNum.Equals(UserType.SuperAdministrator))
                {
                    sb.AppendFormat("<li onclick=\"javascript:valtaToWorkspaceVU.showVisualUnitParams({0}, -1, 'summaryList'); return false;\" title=\"Edit {1} parameters.\" class=\"small-screen-link link_edit_vu\">Edit {1}</li>", visualUnitId, "report");
                }
                else
                {
                    // Disabled dropdown items are wrapped in a span that carries the tooltip and
                    // the not-allowed cursor.
                    sb.AppendFormat("<span title=\"Security privilege is not assigned for this action.\" style='cursor:not-allowed'> <li  id=\"vu_action_menu_item_export_{0}\" class='small-screen-link ui-state-disabled'>Edit {1}</li></span>", visualUnitId, "report");

                }
            }
            else
            {
                sb.AppendFormat("<span title=\"User does not have access to edit report.\" style='cursor:not-allowed'> <li  id=\"vu_action_menu_item_export_{0}\" class='small-screen-link ui-state-disabled'>Edit {1}</li></span>", visualUnitId, "report");
            }


            // Same order of checks as the inline Delete: AppGUID first, then both locks, then the
            // delete right, then single-value use.
            if (!IsNullOrEmpty(dtoVisualUnit.AppGUID))
            {
                sb.AppendFormat("<span title=\"Cannot delete software restricted report \" style='cursor:not-allowed'> <li id=\"vu_action_menu_item_export_{0}\" class='small-screen-link ui-state-disabled'>Delete {1} permanently</li></span>", visualUnitId, "report");
            }
            else
            {
                if (dashboard.PrivacyLock == PrivacyLock.None && dtoVisualUnit.PrivacyLock == PrivacyLock.None)
                {
                    if (userContext.IsFeatureAllowed(Helper.HLOperation.ReportCreation_DeleteUnit))
                    {
                        if (VisualUnitBL.IsVUExistAsSingleValueReport(visualUnitId))
                        {
                            sb.AppendFormat("<li title=\"Report cannot be deleted as it is used as a Single Value Report Measure in other report.\" class=\"small-screen-link action-link-disabled\"  id=\"button_vu_params_delete_{0}\" onclick=\"javascript:valtaToWorkspace.showDeleteVisualUnitDialog({0}); return false;\">Delete {1} permanently</li><span title=\"Report cannot be deleted.\">", visualUnitId, "report");
                        }
                        else
                        {
                            // The live Delete hands the id to showDeleteVisualUnitDialog.
                            sb.AppendFormat("<li class=\"small-screen-link link_delete_vu\" id=\"button_vu_params_delete_{0}\" onclick=\"javascript:valtaToWorkspace.showDeleteVisualUnitDialog({0}); return false;\">Delete {1} permanently</li>", visualUnitId, "report");
                        }
                    }
                    else
                    {
                        sb.AppendFormat("<span title=\"Security privilege is not assigned for this action.\" style='cursor:not-allowed'> <li id=\"vu_action_menu_item_export_{0}\" class='small-screen-link ui-state-disabled'>Delete {1} permanently</li></span>", visualUnitId, "report");
                    }
                }
                else
                {
                    sb.AppendFormat("<span title=\"User does not have access to delete report.\" style='cursor:not-allowed'> <li id=\"vu_action_menu_item_export_{0}\" class='small-screen-link ui-state-disabled'>Delete {1} permanently</li></span>", visualUnitId, "report");

                }
            }

            // Copy has after delete
            if (isWorkspaceSharedWithAnotherAdminAndNonCreatorUser(dtoVisualUnit, userContext))
            {
                // Shared workspace: the same tolerance as the inline Copy, meaning any dashboard
                // lock except Create or Modify, with the report unlocked.
                if (dashboard.PrivacyLock != PrivacyLock.Create && dashboard.PrivacyLock != PrivacyLock.Modify && dtoVisualUnit.PrivacyLock == PrivacyLock.None)
                {
                    if ((isPalette == true && userContext.IsFeatureAllowed(Helper.HLOperation.ReportCreation_PerformAction)) || userContext.UserTypeNum.Equals(UserType.SuperAdministrator))
                    {
                        // The live Copy calls createNewVisualUnit with 'copy' and true.
                        sb.AppendFormat("<li class=\"small-screen-link link_copy_vu\" onclick=\"javascript:valtaToWorkspace.createNewVisualUnit({0},'copy',true); return false;\">Copy {1}</li>", visualUnitId, "report");
                    }
                    else
                    {
                        sb.AppendFormat("<span title=\"Security privilege is not assigned for this action.\" style='cursor:not-allowed'> <li  id=\"vu_action_menu_item_export_{0}\" class='small-screen-link ui-state-disabled'>Copy {1}</li></span>", visualUnitId, "report");
                    }
                }
                else
                {
                    sb.AppendFormat("<span title=\"User does not have access to copy report.\" style='cursor:not-allowed'> <li  id=\"vu_action_menu_item_export_{0}\" class='small-screen-link ui-state-disabled'>Copy {1}</li></span>", visualUnitId, "report");
                }
            }
            else
            {
                // Unshared workspace: the dashboard and the report must both be unlocked.
                if (dashboard.PrivacyLock == PrivacyLock.None && dtoVisualUnit.PrivacyLock == PrivacyLock.None)
                {
                    if ((isPalette == true && userContext.IsFeatureAllowed(Helper.HLOperation.ReportCreation_PerformAction)) || userContext.UserTypeNum.Equals(UserType.SuperAdministrator))
                    {
                        sb.AppendFormat("<li class=\"small-screen-link link_copy_vu\" onclick=\"javascript:valtaToWorkspace.createNewVisualUnit({0},'copy',true); return false;\">Copy {1}</li>", visualUnitId, "report");
                    }
                    else
                    {
                        sb.AppendFormat("<span title=\"Security privilege is not assigned for this action.\" style='cursor:not-allowed'> <li  id=\"vu_action_menu_item_export_{0}\" class='small-screen-link ui-state-disabled'>Copy {1}</li></span>", visualUnitId, "report");
                    }
                }
                else
                {
                    sb.AppendFormat("<span title=\"User does not have access to copy report.\" style='cursor:not-allowed'> <li  id=\"vu_action_menu_item_export_{0}\" class='small-screen-link ui-state-disabled'>Copy {1}</li></span>", visualUnitId, "report");
                }
            }

            // "Assign view as default" is omitted entirely on error. Otherwise it is live only
            // with the view-dashboard right, with no super-administrator bypass.
            if (!isError)
            {
                sb.AppendFormat(userContext.IsFeatureAllowed(Helper.HLOperation.ReportCreation_ViewDashboard) ? "<li onclick=\"javascript:valtaToWorkspaceVU.setDefaultVisualUnitProps({0}); return false;\">Assign view as default</li>" : "<span title=\"Security privilege is not assigned for this action.\" style='cursor:not-allowed'> <li id=\"vu_action_menu_item_export_{0}\" class='ui-state-disabled'>Assign view as default</li></span>", visualUnitId);
            }
            // Detach mirrors the inline rules: the numeric lock must be below Modify, the AppGUID
            // combinations are checked next, then the link/delink right. Again, no item at all is
            // emitted when that right is missing.
            if ((int)dashboard.PrivacyLock < (int)PrivacyLock.Modify)
            {
                if (IsNullOrEmpty(dashboard.AppGUID) && !IsNullOrEmpty(dtoVisualUnit.AppGUID))
                {
                    // The live Detach calls showRemoveVisualUnitFromDashBoardDialog.
                    sb.AppendFormat("<li class='divider small-screen-link link_detatch_vu ' id=\"button_vu_params_detatch_{0}\" onclick=\"javascript:valtaToWorkspace.showRemoveVisualUnitFromDashBoardDialog({0}); return false;\">Detach {1} from workspace</li>", visualUnitId, "report");
                }
                else if ((!IsNullOrEmpty(dashboard.AppGUID) && !IsNullOrEmpty(dtoVisualUnit.AppGUID)))
                {
                    sb.AppendFormat("<span title=\"Cannot detach software restricted report \" style='cursor:not-allowed'> <li id=\"vu_action_menu_item_export_{0}\" class='small-screen-link ui-state-disabled'>Detach {1} from workspace</li></span>", visualUnitId, "report");
                }
                else if ((int)dashboard.PrivacyLock < (int)PrivacyLock.Modify)
                {
                    if (userContext.IsFeatureAllowed(Helper.HLOperation.ReportCreation_LinkDelinkUnitFromWorkspace) && (int)dashboard.PrivacyLock < (int)PrivacyLock.Modify)
                    {
                        sb.AppendFormat("<li class='divider small-screen-link link_detatch_vu ' id=\"button_vu_params_detatch_{0}\" onclick=\"javascript:valtaToWorkspace.showRemoveVisualUnitFromDashBoardDialog({0}); return false;\">Detach {1} from workspace</li>", visualUnitId, "report");
                    }
                }
                else
                {
                    sb.AppendFormat("<span title=\"Security privilege is not assigned for this action.\" style='cursor:not-allowed'> <li id=\"vu_action_menu_item_export_{0}\" class='small-screen-link ui-state-disabled'>Detach {1} from workspace</li></span>", visualUnitId, "report");
                }
            }
            else
            {
                sb.AppendFormat("<span title=\"Security privilege is not assigned for this action.\" style='cursor:not-allowed'> <li id=\"vu_action_menu_item_export_{0}\" class='small-screen-link ui-state-disabled'>Detach {1} from workspace</li></span>", visualUnitId, "report");
            }
            // Data export and the chart image are offered only for reports that are neither in
            // error nor a summary grid.
            if (!isError && !isSummaryGrid)
            {

                // Only the grid viewer gets xlsx and csv export. With totalRows of 0, both items
                // are rendered disabled with a no-data tooltip.
                if (viewerType == VisualUnitViewerType.GridType)
                {
                    sb.AppendFormat(totalRows > 0 ? "<li  id=\"vu_action_menu_item_export_{0}\" class='divider' onclick=\"javascript:valtaToWorkspace.exportVUData({0}, -1, 'xlsx'); return false;\">Export {1} data as xlsx</li>" : "<span title=\"No data to export.\"><li  id=\"vu_action_menu_item_export_{0}\" class='divider ui-state-disabled'>Export {1} data as xlsx</li>", visualUnitId, "report");
                    sb.AppendFormat(totalRows > 0 ? "<li  id=\"vu_action_menu_item_export_{0}\" class='divider' onclick=\"javascript:valtaToWorkspace.exportVUData({0}, -1,'csv'); return false;\">Export {1} data as csv</li>" : "<span title=\"No data to export.\"><li  id=\"vu_action_menu_item_export_{0}\" class='divider ui-state-disabled'>Export {1} data as csv</li>", visualUnitId, "report");
                }

                // "Save chart as an image" is live only when IsViewTypeChart accepts viewerType;
                // other viewer types get the disabled variant with a bottom border.
                sb.AppendFormat(IsViewTypeChart(viewerType) ? "<li id=\"vu_action_menu_item_export_{0}\" onclick=\"javascript:valtaToWorkspace.exportVUChartDialog({0}, -1); return false;\">Save chart as an image</li>" : "<span title=\"Chart type is not valid\"><li id=\"vu_action_menu_item_export_{0}\" class='divider ui-state-disabled' style='border-bottom:solid 3px #5C9CC1;'>Save chart as an image</li></span>", visualUnitId);
            }
            // Closing tags for the menu list, the Actions item, the wrapper and the outer list are
            // appended last, after all conditional items.
            sb.Append("</ul>");
            sb.Append("</li>");
            sb.Append("</div>");

            sb.Append("</ul>");

            // The whole action bar is returned as one string for the caller to place.
            return sb.ToString();

        }

        #endregion
    }
}
