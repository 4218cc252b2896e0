using System;

namespace LabelDesigner.Integration.Sdk
{
    /// <summary>
    /// ApiBaseUrl and ApiKey must be non-blank or the client constructor throws. Timeout is used
    /// only when the client creates its own HttpClient.
    /// </summary>
    public sealed class LabelDesignerClientOptions
    {
        /// <summary>业务后端 API 根地址，例如 https://api.example.com（末尾斜杠可带可不带）。</summary>
        public string ApiBaseUrl { get; set; }

        /// <summary>客户接入密钥。</summary>
        public string ApiKey { get; set; }

        /// <summary>设计器站点根地址（含 basePath，不含 /editor 段）。可选，配置后 <see cref="LabelDesignerClient.CreateLaunchUrlAsync"/> 才能拼出完整调起地址。</summary>
        public string DesignerUrl { get; set; }

        /// <summary>请求超时，默认 30 秒。</summary>
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(30);
    }
}
