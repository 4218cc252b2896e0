/*
 * Carries one failed backend call out of LabelDesignerClient, with its message, the backend error
 * code when one could be parsed, the HTTP status and the raw reply text.
 */
using System;

namespace LabelDesigner.Integration.Sdk
{
    /// <summary>接入调用失败（后端返回非成功状态或模型校验失败）。</summary>
    public sealed class LabelDesignerIntegrationException : Exception
    {
        /// <summary>
        /// code may be null, and responseBody may be blank or hold text that is not JSON.
        /// </summary>
        public LabelDesignerIntegrationException(string message, string code, int statusCode, string responseBody)
            : base(message)
        {
            Code = code;
            StatusCode = statusCode;
            ResponseBody = responseBody;
        }

        /// <summary>后端返回的错误码（如 INVALID_ARGUMENT / UNAUTHORIZED / NOT_FOUND），无法解析时为 null。</summary>
        public string Code { get; }

        /// <summary>HTTP 状态码。</summary>
        public int StatusCode { get; }

        /// <summary>原始响应正文（用于排障）。</summary>
        public string ResponseBody { get; }
    }
}
