using Newtonsoft.Json.Linq;
using Xunit;

namespace Foundations.ProgramTests
{
    /// <summary>
    /// The report jobs over HTTP (jobs.md J12–J23), over the visits of ReportData.
    /// </summary>
    [Collection("Site")]
    public class ReportJobTests
    {
        private readonly Site site;

        public ReportJobTests(Site site) => this.site = site;

        [Fact]
        public async Task J13_RunningAReport_GivesItsTableOfTheSumPerSite()
        {
            (int visualUnitId, int workspaceId, _) = await ReportData.Make(site);
            JObject run = await site.Call(HttpMethod.Post, "/API/v3/visualunit/executeTable",
                Site.Form(("visualUnitId", visualUnitId.ToString()), ("dashBoardId", workspaceId.ToString())), await site.AdminToken());
            Assert.Equal(2, (int)run["data"]["totalRows"]);
            Assert.Contains("<tr><td>North</td><td class='vu-measure'>30</td></tr><tr><td>South</td><td class='vu-measure'>5</td></tr>", (string)run["data"]["dataDisplayAsHtml"]);
        }
    
        [Fact]
        public async Task J14_ANewReport_IsMadeInTheWorkspaceFromTheDefaultMeasures_FoundBySearch_AndDeleted()
        {
            (_, int workspaceId, string workspaceGuid) = await ReportData.Make(site);
            string admin = await site.AdminToken();
            JObject aggregates = await site.Call(HttpMethod.Post, "/API/v3/visualunit/GetAggregateList", new { hlDataType = (int)ValtaTo.Utilities.Helper.HLDataType.Number }, admin);
            Assert.Equal("Sum", (string)aggregates["data"]["AggregateList"].Single(aggregate => (bool)aggregate["Default"])["AggregateFunction"]);

            JObject created = await site.Call(HttpMethod.Post, "/API/v3/visualunit/Create", Site.Form(("VisualUnitId", "-1"), ("WorkspaceId", workspaceId.ToString())), admin);
            int newId = (int)created["data"]["newVisualUnitId"];
            Assert.StartsWith("New report", (string)created["data"]["newVisualUnitName"]);
            Assert.Equal(700, (int)created["data"]["newVU"]["MeasureList"].Single()["MetaDataId"]);
            Assert.Contains((await site.Call(HttpMethod.Get, "/API/v3/Workspace/" + workspaceGuid, token: admin))["data"]["VisualUnits"], unit => (int)unit["VisualUnitId"] == newId);
            Assert.Contains((await site.Call(HttpMethod.Post, "/API/v3/visualunit/search", Site.Form(("searchCriteria", "searchString"), ("searchValue", "by site")), admin))["data"],
                unit => (string)unit["name"] == "Minutes by site");

            Assert.True((bool)(await site.Call(HttpMethod.Delete, "/API/v3/visualunit/DeleteVisualUnit", Site.Form(("VisualUnitId", newId.ToString()), ("DashBoardId", workspaceId.ToString())), admin))["data"]["Value"]);
            Assert.DoesNotContain((await site.Call(HttpMethod.Get, "/API/v3/Workspace/" + workspaceGuid, token: admin))["data"]["VisualUnits"], unit => (int)unit["VisualUnitId"] == newId);
        }
    }
}
