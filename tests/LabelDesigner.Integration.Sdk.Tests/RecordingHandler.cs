/*
 * Stands in for the network under the HttpClient given to LabelDesignerClient. Each send reads the
 * request body, records the method, URL, X-Api-Key value and body in Requests, and answers with a
 * new JSON response carrying the status and body set in the constructor.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace LabelDesigner.Integration.Sdk.Tests
{
    /// <summary>
    /// Records each request the client sends and answers it with the status and body a test gives.
    /// </summary>
    internal sealed class RecordingHandler : HttpMessageHandler
    {
        private readonly HttpStatusCode _status;
        private readonly string _body;

        public RecordingHandler(HttpStatusCode status, string body)
        {
            _status = status;
            _body = body;
        }

        public List<(HttpMethod Method, string Url, string ApiKey, string Body)> Requests { get; } =
            new List<(HttpMethod, string, string, string)>();

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Content is read with no null check, so every request sent through here must carry a
            // body, as the client's POSTs do.
            var body = await request.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
            // A missing header is recorded as null; Single throws if the header was added more
            // than once.
            var key = request.Headers.TryGetValues("X-Api-Key", out var values) ? values.Single() : null;
            Requests.Add((request.Method, request.RequestUri.ToString(), key, body));
            return new HttpResponseMessage(_status) { Content = new StringContent(_body, Encoding.UTF8, "application/json") };
        }
    }
}
