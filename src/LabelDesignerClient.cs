/*
 * Calls a JSON-over-HTTP label backend. Each public method posts its request model to a fixed path
 * under ApiBaseUrl through the shared PostAsync. PostAsync adds the API key header, serializes the
 * body, and either deserializes the reply or turns a non-success status into a
 * LabelDesignerIntegrationException via BuildError. CreateLaunchUrlAsync builds on
 * CreateDesignerTicketAsync to return a full designer address. The instance holds only read-only
 * options and one HttpClient, and it disposes that client only when it created it.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace LabelDesigner.Integration.Sdk
{
    /// <summary>
    /// 标签设计 API 的客户端。线程安全，建议整个生命周期内复用同一实例。
    /// </summary>
    public sealed class LabelDesignerClient : IDisposable
    {
        /// <summary>
        /// Used for every request and reply: camelCase names on write, case-insensitive name
        /// matching on read, and null properties dropped from request bodies.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            PropertyNameCaseInsensitive = true,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
        };

        private const string ApiKeyHeader = "X-Api-Key";

        private readonly LabelDesignerClientOptions _options;
        private readonly HttpClient _http;
        /// <summary>
        /// True only when the constructor created the HttpClient; Dispose checks it so that an
        /// injected client stays open for its owner.
        /// </summary>
        private readonly bool _ownsHttpClient;

        public LabelDesignerClient(LabelDesignerClientOptions options, HttpClient httpClient = null)
        {
            _options = options ?? throw new ArgumentNullException(nameof(options));
            if (string.IsNullOrWhiteSpace(options.ApiBaseUrl))
            {
                throw new ArgumentException("必须提供 ApiBaseUrl。", nameof(options));
            }
            if (string.IsNullOrWhiteSpace(options.ApiKey))
            {
                throw new ArgumentException("必须提供 ApiKey（客户接入密钥）。", nameof(options));
            }

            // A caller-supplied client keeps its own Timeout; options.Timeout is applied only to a
            // client created here.
            if (httpClient == null)
            {
                _http = new HttpClient { Timeout = options.Timeout };
                _ownsHttpClient = true;
            }
            else
            {
                _http = httpClient;
            }
        }

        /// <summary>推送打印任务到队列（调用方已解析好标签内容）。</summary>
        public Task<PushPrintJobResult> PushPrintJobAsync(PushPrintJobRequest request, CancellationToken cancellationToken = default)
        {
            return PostAsync<PushPrintJobResult>("/api/labeling/print-job-push/push", request, cancellationToken);
        }

        /// <summary>创建设计器调起票据。</summary>
        public Task<DesignerTicketResult> CreateDesignerTicketAsync(DesignerLaunchRequest request, CancellationToken cancellationToken = default)
        {
            return PostAsync<DesignerTicketResult>("/api/labeling/designer-ticket", request, cancellationToken);
        }

        /// <summary>
        /// 直接拼出可打开设计器的完整 URL（签发票据 + 拼接设计器地址）。
        /// 需要在选项里配置 DesignerUrl。
        /// </summary>
        public async Task<string> CreateLaunchUrlAsync(DesignerLaunchRequest request, CancellationToken cancellationToken = default)
        {
            // Trailing slashes are trimmed here and leading ones from the relative part below, so
            // exactly one slash joins them; e.g. a root ending in "/app/" ends in "/app" before
            // "/" is added.
            var designerUrl = (_options.DesignerUrl ?? string.Empty).Trim().TrimEnd('/');
            if (designerUrl.Length == 0)
            {
                throw new InvalidOperationException("需要配置 DesignerUrl（设计器站点根地址）才能拼调起地址。");
            }

            // The ticket is requested only after DesignerUrl has passed the check, so a missing
            // root fails without any backend call.
            var ticket = await CreateDesignerTicketAsync(request, cancellationToken).ConfigureAwait(false);
            // When the server returns no Url, the editor path is built from the ticket escaped for
            // a query string; otherwise the server's relative Url is used without its leading
            // slashes.
            var relative = string.IsNullOrWhiteSpace(ticket.Url)
                ? "editor?ticket=" + Uri.EscapeDataString(ticket.Ticket)
                : ticket.Url.TrimStart('/');
            return designerUrl + "/" + relative;
        }

        /// <summary>本地打印代理：按店铺密钥领取待打印任务（同时认领）。</summary>
        public Task<PullPrintJobsResult> PullPrintJobsAsync(PullPrintJobsRequest request, CancellationToken cancellationToken = default)
        {
            return PostAsync<PullPrintJobsResult>("/api/labeling/print-job-agent/pull", request, cancellationToken);
        }

        /// <summary>本地打印代理：回传单条任务的打印结果。</summary>
        public Task ReportPrintJobAsync(ReportPrintJobRequest request, CancellationToken cancellationToken = default)
        {
            return PostAsync<VoidResult>("/api/labeling/print-job-agent/report", request, cancellationToken);
        }

        /// <summary>
        /// Throws LabelDesignerIntegrationException for a non-success status or an empty reply;
        /// transport errors, JSON errors and cancellation pass through unchanged.
        /// </summary>
        private async Task<T> PostAsync<T>(string path, object body, CancellationToken cancellationToken)
        {
            // The trailing slash is trimmed because every path passed in starts with "/".
            using (var request = new HttpRequestMessage(HttpMethod.Post, _options.ApiBaseUrl.TrimEnd('/') + path))
            {
                request.Headers.TryAddWithoutValidation(ApiKeyHeader, _options.ApiKey);
                request.Content = new StringContent(JsonSerializer.Serialize(body, JsonOptions), Encoding.UTF8, "application/json");

                using (var response = await _http.SendAsync(request, cancellationToken).ConfigureAwait(false))
                {
                    // The body is read before the status check so that an error reply's text can
                    // be put into the exception.
                    var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                    {
                        throw BuildError(text, (int)response.StatusCode);
                    }

                    // VoidResult marks calls with no expected reply, so ReportPrintJobAsync
                    // succeeds on any success status, even with an empty body.
                    if (typeof(T) == typeof(VoidResult))
                    {
                        return (T)(object)new VoidResult();
                    }

                    // A blank body gives default(T), which is null for these reference types, so
                    // it is reported the same way as a JSON null.
                    var result = string.IsNullOrWhiteSpace(text) ? default(T) : JsonSerializer.Deserialize<T>(text, JsonOptions);
                    if (result == null)
                    {
                        throw new LabelDesignerIntegrationException("后端返回了空响应。", null, (int)response.StatusCode, text);
                    }

                    return result;
                }
            }
        }

        /// <summary>
        /// Takes error.code and error.message from a JSON body. A blank or non-JSON body, or one
        /// lacking them, leaves them null, and the message falls back to "HTTP " plus the status,
        /// e.g. "HTTP 502".
        /// </summary>
        private static LabelDesignerIntegrationException BuildError(string text, int statusCode)
        {
            string code = null;
            string message = null;
            if (!string.IsNullOrWhiteSpace(text))
            {
                try
                {
                    using (var doc = JsonDocument.Parse(text))
                    {
                        if (doc.RootElement.TryGetProperty("error", out var error))
                        {
                            if (error.TryGetProperty("code", out var c)) code = c.GetString();
                            if (error.TryGetProperty("message", out var m)) message = m.GetString();
                        }
                    }
                }
                catch (JsonException)
                {
                    // 忽略，使用默认消息
                }
            }

            return new LabelDesignerIntegrationException(message ?? ("HTTP " + statusCode), code, statusCode, text);
        }

        public void Dispose()
        {
            if (_ownsHttpClient)
            {
                _http.Dispose();
            }
        }

        /// <summary>
        /// Marker type for PostAsync only; it is never deserialized.
        /// </summary>
        private sealed class VoidResult
        {
        }
    }
}
