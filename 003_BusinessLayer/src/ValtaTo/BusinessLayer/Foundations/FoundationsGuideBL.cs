/*
 * Builds and serves an in-app tutorial guide whose structure lives in database tables and whose
 * text lives in an Elasticsearch index. At startup, Initialize starts a background thread that
 * finds the guide row and derives the index name from the database name and guide id. If the guide
 * or its index is missing, the thread rebuilds both from an XML file, then R2InsertContent adds
 * two fixed chapters if they are absent. Readers resolve translation keys against versioned index
 * documents and cache the results in static dictionaries keyed by id and language. Draft edits are
 * stored as version 10000 documents, which PublishEdits promotes to a new version number. Chapter
 * locks are thin wrappers over the data layer with a five-minute expiry.
 */
using ValtaTo.BusinessLayer.Utils;
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using Nest;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Transactions;
using System.Xml.Linq;
using static Foundations.CoreQuery.ElasticSearchDAL;
using static ValtaTo.BusinessLayer.Utils.CustomTransactionOptions;
using static ValtaTo.DataLayer.FoundationsGuideDAL;
using static ValtaTo.Utilities.ErrorHandler;
using static ValtaTo.Utilities.FoundationsException;
using static ValtaTo.Utilities.Helper;
using static ValtaTo.Utilities.TracerHelper;

namespace ValtaTo.BusinessLayer
{
    public class FoundationsGuideBL
    { 
         
        /// <summary>
        /// Error message texts that also serve as keys into Validation_err_message_hints, so
        /// callers can look up a user-facing hint from the message they report.
        /// </summary>
        public const string ERR_INVALID_USERCONTEXT = "Invalid User Context.";
        public const string ERR_BADREQUEST = "Bad Request.";

        /// <summary>
        /// Maps each error text to a hint. ERR_DATA_NOT_FOUND is a const declared further down;
        /// const values are fixed at compile time, so the initializer gets the right key even
        /// though the field order puts it below.
        /// </summary>
        public static Dictionary<string, string>
             Validation_err_message_hints = new Dictionary<string, string>
                                        {
                                { ERR_INVALID_USERCONTEXT , "Please login again." },
                                { ERR_BADREQUEST , "Request object is invalid." },
                                { ERR_DATA_NOT_FOUND , "Requested data not found" }
        };
        /// <summary>
        /// Connection string stored by Initialize. The background population and R2InsertContent
        /// parse it with GetInitialCatalog to get the database name that prefixes the index name.
        /// </summary>
        static string defaultDatabase = null;
        public static readonly string LANGUAGE_ENGLISH = "en";
        public const string ERR_DATA_NOT_FOUND = "DATA NOT FOUND";
        public const string GUIDE_TITLE = "Foundations™ by ValtaTo";
        private const int LOCK_EXPIRATION_MINUTES = 5;

        /// <summary>
        /// Guide cache keyed by (guide id, language). GetContentGuide fills it with non-null
        /// results, and PublishEdits replaces it with a new empty dictionary.
        /// </summary>
        public static Dictionary<(int, string), DTO_FoundationsContentGuide> cached_FoundationsGuides = new Dictionary<(int, string), DTO_FoundationsContentGuide>();
        /// <summary>
        /// Section-to-chapters cache keyed by (section id, language). GetChaptersForSection fills
        /// it, and PublishEdits resets it.
        /// </summary>
        public static Dictionary<(int, string), List<DTO_FoundationsContentGuideChapter>> cached_FoundationsGuideSectionChapterLookups = new Dictionary<(int, string), List<DTO_FoundationsContentGuideChapter>>();
        /// <summary>
        /// Resolved chapter items keyed by (chapter id, language). GetChapterItems reads and writes
        /// it inside cachedChaptersLock, and PublishEdits swaps in a new instance.
        /// </summary>
        public static Dictionary<(int, string), List<DTO_FoundationsGuideEAVData>> cached_FoundationsGuideChapters = new Dictionary<(int, string), List<DTO_FoundationsGuideEAVData>>();
        /// <summary>
        /// Stays empty until derived from "{database}_{contentguide}_{guide id}". For example,
        /// database "Guide.Db" and guide id 7 give "guide.db_contentguide_7", which becomes
        /// "guide_db_contentguide_7" after the dot is replaced. GetNextEsId treats a blank name as
        /// "no index yet".
        /// </summary>
        private static string contentGuideIndexName = "";
        private static readonly string contentGuideIndexFormat = "{0}_contentguide_{1}";
        private static readonly object cachedChaptersLock = new object();
        /// <summary>
        /// Next free document Id recorded after a full rebuild. GetNextEsId uses it as a lower
        /// bound and also as its fallback result.
        /// </summary>
        private static int populatedNextEsId = 1;

        /// <summary>
        /// Markdown body for the "Keyboard Shortcuts in Foundations" chapter. R2InsertContent
        /// writes it only when the "Keyboard Shortcuts" section does not exist, so editing this
        /// text does not change a guide that already has that section.
        /// </summary>
        public const string KeyboardShortcutsNote = @"### Global Shortcuts

- **Ctrl + Shift + H (Go to Home Page)**  
  Navigate to Home page. Use Tab to select first workspace tile and move across. Press Enter to open.

- **Alt + F (Find)**  
  Press Esc to close.

- **Alt + F + W (Find Workspaces)**  
  Open Find Workspace window. Press Enter to search (with/without text). Use Up/Down arrows to scroll.  
  Ctrl + Up → top, Ctrl + Down → bottom. Press Enter to open.

- **Alt + U (User Settings Menu)**  
  Open user settings from profile. Press Esc to close.

- **Alt + D (Day Mode)**  
  Switch between day and night mode.

- **Alt + N (Night Mode)**  
  Switch between day and night mode.

- **Alt + P (Proxy User in Settings)**  
  Open Proxy settings. Press Enter to search users. Use Up/Down to navigate.  
  Ctrl + Up → top, Ctrl + Down → bottom. Press Enter to select.

- **Ctrl + Alt + W (Add New Workspace)**  
  Open form. Press Enter to submit. Esc to close.

---

### Inside Workspace Page

- **Ctrl + Alt + F (Mark Workspace as Favorite)**  
  Mark workspace as favorite.

- **Ctrl + Alt + K (Open Workspace Actions)**  
  Press Esc to close.

- **Ctrl + Alt + E (Edit Workspace)**  
  Use Tab to navigate, Enter to save. Esc to close.

- **Ctrl + Alt + R (Refresh Workspace)**  
  Refresh workspace.

- **Ctrl + Alt + H (Share Workspace)**  
  Use Tab to navigate. Enter to search users. Use Up/Down to scroll.  
  Ctrl + Up → top, Ctrl + Down → bottom. Space to select. Enter to save. Esc to close.

- **Ctrl + Alt + N (Add New Report)**  
  - Add Measures (**Alt + M**)  
  - Add Filters (**Alt + F**)  
  - Add Row Organizer (**Alt + O + R**)  
  - Add Column Organizer (**Alt + O + C**)  
  - Refresh Report (**Alt + R**)  
  - Build Query (**Alt + Q**)  
  Press Enter to save, Esc to close.

- **Ctrl + Alt + A (Attach Existing Report)**  
  Use Tab to navigate. Enter to search. Use arrows to scroll.  
  Ctrl + Up/Down for top/bottom. Space to select. Enter to save. Esc to close.

- **Ctrl + Alt + P (Copy Existing Report)**  
  Use Tab to navigate. Enter to search. Use arrows to scroll.  
  Ctrl + Up/Down for top/bottom. Space to select. Enter to save. Esc to close.

---

### Report Navigation

- **Tab (Navigate Reports)**  
  Move across reports (left→right or top→bottom).  
  Use Up/Down arrows for nearby reports.  
  Ctrl + Up → top, Ctrl + Down → bottom.

---

### Report Actions

- **Alt + Shift + E (Edit Report)**  
  - Add Measures (**Alt + M**)  
  - Add Filters (**Alt + F**)  
  - Add Row Organizer (**Alt + O + R**)  
  - Add Column Organizer (**Alt + O + C**)  
  - Save (**Alt + S**)  
  - Save As (**Ctrl + Alt + S**)  
  - Refresh (**Alt + R**)  
  - Build Query (**Alt + Q**)  
  - Cancel (**Esc**)

- **Alt + Shift + D (Delete Report)**  
  Enter to delete, Esc to cancel.

- **Alt + Shift + C (Copy Report)**  
  Create a copy.

- **Alt + Shift + T (Detach Report)**  
  Detach from workspace.

- **Alt + R (Refresh Report)**  
  Refresh selected report.

- **Alt + Shift + V (Toggle Toolbar View)**  
  Collapse/Expand toolbar. Use Tab to navigate, Enter to select.

- **Alt + Shift + A (Report Actions Menu)**  
  Open actions menu.

- **Alt + E (Email Report)**  
  Use Tab to select frequency (no/daily/weekly/monthly).

- **Alt + V (Set Default View)**  
  Set current view as default.

- **Alt + X (Export XLSX)**  
  Export as Excel.

- **Alt + C (Export CSV)**  
  Export as CSV.

- **Alt + S (Save as Image)**  
  Save chart as image.";

/// <summary>
/// Markdown body for the "Drilldown in Reports" chapter. R2InsertContent inserts it when the
/// Reports section has no chapter with that heading, so an existing chapter keeps its stored text.
/// </summary>
public const string DrillDownNote = @"# What is Drilldown?

Drilldown is an interactive feature which allows you to navigate from high-level time-based summaries to more granular views (Year, Month, Week, Day, Hour) within the same report, helping you quickly analyze trends without creating separate reports.

For example, in an Audit Date-based chart, you can start with a yearly view and drill down into months, weeks, days, and even hours—all with simple interactions.

---

# How Drilldown Works

Drilldown follows a hierarchical time structure:

- Right click on the data point.
- You will see an option to **“Zoom into x”** where *x* is the next level of hierarchy.
- Similarly, you can select **“Zoom out of x”** and it will go back to the previous level in the hierarchy.

## Hierarchy Levels

- Year → Months (12 months)
- Month → Weeks
- Week → Days
- Day → Hours

---

# How to Use Drilldown

1. Create or open a report with time-based data bins (e.g., Year, Quarter, or Month).
2. Locate the chart or data visualization.
3. Right-click on a time label or data point (e.g., a specific year or quarter).
4. Select the **“Zoom into x”** option from the context menu.
5. The chart will refresh to display the next level of detail.
6. Repeat the process to explore deeper levels:
   - Month → Week
   - Week → Day
7. To go back, select **“Zoom out of x”** from the right-click menu.

---

# Example

If your report shows data grouped by **Quarter**, you can:

- Drill down from **Q1** to view individual **Years**
- Then to **Months** within a selected Year
- Further into **Weeks**, **Days**, and **Hours**";

        /// <summary>
        /// Handle of the population thread. Initialize starts a thread only while this is null, so
        /// a second Initialize call in the same process does not start another population.
        /// </summary>
        public static Thread populateFoundationsGuide = null;

        /// <summary>
        /// Entry point at startup. The data-dependent members below rely on state that the
        /// population thread sets, such as contentGuideIndexName, so this must run before chapters
        /// are read or published.
        /// </summary>
        public static void Initialize(string defaultDatabase)
        {
            FoundationsGuideBL.defaultDatabase = defaultDatabase;
            AppSettingBL.CheckAndUpdateAppSetting("ContentGuideSupported", "yes");
            
            if (populateFoundationsGuide == null)
            {
                 // Population runs on its own thread so startup does not wait on the database, the
                 // XML load and index creation.
                 populateFoundationsGuide = new Thread(new ThreadStart(PopulateFoundationsGuide_async));
                 populateFoundationsGuide.Start();
            }
        }

        /// <summary>
        /// Runs synchronously on the thread started by Initialize. It waits for bootstrap, finds
        /// the guide by title and derives its index name. It then either rebuilds everything, when
        /// the guide row or its index is missing, or tops up the fixed chapters through
        /// R2InsertContent.
        /// </summary>
        public static void PopulateFoundationsGuide_async()
        {
            // Blocks until the platform bootstrap reports ready, because the data layer
            // initialization and guide lookup below need the database.
            AppSettingBL.WaitForCriticalBootStrap();
            FoundationsGuideDAL.Initialize(defaultDatabase);
            DTO_FoundationsContentGuide contentGuide = FoundationsGuideDAL.GetContentGuideByName("Foundations™ by ValtaTo");

            
            // The try covers only the index-name derivation. If it throws, contentGuideIndexName
            // stays "". The check below is then false because the name is empty, so an existing
            // guide goes to the else branch, and R2InsertContent derives the name again.
            try
            {
                if (contentGuide != null)
                { 
                    contentGuideIndexName = string.Format(contentGuideIndexFormat, GetInitialCatalog(defaultDatabase),
                                contentGuide.Id.ToString().ToLower()).ToLower().Replace('.', '_');
                }

            }

            catch
            {
                TracerHelper.Info("Failed to get content guide and/or failed to create index name. This is expected if the database is not initialized yet.", "Platform", nameof(PopulateFoundationsGuide_async));
            }

            // With an empty name this asks about the index "", and the result is ignored by the
            // next condition.
            bool eSindex = ElasticSearchBL.IndexExists(contentGuideIndexName);
            // A guide row whose index is missing has lost all its heading and note text, because
            // that text lives only in the index. The row is deleted and contentGuide is set to
            // null so the rebuild branch runs.
            if (contentGuide != null && contentGuideIndexName != "" && !eSindex)
            {
                FoundationsGuideDAL.DeleteContentGuide(contentGuide.Id);
                ErrorHandler.SendCriticalEmail("CRITICAL ERROR NO INTERVENTION NEEDED", "ElasticSearch index does not exist for foundations guide. Probably this is an older guide and we will re-create it. No action required.");
                contentGuide = null;
            }
            // Full rebuild: a title translation, the guide row, the index, three EAV master
            // attributes, and then one section per XML section and one chapter per slide.
            if (contentGuide == null)
            {
                // Local document-Id counter. Each chapter takes two Ids, heading then note, so the
                // first chapter gets 1 and 2 and the second gets 3 and 4.
                int id = 1;
                int contentGuideId = -1;

                DTO_Localized localized = new DTO_Localized
                {
                    language = LANGUAGE_ENGLISH,
                    translation = "Foundations™ by ValtaTo"
                };

                // Stores the English guide title as a translation row. Its id is passed to
                // InsertContentGuide so the guide points at its localized name.
                int localizedId = FoundationsGuideDAL.InsertTranslation(localized);

                contentGuideId = FoundationsGuideDAL.InsertContentGuide("Foundations™ by ValtaTo", DateTime.Now, DateTime.Now, localizedId);

                // Uses the id just inserted, so the new index name matches the new guide row.
                contentGuideIndexName = string.Format(contentGuideIndexFormat, GetInitialCatalog(defaultDatabase),
                               contentGuideId.ToString().ToLower()).ToLower().Replace('.', '_');

                // Id is mapped as keyword and version as integer. The English text field has
                // fielddata enabled, which lets Elasticsearch sort and aggregate on an analyzed
                // text field.
                bool isGuideIndex = ElasticSearchBL.CreateElasticIndexIfNotExists(contentGuideIndexName, m => m
                .Map(ms => ms.Properties(p => p
                    .Keyword(k => k.Name("Id"))
                    .Number(n => n.Name("version").Type(NumberType.Integer))
                    .Text(t => t.Name(LANGUAGE_ENGLISH).Fielddata()))));

                // Deleting the new guide row when the index cannot be created means the next
                // startup finds no guide and tries the whole rebuild again.
                if (!isGuideIndex)
                {
                    FoundationsGuideDAL.DeleteContentGuide(contentGuideId);
                    return;
                }

                // Registers the three chapter attributes for this guide. Title and note are
                // "complex" values tied to index documents; img_url is "simple" and later stored
                // with translation key -1. R2InsertContent reads these ids back through
                // GetEAVMasterIds.
                int titleid = FoundationsGuideDAL.InsertEAVMaster(-1, 1, "complex", 10, "title", contentGuideId);
                int imgurlid = FoundationsGuideDAL.InsertEAVMaster(-1, 0, "simple", 10, "img_url", contentGuideId);
                int noteid = FoundationsGuideDAL.InsertEAVMaster(-1, 1, "complex", 10, "note", contentGuideId);

                List<Dictionary<string, string>> documents = new List<Dictionary<string, string>>();
                List<DTO_Localized> translations = new List<DTO_Localized>();
                // Relative path, so XDocument.Load resolves it against the process's current
                // working directory.
                string xmlPath = @"app\tutorial\tutorial-content.xml";

                try
                {
                    var md = new ReverseMarkdown.Converter();
                    var doc = XDocument.Load(xmlPath);
                    int displayOrder = 1;
                    // Sections are numbered in document order through displayOrder: the first
                    // section gets 1, the second 2, and so on.
                    foreach (var section in doc.Descendants("section"))
                    {
                        var sectionName = (string)section.Attribute("name");
                        var newContentGuideSection = new Dictionary<string, object>
                        {
                            {"Name", sectionName},
                            {"fk_contentGuide",contentGuideId},
                            {"created_on", DateTime.Now},
                            {"modified_on", DBNull.Value},
                            {"label",DBNull.Value},
                            {"profilepic",DBNull.Value},
                            {"color", DBNull.Value},
                            {"deleted_on", DBNull.Value}
                        };

                        DTO_Localized sectionNameLabel = new DTO_Localized
                        {
                            language = LANGUAGE_ENGLISH,
                            translation = sectionName
                        };

                        // Each section name gets its own translation row, and that row's id is
                        // passed to the section insert.
                        var idSection = FoundationsGuideDAL.InsertTranslation(sectionNameLabel);
                        int sectionId = FoundationsGuideDAL.InsertContentGuideSection(sectionName, contentGuideId, DateTime.Now, DateTime.Now, idSection, "", "", default, displayOrder++);
                        translations.Add(new DTO_Localized
                        {

                            Id = idSection,
                            language = LANGUAGE_ENGLISH,
                            translation = sectionName
                        });

                        // Descendants walks the whole subtree, so a slide nested at any depth
                        // under this section becomes a chapter of it.
                        foreach (var slide in section.Descendants("slide"))
                        {
                            // A missing heading or note element becomes "" through CleanCData, and
                            // a missing img-url becomes string.Empty. The note passes through
                            // CleanCData, then HTML-to-Markdown conversion, then
                            // standardizeMarkdown. SlideId is a nullable int and stays null when
                            // the slide has no id attribute.
                            var newChapter = new Dictionary<string, object>{
                                                                            {"fk_section", sectionId },
                                                                            { "SlideId", (int?)slide.Attribute("id") },
                                                                            { "Heading", CleanCData(slide.Element("heading")?.Value)},
                                                                            { "ImgUrl", slide.Element("img-url")?.Value ?? string.Empty },
                                                                            { "Note", standardizeMarkdown(md.Convert(CleanCData(slide.Element("note")?.Value))) }// Converts HTML to MD
                                                                        };

                            DTO_Localized headingLabel = new DTO_Localized
                            {
                                language = LANGUAGE_ENGLISH,
                                translation = CleanCData(newChapter["Heading"].ToString()),
                            };

                            int chapterId = FoundationsGuideDAL.InsertContentGuideChapter(newChapter["Heading"].ToString(), -1, DateTime.Now, DateTime.Now);
                            DTO_Localized noteLabel = new DTO_Localized
                            {
                                language = LANGUAGE_ENGLISH,
                                translation = newChapter["Note"].ToString()
                            };

                            // Two consecutive document Ids for this chapter: heading first, note
                            // second. The counter then points past both.
                            int headingLabelId = id++;
                            int noteLabelId = id++;

                            // Each document's key is "Id|version", for example "3|1". Several
                            // versions of the same label can therefore coexist in the index, which
                            // GetChapterItems and PublishEdits rely on.
                            ElasticSearchBL.BulkIndexDocumentsAsync(contentGuideIndexName, new List<Dictionary<string, string>>
                                        {
                                            new Dictionary<string, string>
                                            {
                                                {LANGUAGE_ENGLISH, headingLabel.translation},
                                                {"Id", headingLabelId.ToString()},
                                                {"version", "1"}
                                            },
                                            new Dictionary<string, string>
                                            {
                                                {LANGUAGE_ENGLISH, noteLabel.translation},
                                                {"Id", noteLabelId.ToString()},
                                                {"version", "1"}
                                            }}, doc => doc["Id"] + "|" + doc["version"]);

                            // Title and note rows carry the document Id as their translation key,
                            // which readers resolve against the index. The image row below uses
                            // -1, so its stored value is used directly.
                            FoundationsGuideDAL.InsertChapterEAVData(chapterId, titleid, headingLabelId,
                                newChapter["Heading"].ToString());
                            FoundationsGuideDAL.InsertChapterEAVData(chapterId, imgurlid, -1, newChapter["ImgUrl"].ToString());
                            FoundationsGuideDAL.InsertChapterEAVData(chapterId, noteid, noteLabelId, newChapter["Note"].ToString());
                            // Links the chapter to its section. Section chapter lookups depend on
                            // this row.
                            FoundationsGuideDAL.InsertSectionChapterLookup(sectionId, chapterId);

                            translations.Add(new DTO_Localized
                            {
                                Id = headingLabelId,
                                language = LANGUAGE_ENGLISH,
                                translation = (string)headingLabel.translation
                            });
                        }
                    }
                    // Saves the counter as the floor for GetNextEsId. If R2InsertContent runs next
                    // and the index query returns a lower maximum or fails, new Ids still start
                    // after the ones used here.
                    populatedNextEsId = id;
                    // Waits for R2InsertContent here so that its rethrown exceptions reach the
                    // catch blocks below, which remove the half-built guide row.
                    R2InsertContent().GetAwaiter().GetResult();
                }
                catch (FoundationsException foex)
                {
                    // Deleting the guide row makes the next startup take the rebuild branch again.
                    // A FoundationsException also triggers a critical email, while other
                    // exceptions go to the general error handler.
                    FoundationsGuideDAL.DeleteContentGuide(contentGuideId);
                    ErrorHandler.SendCriticalEmail("CRITICAL ERROR INTERVENTION NEEDED", foex.ToString());
                    Console.Write(foex.ToString());
                }
                catch (Exception ex)
                { 
                    FoundationsGuideDAL.DeleteContentGuide(contentGuideId);
                    ErrorHandler.AppHandleError(ex, "Foundations guide content not loaded", "", "");
                    Console.Write(ex.ToString());
                }
            }
            else
            {
                // Existing guide with its index in place: only the fixed chapters are checked and
                // added if missing.
                R2InsertContent();
            }

        }
        /// <summary>
        /// Returns the next free numeric document Id as the larger of (highest Id in the index + 1)
        /// and populatedNextEsId. For example, a maximum of 40 with a floor of 43 gives 43, and a
        /// maximum of 50 gives 51. A blank index name gives 1.
        /// </summary>
        internal static  async Task<int> GetNextEsId()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(contentGuideIndexName))
                {
                    // No index name configured yet — default to 1.
                    TracerHelper.Info("r2InsertContent: contentGuideIndexName empty - defaulting next id to 1", "Platform", "R2InsertContent");
                    return 1;
                }

                // Uses Elasticsearch SQL. Id is mapped as keyword, so it is cast to INTEGER;
                // otherwise MAX would compare strings. The index name is double-quoted because it
                // can contain characters that are not valid in a bare SQL identifier.
                string sql = $"SELECT MAX(CAST(Id AS INTEGER)) AS MaxId FROM \"{contentGuideIndexName}\"";
                var res = await Foundations.CoreQuery.ElasticSearchDAL.ExecuteElasticSQLQueryAsync(sql);

                // An empty index or a null aggregate skips this block and returns
                // populatedNextEsId.
                if (res != null && res.resultData != null && res.resultData.Count > 0 && res.resultData[0].ContainsKey("MaxId") && res.resultData[0]["MaxId"] != null)
                {
                    if (int.TryParse(res.resultData[0]["MaxId"].ToString(), out int maxId))
                        return Math.Max(maxId + 1, populatedNextEsId);
                }
            }
            catch (Exception ex)
            {
                TracerHelper.Error($"r2InsertContent:GetNextEsId - error fetching max id: {ex.Message}", "Platform", "R2InsertContent");
                ErrorHandler.AppHandleError(ex, "r2InsertContent:GetNextEsId");
            }

            // fallback
            return populatedNextEsId;
        }

        /// <summary>
        /// Adds the fixed Drilldown and Keyboard Shortcuts chapters if they are absent, checking by
        /// section name and chapter heading. Running it again on a complete guide therefore inserts
        /// nothing. It resolves the guide and index name, loads the EAV attribute ids and the next
        /// document Id, then writes each missing chapter to the index and the EAV tables.
        /// Exceptions are logged and rethrown.
        /// </summary>
        public static async Task R2InsertContent()
        {
            try{
                var currentcontentGuide = FoundationsGuideDAL.GetContentGuideByName(GUIDE_TITLE);
                // Derives the name only while it is empty, so a name already set by the population
                // thread is kept.
                if (currentcontentGuide != null && string.IsNullOrEmpty(contentGuideIndexName))
                {
                    var guideId = currentcontentGuide.Id;
                    contentGuideIndexName = string.Format(contentGuideIndexFormat, GetInitialCatalog(defaultDatabase),
                                           currentcontentGuide.Id.ToString().ToLower()).ToLower().Replace('.', '_');
                }

                // Without a guide row there is nothing to attach chapters to, so it logs and
                // returns before any insert.
                if (currentcontentGuide == null)
                {
                    TracerHelper.Error("r2InsertContent: Content guide not available.", "Platform", "R2InsertContent");
                    return;
                }

                var eavMaster = GetEAVMasterIds(currentcontentGuide.Id);
                int globalEsId = await GetNextEsId();// Gets the next free id from elastic search


                //insert chapter for reports
                int sectionId = FoundationsGuideDAL.IsSectionExist("Reports");

                // A result of 0 means the Reports section has no chapter with this heading.
                int existingChapterId = FoundationsGuideDAL.IsChapterExist(sectionId, "Drilldown in Reports");

                if (existingChapterId == 0)
                {
                    var newchapter = new Dictionary<string, object>{
                                                                    {"fk_section", sectionId },
                                                                    { "Heading", "Drilldown in Reports"},
                                                                    { "ImgUrl", "Drilldown_img.png" },
                                                                    { "Note", DrillDownNote }
                                                };

                    DTO_Localized headingLabel = new DTO_Localized
                    {
                        language = LANGUAGE_ENGLISH,
                        translation = CleanCData(newchapter["Heading"].ToString())
                    };

                    DTO_Localized noteLabel = new DTO_Localized
                    {
                        language = LANGUAGE_ENGLISH,
                        translation = newchapter["Note"].ToString()
                    }; 
                    int newChapterId = FoundationsGuideDAL.InsertContentGuideChapter(newchapter["Heading"].ToString(), -1, DateTime.Now, DateTime.Now);
                      
                    // Consumes two Ids from the shared counter. For example, with 41 free the
                    // Drilldown heading and note get 41 and 42, and the Keyboard Shortcuts chapter
                    // further down would get 43 and 44.
                    int headingLabelId = globalEsId++;
                    int noteLabelId = globalEsId++;
                    ElasticSearchBL.BulkIndexDocumentsAsync(contentGuideIndexName, new List<Dictionary<string, string>>
                                            {
                                                new Dictionary<string, string>
                                                {
                                                    {LANGUAGE_ENGLISH, headingLabel.translation},
                                                    {"Id", headingLabelId.ToString()},
                                                    {"version", "1"}
                                                },
                                                new Dictionary<string, string>
                                                {
                                                    {LANGUAGE_ENGLISH, noteLabel.translation},
                                                    {"Id", noteLabelId.ToString()},
                                                    {"version", "1"}
                                                }}, doc => doc["Id"] + "|" + doc["version"]);

                    // Same EAV layout as the rebuild path: title and note point at their document
                    // Ids, and the image row uses -1 with the file name as its value.
                    FoundationsGuideDAL.InsertChapterEAVData(newChapterId, eavMaster.TitleId, headingLabelId,
                                        newchapter["Heading"].ToString());
                    FoundationsGuideDAL.InsertChapterEAVData(newChapterId, eavMaster.ImgUrlId, -1, newchapter["ImgUrl"].ToString());
                    FoundationsGuideDAL.InsertChapterEAVData(newChapterId, eavMaster.NoteId, noteLabelId, newchapter["Note"].ToString());
                    FoundationsGuideDAL.InsertSectionChapterLookup(sectionId, newChapterId);
                }

                bool isKeyboardShortcuts = ElasticSearchBL.IndexExists(contentGuideIndexName);
                // 0 means the section does not exist. The section and its single chapter are then
                // created together.
                sectionId = FoundationsGuideDAL.IsSectionExist("Keyboard Shortcuts");
                if (sectionId == 0)
                {
                    string sectionName = "Keyboard Shortcuts";
                    // Appends the section after the current highest display order. For example, a
                    // maximum of 6 places it at 7.
                    int displayOrder = FoundationsGuideDAL.GetDisplayOrderMaxForContentSection() + 1;
                    sectionId = FoundationsGuideDAL.InsertContentGuideSection(sectionName, currentcontentGuide.Id, DateTime.Now, DateTime.Now, default, "", "", default, displayOrder);
                    var newchapter = new Dictionary<string, object> {
                                                                        { "fk_section", sectionId },
                                                                        { "Heading", "Keyboard Shortcuts in Foundations" },
                                                                        { "ImgUrl", "KeyboardShortcuts.jpg" },
                                                                        { "Note", KeyboardShortcutsNote }
                                                                    };

                    DTO_Localized chapterHeadingLabel = new DTO_Localized
                    {
                        language = LANGUAGE_ENGLISH,
                        translation = CleanCData(newchapter["Heading"].ToString())
                    };
                    int chapterId = FoundationsGuideDAL.InsertContentGuideChapter(newchapter["Heading"].ToString(), -1, DateTime.Now, DateTime.Now);

                    DTO_Localized chapterNoteLabel = new DTO_Localized
                    {
                        language = LANGUAGE_ENGLISH,
                        translation = newchapter["Note"].ToString()
                    };

                    // Continues from where the Drilldown block left the counter, so the two
                    // chapters never share Ids within one run.
                    int chapterHeadingLabelId = globalEsId++;
                    int chapterNoteLabelId = globalEsId++;

                    ElasticSearchBL.BulkIndexDocumentsAsync(contentGuideIndexName, new List<Dictionary<string, string>>
                                {
                                                new Dictionary<string, string>
                                                {
                                                    {LANGUAGE_ENGLISH, chapterHeadingLabel.translation},
                                                    {"Id", chapterHeadingLabelId.ToString()},
                                                    {"version", "1"}
                                                },
                                                new Dictionary<string, string>
                                                {
                                                    {LANGUAGE_ENGLISH, chapterNoteLabel.translation},
                                                    {"Id", chapterNoteLabelId.ToString()},
                                                    {"version", "1"}
                                                }}, doc => doc["Id"] + "|" + doc["version"]);

                    FoundationsGuideDAL.InsertChapterEAVData(chapterId, eavMaster.TitleId, chapterHeadingLabelId,
                        newchapter["Heading"].ToString());
                    FoundationsGuideDAL.InsertChapterEAVData(chapterId, eavMaster.ImgUrlId, -1, newchapter["ImgUrl"].ToString());
                    FoundationsGuideDAL.InsertChapterEAVData(chapterId, eavMaster.NoteId, chapterNoteLabelId, newchapter["Note"].ToString());
                    FoundationsGuideDAL.InsertSectionChapterLookup(sectionId, chapterId);
                }

            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, "FoundationsGuideBL.r2InsertContent");
                TracerHelper.Error($"r2InsertContent: Exception: {ex.Message}", "Platform", "R2InsertContent");
                throw;
            }
        }

        /// <summary>
        /// Looks up by title on every call and does not use the guide cache.
        /// </summary>
        public static DTO_FoundationsContentGuide GetFoundationsGuide()
        {
            return FoundationsGuideDAL.GetContentGuideByName(GUIDE_TITLE);
        }
        /// <summary>
        /// Strips CDATA markers, trims, removes tabs, drops lines that hold only spaces or tabs,
        /// then turns br tags into CRLF. Because br conversion runs after blank-line removal,
        /// "&lt;br/&gt;&lt;br/&gt;" still yields an empty line, which standardizeMarkdown later
        /// keeps as a spacer. For example, "&lt;![CDATA[\n\tA&lt;br/&gt;B]]&gt;" becomes "A\r\nB".
        /// Null or whitespace input returns "".
        /// </summary>
        private static string CleanCData(string input)
        {
            if (string.IsNullOrWhiteSpace(input)) return string.Empty;

            // 1️⃣ Remove CDATA markers
            string cleaned = Regex.Replace(input, @"<!\[CDATA\[|\]\]>", "").Trim();

            // 2️⃣ Remove all tab characters
            cleaned = Regex.Replace(cleaned, @"\t", "");

            // 3️⃣ Remove any leading empty lines (lines that contain only spaces/tabs or newlines at the start)
            cleaned = Regex.Replace(cleaned, @"^[ \t]*\r?\n", "", RegexOptions.Multiline);

            // 4️⃣ Convert <br/> tags to newlines
            cleaned = Regex.Replace(cleaned, @"<br\s*/?>", "\r\n", RegexOptions.IgnoreCase);

            return cleaned;
        }
        /// <summary>
        /// Adds a space after closing emphasis or code markers that run straight into a letter or
        /// digit, so "**Bold**text" becomes "**Bold** text". Numbered-list markers at line start
        /// are escaped so they render as plain text: "1. Step" becomes "1\. Step" and "2) Item"
        /// becomes "2\) Item". Null or empty input is returned unchanged.
        /// </summary>
        public static string standardizeMarkdown(string markdown)
        {
            if (string.IsNullOrEmpty(markdown)) return markdown;

            string standardized = markdown;

            standardized = Regex.Replace(standardized, @"(\*\*[^*\n]+?\*\*)(?=[\p{L}\p{N}])", "$1 ");
            standardized = Regex.Replace(standardized, @"(__[^_\n]+?__)(?=[\p{L}\p{N}])", "$1 ");
            standardized = Regex.Replace(standardized, @"(\*[^*\n]+?\*)(?=[\p{L}\p{N}])", "$1 ");
            standardized = Regex.Replace(standardized, @"(_[^_\n]+?_)(?=[\p{L}\p{N}])", "$1 ");
            standardized = Regex.Replace(standardized, @"(~~[^~\n]+?~~)(?=[\p{L}\p{N}])", "$1 ");
            standardized = Regex.Replace(standardized, @"(`[^`\n]+?`)(?=[\p{L}\p{N}])", "$1 ");
            //escapes numbered list
            standardized = Regex.Replace(standardized, @"^(\d+)\.", @"$1\.", RegexOptions.Multiline);
            // Lines already escaped by the previous replacement have a backslash after the digits
            // and do not match again. This one handles the ")" form, where the replacement places
            // a literal backslash between the number and the marker.
            standardized = Regex.Replace(standardized, @"^(\d+)([.)])", @"$1\$2", RegexOptions.Multiline);
            //adds new lines handling pararaph <break/>
            standardized = Regex.Replace(standardized, @"\r\n", "  \n");
            // Each CRLF has already become "  \n", which is a Markdown hard break. Two breaks in a
            // row would collapse, so a &nbsp; line is put between them. For example, "a\r\n\r\nb"
            // becomes "a  \n&nbsp;  \nb". A bare "\n" without "\r" is left unchanged.
            standardized = Regex.Replace(standardized, @"(  \n){2}", "  \n&nbsp;  \n");
            return standardized;
        }

        /// <summary>
        /// Builds a chapter object from its EAV values, keyed by the name of the EAV enum member
        /// for each attribute.
        /// </summary>
        public static DTO_FoundationsContentGuideChapter GetFoundationsGuideChapterDetails(int chapterId)
        {
            Dictionary<string, DTO_FoundationsGuideEAVData> chapterLineItems = GetLineItems(chapterId);
            return new DTO_FoundationsContentGuideChapter(chapterId, chapterLineItems);
        }

        private static Dictionary<string, DTO_FoundationsGuideEAVData> GetLineItems(int chapterId)
        {
            Dictionary<string, DTO_FoundationsGuideEAVData> chapterLineItems = new Dictionary<string, DTO_FoundationsGuideEAVData>();
            Dictionary<string, DTO_FoundationsGuideEAVData> lineItems = GetSimpleEAVData(chapterId);
            Dictionary<string, DTO_FoundationsGuideEAVData> lineitemstranslations = GetComplexEAVData(chapterId);

            // Merges simple and complex items into one dictionary. The final ToDictionary throws
            // ArgumentException if the same attribute name appears in both sets.
            chapterLineItems = lineItems.ToDictionary(s => s.Key, s => s.Value)
                .Concat(lineitemstranslations.ToDictionary(s => s.Key, s => s.Value))
                .ToDictionary(s => s.Key, s => s.Value);
            return chapterLineItems;
        }

        /// <summary>
        /// Main read path for published chapter text. The cache is checked under the lock, and the
        /// published guide version is read on every call. On a miss it loads the EAV rows, finds
        /// for each translation key the highest index version not above the guide version, and
        /// fetches that text. It then strips query strings from plain values and caches the list.
        /// </summary>
        public static List<DTO_FoundationsGuideEAVData> GetChapterItems(int chapterId, string language = "en")
        {
            List<DTO_FoundationsGuideEAVData> result = null;
            lock (cachedChaptersLock)
            {
                cached_FoundationsGuideChapters.TryGetValue((chapterId, language), out result);
            }

            // Read even on a cache hit. After a publish, the caches are replaced, so a miss
            // fetches with the new version.
            int version = FoundationsGuideDAL.GetGuideVersion();

            if (result == null)
            {
                result = FoundationsGuideDAL.GetPublishedEAVData(chapterId, language, version);

                // Keys are quoted for the SQL IN list, for example 5 becomes '5', because Id is a
                // keyword field. Rows with a null key or -1 are plain values and are not looked
                // up.
                List<string> docIdVersions = result
                    .Where(x => x.Translation_key != null && x.Translation_key != -1)
                    .Select(x => $"'{x.Translation_key}'")
                    .ToList();

                // When no row has a translation key, both the lookup and the query-string
                // stripping below are skipped, and the rows are cached as loaded.
                if (docIdVersions.Count > 0)
                {
                    // Draft documents use version 10000, so with a published version such as 3
                    // this returns 3 for a label whose versions are 1, 3 and 10000.
                    var maxVersionQuery = $"SELECT Id, max(version) AS version FROM {contentGuideIndexName} WHERE Id in ( {string.Join(", ", docIdVersions)} ) AND version <= {version} GROUP BY Id";
                    var maxVersionResult = Foundations.CoreQuery.ElasticSearchDAL.ExecuteElasticSQLQueryAsync(maxVersionQuery).Result;
                     
                   // Turns each (Id, highest version) pair into an exact match, so the next query
                   // returns one text per label.
                   var conditions = maxVersionResult.resultData
                    .Select(x => $"( Id = '{x["Id"]}' AND version = '{x["version"]}' )")
                    .ToList();

                    if (conditions.Count > 0)
                    {
                        // The language is quoted as a column identifier, with embedded double
                        // quotes doubled, so "en" becomes "\"en\"". The same language string is
                        // used below to read the value out of each result row.
                        string languageColumn = "\"" + (language ?? string.Empty).Replace("\"", "\"\"") + "\"";
                        var versionedQuery = $"SELECT Id, version, {languageColumn} FROM {contentGuideIndexName} WHERE ( {string.Join(" OR ", conditions)} )";
                        var versionedResult = Foundations.CoreQuery.ElasticSearchDAL.ExecuteElasticSQLQueryAsync(versionedQuery).Result;

                        // Fill in translations from versioned result
                        for (int index = 0; index < result.Count; index++)
                        {
                            DTO_FoundationsGuideEAVData item = result[index];
                            if (item.Translation_key != null && item.Translation_key != -1)
                            {
                                // Int32.Parse throws on an Id that is not numeric. A key with no
                                // matching document leaves the value loaded from the database.
                                var translation = versionedResult.resultData
                                    .FirstOrDefault(x => Int32.Parse((string)x["Id"]) == item.Translation_key);

                                if (translation != null)
                                {
                                    item.Value = (string)translation[language];
                                }
                            }
                            // Translation key -1 marks a plain value such as an image URL, and
                            // anything after the first "?" is removed. For example, "pic.png?v=2"
                            // becomes "pic.png".
                            if (item.Translation_key == -1 && !string.IsNullOrEmpty(item.Value))
                            {
                                item.Value = item.Value.Split('?')[0];
                            }
                        }
                    }
                    else
                    {
                        // if no translations needed, just clean the URL params
                        for (int index = 0; index < result.Count; index++)
                        {
                            DTO_FoundationsGuideEAVData item = result[index];
                            if (item.Translation_key == -1 && !string.IsNullOrEmpty(item.Value))
                            {
                                item.Value = item.Value.Split('?')[0];
                            }
                        }
                    }
                }
                // Stores the result even when it is empty, so later calls for this chapter and
                // language skip the database and index until a publish resets the cache.
                lock (cachedChaptersLock)
                {
                    cached_FoundationsGuideChapters[(chapterId, language)] = result;
                }
            }
            

            return result;
        }

        /// <summary>
        /// Same resolution as GetChapterItems, but without a version limit and without caching, so
        /// a version 10000 draft wins over published text. Every row's key goes into the IN list,
        /// including -1. First() throws InvalidOperationException when a translated row has no
        /// document in the result.
        /// </summary>
        public static List<DTO_FoundationsGuideEAVData> GetChapterDraftItems(int chapterId, string language = "en")
        {
            List<DTO_FoundationsGuideEAVData> chapterItems = null;

            chapterItems = FoundationsGuideDAL.GetDraftEAVData(chapterId, language);

            var maxVersionQuery = $"SELECT Id, max(version) AS version FROM {contentGuideIndexName} WHERE Id in ( {string.Join(", ", chapterItems.Select(x => "'" + x.Translation_key.ToString() + "'"))} ) GROUP BY Id   ";
            var maxVersionResult = Foundations.CoreQuery.ElasticSearchDAL.ExecuteElasticSQLQueryAsync(maxVersionQuery).Result;

            var conditions = maxVersionResult.resultData
                .Select(x => "( Id = '" + x["Id"]?.ToString() + "' AND version = '" + x["version"]?.ToString() + "' )")
                .ToList();
            string languageColumn = "\"" + (language ?? string.Empty).Replace("\"", "\"\"") + "\"";
            var versionedQuery = $"SELECT Id, version, {languageColumn} FROM {contentGuideIndexName} WHERE ( {string.Join(" OR ", conditions)} )";

            var translations = Foundations.CoreQuery.ElasticSearchDAL.ExecuteElasticSQLQueryAsync(versionedQuery).Result;
            for (int index = 0; index < chapterItems.Count; index++)
            {
                DTO_FoundationsGuideEAVData item = chapterItems[index];
                if (item.Translation_key != null && item.Translation_key != -1)
                {
                    // Takes the first result row whose Id matches. The grouped query returns one
                    // highest version per Id, so that is the latest text, draft or published.
                    item.Value = (string)translations.resultData.Where(x => Int32.Parse((string)x["Id"]) == item.Translation_key).First()[language];
                }

                if (item.Translation_key == -1 && !string.IsNullOrEmpty(item.Value))
                {
                    item.Value = item.Value.Split('?')[0];
                }
            }

            return chapterItems;
        }

        /// <summary>
        /// Saves edited text as draft documents. Each translated item is indexed under key
        /// "Id|10000", so saving again overwrites the same draft instead of adding a version. The
        /// text is written to the English field. Items with a null or -1 translation key are not
        /// written here.
        /// </summary>
        public static bool UpdateChapterDraftItems(int chapterId, List<DTO_FoundationsGuideEAVData> updatedChapterItems, string language = "en")
        {
            var indexDocumentsToUpdate = updatedChapterItems.Where(y => y.Translation_key != null && y.Translation_key != -1).Select(x => new Dictionary<string, string>
            {
                {LANGUAGE_ENGLISH, x.Value},
                {"Id", x.Translation_key.ToString()},
                {"version", "10000"}
            }).ToList();

            ElasticSearchBL.BulkIndexDocumentsAsync(contentGuideIndexName, indexDocumentsToUpdate, doc => doc["Id"] + "|" + doc["version"]);

            return true;
        }

        /// <summary>
        /// Keys each complex row by the name of its EAV enum member. The value is built from
        /// GetLabelTranslations for the row's translation key. Two rows with the same EAV id make
        /// ToDictionary throw.
        /// </summary>
        private static Dictionary<string, DTO_FoundationsGuideEAVData> GetComplexEAVData(int chapterID)
        {
            Dictionary<string, DTO_FoundationsGuideEAVData> chapterComplexCPS = new Dictionary<string, DTO_FoundationsGuideEAVData>();
            List<DTO_FoundationsGuideEAVData> chapterComplexCPSs = new List<DTO_FoundationsGuideEAVData>();
            chapterComplexCPSs = FoundationsGuideDAL.GetComplexEAVData(chapterID);
            chapterComplexCPS = chapterComplexCPSs
                .Select(cgceavd => new KeyValuePair<string, DTO_FoundationsGuideEAVData>(((EAV)cgceavd.EAVId).ToString(),
                DTO_FoundationsGuideEAVData.Create(GetLabelTranslations(cgceavd.Translation_key))))
                .ToDictionary(content => content.Key, content => content.Value);
            return chapterComplexCPS;
        }

        /// <summary>
        /// Same keying as the complex version, but the stored value is wrapped directly without any
        /// translation lookup.
        /// </summary>
        private static Dictionary<string, DTO_FoundationsGuideEAVData> GetSimpleEAVData(int chapterID)
        {
            Dictionary<string, DTO_FoundationsGuideEAVData> chapterSimpleCPS = new Dictionary<string, DTO_FoundationsGuideEAVData>();
            List<DTO_FoundationsGuideEAVData> chapterSimpleCPSs = new List<DTO_FoundationsGuideEAVData>();
            chapterSimpleCPSs = FoundationsGuideDAL.GetSimpleEAVData(chapterID);
            chapterSimpleCPS = chapterSimpleCPSs
                .Select(cgceavd => new KeyValuePair<string, DTO_FoundationsGuideEAVData>(((EAV)cgceavd.EAVId).ToString(),
                DTO_FoundationsGuideEAVData.Create(cgceavd.Value)))
                .ToDictionary(content => content.Key, content => content.Value);

            return chapterSimpleCPS;
        }

        /// <summary>
        /// A null list from the data layer becomes an empty id list instead of null.
        /// </summary>
        public static List<int> GetChaptersforFoundationsGuide(int contentGuideId)
        {
            List<DTO_FoundationsContentGuideChapter> contentGuideChapters = new List<DTO_FoundationsContentGuideChapter>();
            List<int> contentGuideChapterIds = new List<int>();
            contentGuideChapters = FoundationsGuideDAL.GetChaptersforFoundationsGuide(contentGuideId);
            contentGuideChapterIds = contentGuideChapters != null ? contentGuideChapters.Select(c => c.Id).ToList() : contentGuideChapterIds;
            return contentGuideChapterIds;
        }

        /// <summary>
        /// Cached per (section, language). A null from the data layer is stored, but TryGetValue
        /// then yields null, so the next call queries again.
        /// </summary>
        public static List<DTO_FoundationsContentGuideChapter> GetChaptersForSection(int sectionId, string language = "en")
        {
            List<DTO_FoundationsContentGuideChapter> result = null;
            cached_FoundationsGuideSectionChapterLookups.TryGetValue((sectionId, language), out result);
            if (result == null)
            {
                result = FoundationsGuideDAL.GetChaptersForContentGuideAndSection(sectionId, language);
                cached_FoundationsGuideSectionChapterLookups[(sectionId, language)] = result;
            }
            return result;
        }

        /// <summary>
        /// Returns sections keyed by id and ordered by DisplayOrder. Sections come from the guide
        /// object when it already has them, otherwise from the database. The sorted list is written
        /// back onto the guide object so later calls reuse it. GetContentGuide is called without a
        /// language, so for a language other than "en" the guide is fetched from, and cached under,
        /// the "en" key.
        /// </summary>
        public static Dictionary<int, DTO_FoundationsContentGuideSection> GetFoundationsGuideSections(int foundationsGuideId, string language = "en")
        { 
            List<DTO_FoundationsContentGuideSection> foundationsGuideSections = null;
            Dictionary<int, DTO_FoundationsContentGuideSection> result = null;

            DTO_FoundationsContentGuide contentGuide = null;
            cached_FoundationsGuides.TryGetValue((foundationsGuideId, language), out contentGuide);
            if (contentGuide == null)
            {
                contentGuide = GetContentGuide(foundationsGuideId);
            }

            if (contentGuide.Sections == null || contentGuide.Sections.Count == 0)
            {
                foundationsGuideSections = FoundationsGuideDAL.GetFoundationsGuideSections(foundationsGuideId);

            }
            else
            {
                foundationsGuideSections = contentGuide.Sections;
            }
            
            if (foundationsGuideSections != null)
            {
                // Sorting before building the dictionary keeps insertion order by DisplayOrder,
                // which enumerating a Dictionary generally reflects while nothing has been removed
                // from it.
                List<DTO_FoundationsContentGuideSection> sortedList = foundationsGuideSections.OrderBy(s => s.DisplayOrder).ToList();
                result = sortedList.ToDictionary(content => content.Id, content => content);
                contentGuide.Sections = sortedList;
            }
            
            return result;
        }

        /// <summary>
        /// Only non-null results are cached, so a missing guide is looked up again on the next
        /// call.
        /// </summary>
        public static DTO_FoundationsContentGuide GetContentGuide(int id, string language = "en")
        {
            DTO_FoundationsContentGuide result = null;
            cached_FoundationsGuides.TryGetValue((id, language), out result);

            if (result != null)
            {
                return result;
            }

            result = FoundationsGuideDAL.GetContentGuide(id);
            if (result != null)
            {
                cached_FoundationsGuides[(id, language)] = result;
            }

            return result;
        }

        public static List<DTO_Localized> GetTranslationsForGuide(int foundationsGuideId, string language)
        {
            List<DTO_Localized> result = new List<DTO_Localized>();
            result = FoundationsGuideDAL.GetTranslationsForGuide(foundationsGuideId, language);
            return result;
        }

        public static DTO_FoundationsGuideLabel GetLabelTranslations(int? labelID)
        {
            // Builds a new DTO_FoundationsGuideLabel with its default values and returns it.
            DTO_FoundationsGuideLabel result = new DTO_FoundationsGuideLabel();
            return result;
        }

        /// <summary>
        /// Writes one audit row inside a read-committed transaction. The scope is completed only
        /// when the data layer returns an id of 1 or more, so a return of 0 or -1 lets the dispose
        /// roll back. Exceptions are logged and rethrown. The return value is the data layer's
        /// result, or -1 if it was not reached.
        /// </summary>
        public static int AddContentGuideAudit(string userId, ContentGuideAuditType auditType, string auditMessage, string auditedOn, string source, string sessionid = null)
        {
            int response = -1;
            try
            {
                using (TransactionScope ts = new TransactionScope(TransactionScopeOption.Required, CreateReadCommitedTransactionOptions()))
                {
                    DateTime auditTime;
                    // An unparseable or null audit time falls back to the local current time.
                    if (!DateTime.TryParse(auditedOn, out auditTime))
                        auditTime = DateTime.Now;

                    DTO_ContentGuideAudit contentGuideAudit = new DTO_ContentGuideAudit()
                    {
                        UserId = IsNullOrEmpty(userId) ? "None" : userId,
                        SessionId = sessionid ?? "-internal-",
                        AuditType = auditType,
                        AuditedOn = auditTime,
                        AuditMessage = auditMessage,
                        Source = source
                    };

                    response = FoundationsGuideDAL.AddContentGuideAudit(contentGuideAudit);
                    if (response >= 1)
                        ts.Complete();
                }
            }
            catch (Exception axe)
            {
                ErrorHandler.AppHandleError(axe, "Content Guide Audit Module " + auditType.ToString());
                throw;
            }
            return response;
        }

        /// <summary>
        /// Formats a user tag for audit messages. For example, user 12 with first name A and last
        /// name B gives "[HLUser:12|A B]". Null gives "[HLUser:-1|(Unknown - Check Security)]".
        /// </summary>
        public static string GetAuditStringForUser(DTO_User userobject)
        {
            if (userobject != null)
                return String.Format("[HLUser:{0}|{1}]", userobject.Id,
                    (userobject.FirstName + " " + userobject.LastName));
            else
                return String.Format("[HLUser:{0}|{1}]", -1,
                    ("(Unknown - Check Security)"));
        }

        /// <summary>
        /// Reads the database name from a connection string, trying "Initial Catalog" and then
        /// "Database". DbConnectionStringBuilder matches keys case-insensitively. If neither key is
        /// present it returns null, and string.Format then produces a name starting with
        /// "_contentguide_".
        /// </summary>
        private static string GetInitialCatalog(string connectionString)
        {
            var builder = new System.Data.Common.DbConnectionStringBuilder
            {
                ConnectionString = connectionString
            };

            // Check for both spellings
            if (builder.TryGetValue("Initial Catalog", out var db))
                return db?.ToString(); 
         
            if (builder.TryGetValue("Database", out var db2))
                return db2?.ToString();  
            return null;
        }

        // ✅ CHAPTER LOCK BUSINESS LOGIC METHODS

        /// <summary>
        /// Acquire a lock on a chapter for editing
        /// </summary>
        /// <param name="chapterId">Chapter ID to lock</param>
        /// <param name="userId">User acquiring the lock</param>
        /// <returns>Lock response with success/failure and conflict info if applicable</returns>
        public static DTO_LockResponse AcquireChapterLock(int chapterId, string userId)
        {
            try
            {
                // Basic validation
                if (string.IsNullOrWhiteSpace(userId))
                {
                    return DTO_LockResponse.CreateError("User ID is required", "INVALID_USER");
                }

                // Check if chapter exists and get current lock status
                var existingLock = FoundationsGuideDAL.GetChapterLock(chapterId);
                // A null lock record is treated as a missing chapter, so the data layer is
                // expected to return a record for every existing chapter, locked or not.
                if (existingLock == null)
                {
                    return DTO_LockResponse.CreateError("Chapter not found", "CHAPTER_NOT_FOUND");
                }

                // Check for expired locks (5 minute default timeout)
                if (existingLock.IsLocked(5) && existingLock.LockedBy != userId)
                {
                    // A conflict is returned only for a live lock held by another user. The
                    // caller's own lock or an expired lock falls through and is acquired again.
                    return DTO_LockResponse.CreateConflict(existingLock);
                }

                // Attempt to acquire the lock
                bool success = FoundationsGuideDAL.AcquireChapterLock(chapterId, userId);
                
                if (success)
                {
                    // Built from local UtcNow values instead of being read back from the database.
                    var newLock = new DTO_ChapterLock
                    {
                        ChapterId = chapterId,
                        LockedBy = userId,
                        LockedAt = DateTime.UtcNow,
                        LastActivityAt = DateTime.UtcNow
                    };
                    return DTO_LockResponse.CreateSuccess(newLock);
                }
                else
                {
                    // Lock acquisition failed - someone else got it first
                    var currentLock = FoundationsGuideDAL.GetChapterLock(chapterId);
                    return DTO_LockResponse.CreateConflict(currentLock);
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, "FoundationsGuideBL.AcquireChapterLock");
                return DTO_LockResponse.CreateError("Failed to acquire lock: " + ex.Message, "LOCK_ERROR");
            }
        }

        /// <summary>
        /// Refresh an existing lock to extend expiration
        /// </summary>
        /// <param name="chapterId">Chapter ID</param>
        /// <param name="userId">User refreshing the lock</param>
        /// <returns>Lock response with updated lock info or error</returns>
        public static DTO_LockResponse RefreshChapterLock(int chapterId, string userId)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(userId))
                {
                    return DTO_LockResponse.CreateError("User ID is required", "INVALID_USER");
                }

                // Succeeds only when the data layer extends a lock held by this user.
                bool success = FoundationsGuideDAL.RefreshChapterLock(chapterId, userId);
                
                if (success)
                {
                    var currentLock = FoundationsGuideDAL.GetChapterLock(chapterId);
                    return DTO_LockResponse.CreateSuccess(currentLock);
                }
                else
                {
                    // Check if lock exists but owned by someone else or expired
                    var existingLock = FoundationsGuideDAL.GetChapterLock(chapterId);
                    // On failure, a lock held by another user gives a conflict, and an expired
                    // lock of this user gives LOCK_EXPIRED. Any other case, including a live lock
                    // of this user that still could not be refreshed, ends as LOCK_NOT_FOUND.
                    if (existingLock != null)
                    {
                        if (existingLock.LockedBy != userId)
                        {
                            return DTO_LockResponse.CreateConflict(existingLock);
                        }
                        else if (existingLock.IsExpired(5))
                        {
                            return DTO_LockResponse.CreateError("Lock has expired", "LOCK_EXPIRED");
                        }
                    }
                    
                    return DTO_LockResponse.CreateError("Lock not found", "LOCK_NOT_FOUND");
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, "FoundationsGuideBL.RefreshChapterLock");
                return DTO_LockResponse.CreateError("Failed to refresh lock: " + ex.Message, "LOCK_ERROR");
            }
        }

        /// <summary>
        /// Release a lock on a chapter
        /// </summary>
        /// <param name="chapterId">Chapter ID</param>
        /// <param name="userId">User releasing the lock</param>
        /// <returns>Lock response indicating success or failure</returns>
        public static DTO_LockResponse ReleaseChapterLock(int chapterId, string userId)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(userId))
                {
                    return DTO_LockResponse.CreateError("User ID is required", "INVALID_USER");
                }

                bool success = FoundationsGuideDAL.ReleaseChapterLock(chapterId, userId);
                
                if (success)
                {
                    return new DTO_LockResponse
                    {
                        Success = true,
                        Message = "Lock released successfully"
                    };
                }
                else
                {
                    // Check if lock exists but not owned by this user
                    var existingLock = FoundationsGuideDAL.GetChapterLock(chapterId);
                    // A lock held by another user is reported as such. A free lock or a lock of
                    // this user that was not released gives LOCK_NOT_FOUND.
                    if (existingLock != null && existingLock.LockedBy != null && existingLock.LockedBy != userId)
                    {
                        return DTO_LockResponse.CreateError("Cannot release lock owned by another user", "LOCK_OWNED_BY_ANOTHER_USER");
                    }
                    
                    return DTO_LockResponse.CreateError("Lock not found or already released", "LOCK_NOT_FOUND");
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, "FoundationsGuideBL.ReleaseChapterLock");
                return DTO_LockResponse.CreateError("Failed to release lock: " + ex.Message, "LOCK_ERROR");
            }
        }

        /// <summary>
        /// Get current lock status for a chapter
        /// </summary>
        /// <param name="chapterId">Chapter ID</param>
        /// <returns>Lock information or null if no lock exists</returns>
        public static DTO_ChapterLock GetChapterLockStatus(int chapterId)
        {
            try
            {
                // Null here, whether from the data layer or from the catch below, means no lock
                // information.
                var lockInfo = FoundationsGuideDAL.GetChapterLock(chapterId);
                
                // Clean up expired locks automatically when checking status
                if (lockInfo != null && lockInfo.IsExpired(5) && lockInfo.LockedBy != null)
                {
                    // Auto-release expired lock
                    FoundationsGuideDAL.ReleaseChapterLock(chapterId, lockInfo.LockedBy);
                    // Clears the returned object to match the release just made, so callers see
                    // the chapter as free without a second read.
                    lockInfo.LockedBy = null;
                    lockInfo.LockedAt = null;
                    lockInfo.LastActivityAt = null;
                }
                
                return lockInfo;
            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, "FoundationsGuideBL.GetChapterLockStatus");
                return null;
            }
        }

        /// <summary>
        /// Clean up expired locks across the system
        /// </summary>
        /// <returns>Number of locks that were cleaned up</returns>
        public static int CleanupExpiredChapterLocks()
        {
            try
            {
                // Returns the data layer's count. An exception is logged and counted as 0.
                return FoundationsGuideDAL.CleanupExpiredChapterLocks();
            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, "FoundationsGuideBL.CleanupExpiredChapterLocks");
                return 0;
            }
        }

        public static bool UpdateDraftImageURL(int chapterId, string newUrl)
        {
            return FoundationsGuideDAL.UpdateDraftImageURL(chapterId, newUrl);
        }

        /// <summary>
        /// Promotes draft text and draft images to a new published version. It computes the new
        /// version number, re-indexes each draft document under it and deletes the draft copy,
        /// resets the three caches, and moves draft image files into the published folder. It then
        /// writes the new version to the EAV rows and the guide table, which GetChapterItems reads
        /// on its next call.
        /// </summary>
        public static bool PublishEdits()
        {
            
            // Get all of the entries with version 10000
            var result = Foundations.CoreQuery.ElasticSearchDAL.GetDocumentsToPublish(contentGuideIndexName).Result;

            // Get the draft entries from the EAVMaster/Data tables
            var entriesToUpdate = FoundationsGuideDAL.GetDocumentsToPublish();

            // Must be read before the loop below indexes documents under the new version;
            // otherwise the new version would itself become the published maximum.
            int currentPublishedVersion = GetCurrentPublishedVersion(contentGuideIndexName);
            int highestVersion = FoundationsGuideDAL.GetHighestVersion();
            // One more than the larger of the index's published maximum and the database's highest
            // version. For example, 3 and 5 give 6.
            int newVersion = currentPublishedVersion > highestVersion ? currentPublishedVersion + 1 : highestVersion + 1;

            // Each draft "Id|10000" is re-indexed as "Id|6" (for version 6) with the same English
            // text, then the draft key is deleted.
            foreach (var entry in result.resultData)
            {
                // Create a new entry in elastic search under the new version number
                ElasticSearchBL.BulkIndexDocumentsAsync(contentGuideIndexName, new List<Dictionary<string, string>>
                {
                    new Dictionary<string, string>
                    {
                        {LANGUAGE_ENGLISH, entry[LANGUAGE_ENGLISH].ToString()},
                        {"Id", entry["Id"].ToString()},
                        {"version", newVersion.ToString()}
                    }}, doc => doc["Id"] + "|" + doc["version"]);

                // Delete the 10000 entry for now but there may be versioning in the future
                ElasticSearchBL.BulkDeleteDocuments(contentGuideIndexName, new List<string> { entry["Id"]?.ToString() + "|" + entry["version"]?.ToString() });
            }

            // Clear the cache to ensure that up to date information is displayed
            cached_FoundationsGuides = new Dictionary<(int, string), DTO_FoundationsContentGuide>();
            cached_FoundationsGuideSectionChapterLookups = new Dictionary<(int, string), List<DTO_FoundationsContentGuideChapter>>();
            cached_FoundationsGuideChapters = new Dictionary<(int, string), List<DTO_FoundationsGuideEAVData>>();

            // Images stored in the draft folder need to be moved to the published folder on the front end
            foreach (dynamic row in entriesToUpdate)
            {
                string draftPath = row.Value;
                // Removes the "\draft\" path segment from the stored value. The file name alone
                // decides the source in app/tutorial/draft and the target in app/tutorial, both
                // under the current directory.
                var newPath = draftPath.Replace(@"\draft\", "");
                var destinationPath = Path.Combine(Directory.GetCurrentDirectory(), "app", "tutorial", Path.GetFileName(newPath));
                var oldPath = Path.Combine(Directory.GetCurrentDirectory(), "app", "tutorial", "draft", Path.GetFileName(draftPath));

                // Move the image from draft to the published folder
                if (File.Exists(oldPath))
                {
                    // Copy with overwrite and then delete acts as a move that replaces an existing
                    // published image of the same name. A missing draft file is skipped, but the
                    // stored path is still rewritten.
                    File.Copy(oldPath, destinationPath, true);
                    File.Delete(oldPath);
                }

                // Point the entry at the published folder
                row.Value = newPath;
            }

            // Update last modified and version number on the FoundationsGuide table
            bool response = FoundationsGuideDAL.UpdateAllDocumentVersions(entriesToUpdate, newVersion);

            // Update the current version number in the guide table
            FoundationsGuideDAL.UpdateGuideVersion(newVersion);

            return true;
        }

        /// <summary>
        /// Gets the current published version number from Elasticsearch
        /// Published documents have versions less than 10000
        /// </summary>
        /// <param name="indexName">Elasticsearch index name</param>
        /// <returns>The maximum published version number, or 1 if none found</returns>
        private static int GetCurrentPublishedVersion(string indexName)
        {
            // Query to find the maximum version number other than 10000 (draft documents)
            string query = $"SELECT MAX(version) as MaxVersion FROM \"{indexName}\" WHERE version != 10000";

            // Stays 1 when the query finds no row or its value does not parse as an integer.
            int currentVersion = 1; // Default to version 1 if no published content exists

            var result = Foundations.CoreQuery.ElasticSearchDAL.ExecuteElasticSQLQueryAsync(query).Result;

            int parsedVersion;
            // Rows is checked for emptiness, while the aggregate is read from the first entry of
            // resultData.
            if (result != null && result.Rows.Count > 0)
            {
                if (int.TryParse(result.resultData[0]["MaxVersion"].ToString(), out parsedVersion))
                {
                    currentVersion = parsedVersion;
                }
            }

            return currentVersion;
        }
    }
}
