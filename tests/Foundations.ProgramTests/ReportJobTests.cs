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
    }
}
