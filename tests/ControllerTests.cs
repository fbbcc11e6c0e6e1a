/*
 * Drives the host example's Web API routes end to end. Each test builds an HttpClient over an
 * in-memory HttpServer, configured by Program.Configure from a freshly loaded copy of the demo
 * data. It posts JSON to a route under the ChangeObjectValue prefix and checks the status code,
 * the response body or the rows written into DataStore.Current. Because that store is
 * process-wide, these tests rely on the assembly-wide switch that turns off parallel test runs.
 */
namespace CYVETIX.ChangeObjectValue.Tests
{
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Text;
    using System.Web.Http;
    using CYVETIX.ChangeObjectValue.Example;
    using Newtonsoft.Json.Linq;
    using update4u.SPS.DataLayer;
    using Xunit;

    /// <summary>
    /// Each route through the host example's configuration, with Web API's in-memory server.
    /// </summary>
    public class ControllerTests
    {
        /// <summary>
        /// Used both as the configure query parameter and as the prefill WidgetID, so both tests
        /// address the same widget.
        /// </summary>
        private const string Wizard = "11111111-1111-1111-1111-111111111111";
        private readonly HttpClient client;

        public ControllerTests()
        {
            // xUnit creates a new instance for each test, so every test reloads the demo data
            // before the server is configured.
            this.client = new HttpClient(new HttpServer(Program.Configure(TestStore.Load())));
        }

        [Fact]
        public void ConfigureWritesTheLayoutIntoTheTemplateOnce()
        {
            // Configure is posted twice and both calls must answer 204 No Content; the exact
            // property list checked below would fail if the second call added the layout again.
            Assert.Equal(HttpStatusCode.NoContent, this.Post("ConfigureChangeObjectValue?wizardID=" + Wizard, string.Empty).StatusCode);
            Assert.Equal(HttpStatusCode.NoContent, this.Post("ConfigureChangeObjectValue?wizardID=" + Wizard, string.Empty).StatusCode);

            var data = DataStore.Current.Data;
            // The layout is stored as JSON text in the first template row, so it is parsed back
            // before checking.
            var layout = JObject.Parse((string)data.Tables["PDRContentWidgetTemplateClassBase"].Rows[0]["DataModelExtention"]);
            Assert.Equal(
                new[] { "Comment", "NewTitle", "NewPriority", "NewDueDate", "NewOwner", "NewNote", "ObjectReferences" },
                layout["Properties"].Select(p => (string)p["Path"]));
            // The third property, NewPriority, must carry the type Int32.
            Assert.Equal("Int32", (string)layout["Properties"][2]["Type"]);
            Assert.Equal(
                new[] { "api/Lookup", "api/CYVETIX/ChangeObjectValue/UpdateObjectMultiValue", "api/CYVETIX/ChangeObjectValue/PrefillObjectMultiValue" },
                layout["Sources"].Select(s => (string)s["Path"]));
            // The custom template's diff must still hold exactly one added property, Remark.
            var diff = JObject.Parse((string)data.Tables["PDRContentWidgetTemplateCustom"].Rows[0]["DataModelExtentionDiff"]);
            Assert.Equal("Remark", (string)diff["Changes"]["Properties"]["Added"].Single()["Path"]);
        }

        [Fact]
        public void PrefillGivesTheSharedAndComputedValues()
        {
            var response = this.Post("PrefillObjectMultiValue", "{\"WidgetID\": \"" + Wizard + "\", \"ObjectIDs\": [\"44444444-0000-0000-0000-000000000001\", \"44444444-0000-0000-0000-000000000002\"]}");
            var values = JArray.Parse(response.Content.ReadAsStringAsync().Result);
            // Json.NET reads JSON integers as Int64, so the numeric prefill value is compared as
            // 2L.
            Assert.Equal(new object[] { 2L, "Checked on schema 42" }, values.Select(v => ((JValue)v["Value"]).Value));

            response = this.Post("PrefillObjectMultiValue", "{\"WidgetID\": \"" + Wizard + "\", \"ObjectIDs\": []}");
            // An empty ObjectIDs list must fail with a 500 whose body carries the error text.
            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            Assert.Contains("No objects were selected.", response.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void IsLicensedAnswersFalse()
        {
            Assert.Equal("false", this.Post("IsLicensed", string.Empty).Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void UpdateIsRefusedWithoutLicence()
        {
            // Only NewPriority is set, for one object; the mx-action header carries a JSON array
            // of IDs, and without a licence the call must end in a 500.
            var response = this.Post(
                "UpdateObjectMultiValue",
                "{\"ObjectReferences\": [{\"EntityName\": \"DemoTicketType\", \"ID\": \"44444444-0000-0000-0000-000000000001\"}], \"NewPriority\": 5}",
                "[\"33333333-3333-3333-3333-333333333333\", \"44444444-0000-0000-0000-000000000001\"]");
            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            Assert.Contains("There is no valid activation key", response.Content.ReadAsStringAsync().Result);
        }

        private HttpResponseMessage Post(string route, string json, string mxAction = null)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, "http://localhost/api/CYVETIX/ChangeObjectValue/" + route)
            {
                Content = new StringContent(json, Encoding.UTF8, "application/json"),
            };
            // The header is added only when a value is given, so most routes are called without
            // it.
            if (mxAction != null)
            {
                request.Headers.Add("mx-action", mxAction);
            }
            // Result blocks until the in-memory server has answered, which keeps each test
            // synchronous.
            return this.client.SendAsync(request).Result;
        }
    }
}
