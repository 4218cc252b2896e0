/*
 * Tests LabelDesignerClient without a network by giving it an HttpClient over RecordingHandler,
 * which records each request and answers with a status and body fixed per test. Create builds that
 * pair with a fixed base URL and API key. Each job test calls one client method, then AssertPosted
 * checks the single request sent, and the test checks the result the client parsed. The error
 * tests check the fields of LabelDesignerIntegrationException for a JSON error body, a non-JSON
 * body and an empty success body. The rest check that bad options throw before any request goes
 * out.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;

namespace LabelDesigner.Integration.Sdk.Tests
{
    public class LabelDesignerClientTests
    {
        // A base path with a trailing slash: every job test also checks that the path is kept.
        private const string ApiBaseUrl = "http://backend.test/gateway/";
        /// <summary>
        /// Used both inside canned JSON and through Guid.Parse, so the parsed Id can be compared
        /// with the text the handler returned.
        /// </summary>
        private const string JobId = "5d1c2a4e-0000-4000-8000-000000000001";

        /// <summary>
        /// DesignerUrl defaults to null, so only tests that pass one can build launch URLs; the
        /// handler is handed back so the test can inspect what was sent.
        /// </summary>
        private static (LabelDesignerClient Client, RecordingHandler Handler) Create(HttpStatusCode status, string body, string designerUrl = null)
        {
            var handler = new RecordingHandler(status, body);
            var options = new LabelDesignerClientOptions { ApiBaseUrl = ApiBaseUrl, ApiKey = "key-1", DesignerUrl = designerUrl };
            return (new LabelDesignerClient(options, new HttpClient(handler)), handler);
        }

        private static void AssertPosted(RecordingHandler handler, string path, string body)
        {
            var request = Assert.Single(handler.Requests);
            Assert.Equal(HttpMethod.Post, request.Method);
            Assert.Equal(ApiBaseUrl + path, request.Url);
            Assert.Equal("key-1", request.ApiKey);
            Assert.Equal(body, request.Body);
        }

        [Fact]
        public async Task PushPrintJobAsync_SendsItemsAndReadsCounts()
        {
            var (client, handler) = Create(HttpStatusCode.OK,
                "{\"accepted\":1,\"duplicated\":0,\"jobs\":[{\"id\":\"" + JobId + "\",\"status\":\"Pending\",\"dataSummary\":\"sku=A1\"}]}");
            var item = new PushPrintJobItem { LabelCategory = "Shipping", LabelName = "Parcel", ExternalId = "order-1" };
            item.Data["sku"] = "A1";

            // "Jobs = { item }" is a collection initializer: it calls Add on the list the request
            // already holds instead of assigning a new one.
            var result = await client.PushPrintJobAsync(new PushPrintJobRequest { Jobs = { item } });

            // Null PrinterName and Remark are left out; Priority and Copies go out at their defaults.
            AssertPosted(handler, "api/labeling/print-job-push/push",
                "{\"jobs\":[{\"labelCategory\":\"Shipping\",\"labelName\":\"Parcel\",\"data\":{\"sku\":\"A1\"},\"externalId\":\"order-1\",\"priority\":0,\"copies\":1}]}");
            Assert.Equal(1, result.Accepted);
            var job = Assert.Single(result.Jobs);
            Assert.Equal(Guid.Parse(JobId), job.Id);
            Assert.Equal("Pending", job.Status);
            Assert.Equal("sku=A1", job.DataSummary);
        }

        [Fact]
        public async Task CreateDesignerTicketAsync_SendsLabelAndReadsTicket()
        {
            // The expected body below has "autoPrint":false and an empty "data" object even though
            // neither was set, so both are always sent.
            var (client, handler) = Create(HttpStatusCode.OK, "{\"ticket\":\"t1\",\"url\":\"labelling?ticket=t1\",\"expiresIn\":600}");

            var result = await client.CreateDesignerTicketAsync(new DesignerLaunchRequest { LabelCategory = "Shipping", LabelName = "Parcel", Mode = "labelling" });

            // A null LabelId is left out.
            AssertPosted(handler, "api/labeling/designer-ticket",
                "{\"labelCategory\":\"Shipping\",\"labelName\":\"Parcel\",\"data\":{},\"mode\":\"labelling\",\"autoPrint\":false}");
            Assert.Equal("t1", result.Ticket);
            Assert.Equal("labelling?ticket=t1", result.Url);
            Assert.Equal(600, result.ExpiresIn);
        }

        [Fact]
        public async Task CreateLaunchUrlAsync_JoinsDesignerUrlAndTicketUrlWithOneSlash()
        {
            var (client, handler) = Create(HttpStatusCode.OK, "{\"ticket\":\"t1\",\"url\":\"/editor?ticket=t1\"}", "http://designer.test/app/");

            var url = await client.CreateLaunchUrlAsync(new DesignerLaunchRequest { LabelCategory = "Shipping", LabelName = "Parcel" });

            // No Mode was set, and the expected body has no "mode", so a null Mode is left out.
            AssertPosted(handler, "api/labeling/designer-ticket",
                "{\"labelCategory\":\"Shipping\",\"labelName\":\"Parcel\",\"data\":{},\"autoPrint\":false}");
            Assert.Equal("http://designer.test/app/editor?ticket=t1", url);
        }

        [Fact]
        public async Task PullPrintJobsAsync_SendsMaxCountAndReadsJobs()
        {
            // The answer has no copies, so Copies stays 1.
            var (client, handler) = Create(HttpStatusCode.OK,
                "{\"jobs\":[{\"jobId\":\"" + JobId + "\",\"labelName\":\"Parcel\",\"data\":{\"sku\":\"A1\"},\"labelContentJson\":\"{}\"}]}");

            // The expected body {"maxCount":10} shows that MaxCount defaults to 10 and that a null
            // AgentName is not sent.
            var result = await client.PullPrintJobsAsync(new PullPrintJobsRequest());

            AssertPosted(handler, "api/labeling/print-job-agent/pull", "{\"maxCount\":10}");
            var job = Assert.Single(result.Jobs);
            Assert.Equal(Guid.Parse(JobId), job.JobId);
            Assert.Equal(1, job.Copies);
            Assert.Equal("A1", job.Data["sku"]);
            Assert.Equal("{}", job.LabelContentJson);
        }

        [Fact]
        public async Task ReportPrintJobAsync_SendsResultAndAcceptsEmptyBody()
        {
            // A 200 with an empty body must not throw here, unlike the empty-body case for push
            // below.
            var (client, handler) = Create(HttpStatusCode.OK, "");

            await client.ReportPrintJobAsync(new ReportPrintJobRequest { JobId = Guid.Parse(JobId), ErrorMessage = "paper out" });

            // Success is sent even when false.
            AssertPosted(handler, "api/labeling/print-job-agent/report",
                "{\"jobId\":\"" + JobId + "\",\"success\":false,\"errorMessage\":\"paper out\"}");
        }

        [Fact]
        public async Task ErrorBody_GivesCodeMessageStatusAndBody()
        {
            const string body = "{\"error\":{\"code\":\"INVALID_ARGUMENT\",\"message\":\"maxCount must be at least 1\"}}";
            var (client, _) = Create(HttpStatusCode.BadRequest, body);

            // The code and message asserted next come from the canned 400 body, not from anything
            // the client decides about MaxCount 0.
            var error = await Assert.ThrowsAsync<LabelDesignerIntegrationException>(() => client.PullPrintJobsAsync(new PullPrintJobsRequest { MaxCount = 0 }));

            Assert.Equal("INVALID_ARGUMENT", error.Code);
            Assert.Equal("maxCount must be at least 1", error.Message);
            Assert.Equal(400, error.StatusCode);
            Assert.Equal(body, error.ResponseBody);
        }

        [Fact]
        public async Task ErrorBodyThatIsNotJson_GivesNullCodeAndStatusMessage()
        {
            // A 502 with HTML: no code can be read, so Message falls back to "HTTP " plus the
            // numeric status.
            var (client, _) = Create(HttpStatusCode.BadGateway, "<html>Bad Gateway</html>");

            var error = await Assert.ThrowsAsync<LabelDesignerIntegrationException>(() => client.ReportPrintJobAsync(new ReportPrintJobRequest()));

            Assert.Null(error.Code);
            Assert.Equal("HTTP 502", error.Message);
            Assert.Equal(502, error.StatusCode);
            Assert.Equal("<html>Bad Gateway</html>", error.ResponseBody);
        }

        [Theory]
        [InlineData("")]
        [InlineData("null")]
        public async Task EmptySuccessBody_ThrowsWithSuccessStatus(string body)
        {
            // A 201 with "" or "null" has nothing to deserialize into a result, so push throws and
            // keeps the success status, rather than returning null.
            var (client, _) = Create(HttpStatusCode.Created, body);

            var error = await Assert.ThrowsAsync<LabelDesignerIntegrationException>(() => client.PushPrintJobAsync(new PushPrintJobRequest()));

            Assert.Null(error.Code);
            Assert.Equal(201, error.StatusCode);
        }

        [Theory]
        [InlineData(null)]
        [InlineData("  ")]
        public async Task CreateLaunchUrlAsync_WithoutDesignerUrl_ThrowsBeforeAnyRequest(string designerUrl)
        {
            // The canned answer would be valid, yet Assert.Empty proves a null or whitespace
            // designer URL is refused before the ticket request is sent.
            var (client, handler) = Create(HttpStatusCode.OK, "{\"ticket\":\"t1\"}", designerUrl);

            await Assert.ThrowsAsync<InvalidOperationException>(() => client.CreateLaunchUrlAsync(new DesignerLaunchRequest()));

            Assert.Empty(handler.Requests);
        }

        [Fact]
        public async Task CreateLaunchUrlAsync_WithoutTicketUrl_EscapesTicketIntoEditor()
        {
            // The ticket holds a space, a plus and a slash, and the blank ticket URL makes the
            // client build "editor?ticket=" itself. The expected "a%20b%2Bc%2Fd" shows each of the
            // three escaped, and a slash added after a designer URL that has none.
            var (client, _) = Create(HttpStatusCode.OK, "{\"ticket\":\"a b+c/d\",\"url\":\" \"}", "http://designer.test");

            var url = await client.CreateLaunchUrlAsync(new DesignerLaunchRequest());

            Assert.Equal("http://designer.test/editor?ticket=a%20b%2Bc%2Fd", url);
        }

        [Theory]
        [InlineData(" ", "key-1")]
        [InlineData(ApiBaseUrl, "")]
        public void Constructor_RefusesBlankApiBaseUrlOrApiKey(string apiBaseUrl, string apiKey)
        {
            // A whitespace base URL and an empty key each give ArgumentException from the
            // constructor itself.
            Assert.Throws<ArgumentException>(() => new LabelDesignerClient(new LabelDesignerClientOptions { ApiBaseUrl = apiBaseUrl, ApiKey = apiKey }));
        }
    }
}
