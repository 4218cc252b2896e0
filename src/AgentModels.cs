/*
 * Request and reply shapes for a local print agent. PullPrintJobsAsync posts a
 * PullPrintJobsRequest and reads the reply into PullPrintJobsResult with its AgentPrintJob
 * entries. ReportPrintJobAsync posts a ReportPrintJobRequest, keyed by JobId, for one job's
 * outcome. Properties go out in camelCase, and null strings are left out of the body.
 */
using System;
using System.Collections.Generic;

namespace LabelDesigner.Integration.Sdk
{
    public sealed class PullPrintJobsRequest
    {
        /// <summary>
        /// The default of 10 is sent when the caller leaves it unset; the client does no range
        /// check, so zero or negative values reach the server as given.
        /// </summary>
        public int MaxCount { get; set; } = 10;

        /// <summary>可选，代理自报名称/版本等，便于排查。</summary>
        public string AgentName { get; set; }
    }

    public sealed class PullPrintJobsResult
    {
        public IList<AgentPrintJob> Jobs { get; set; } = new List<AgentPrintJob>();
    }

    public sealed class AgentPrintJob
    {
        public Guid JobId { get; set; }
        public string LabelCategory { get; set; }
        public string LabelName { get; set; }
        public string ExternalId { get; set; }
        public string PrinterName { get; set; }
        public string CustomerName { get; set; }
        public int Copies { get; set; } = 1;

        /// <summary>已平铺的数据键值对（大小写不敏感查找），直接供打印服务绑定。</summary>
        public Dictionary<string, string> Data { get; set; } = new Dictionary<string, string>();

        /// <summary>标签设计器 labelcontent.label 的 JSON 内容。</summary>
        public string LabelContentJson { get; set; }
        public string ResolveError { get; set; }
    }

    public sealed class ReportPrintJobRequest
    {
        public Guid JobId { get; set; }
        public bool Success { get; set; }
        public string PrinterName { get; set; }
        public string ErrorMessage { get; set; }
        public string Remark { get; set; }
    }
}
