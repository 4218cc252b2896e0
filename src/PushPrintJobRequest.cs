/*
 * Models for PushPrintJobAsync. A PushPrintJobRequest holding a list of PushPrintJobItem entries
 * is posted as camelCase JSON. The reply is read into PushPrintJobResult, which holds Accepted and
 * Duplicated counts and one PrintJobInfo per listed job.
 */
using System.Collections.Generic;

namespace LabelDesigner.Integration.Sdk
{
    public sealed class PushPrintJobRequest
    {
        public IList<PushPrintJobItem> Jobs { get; set; } = new List<PushPrintJobItem>();
    }

    public sealed class PushPrintJobItem
    {
        public string LabelCategory { get; set; }
        public string LabelName { get; set; }

        /// <summary>键值对，null 值按空串处理。</summary>
        public Dictionary<string, string> Data { get; set; } = new Dictionary<string, string>();

        public string ExternalId { get; set; }
        public string PrinterName { get; set; }
        /// <summary>
        /// Being a non-nullable int, it is always written, as 0 when unset, because only nulls are
        /// omitted.
        /// </summary>
        public int Priority { get; set; }
        /// <summary>
        /// Stays 1 only if the caller never sets it; the client sends whatever value is set,
        /// including zero.
        /// </summary>
        public int Copies { get; set; } = 1;
        public string Remark { get; set; }
    }

    public sealed class PushPrintJobResult
    {
        public int Accepted { get; set; }
        public int Duplicated { get; set; }
        public IList<PrintJobInfo> Jobs { get; set; } = new List<PrintJobInfo>();
    }

    public sealed class PrintJobInfo
    {
        public System.Guid Id { get; set; }
        public string CustomerName { get; set; }
        public string ExternalId { get; set; }
        public string LabelCategory { get; set; }
        public string LabelName { get; set; }
        public int Copies { get; set; }
        public string PrinterName { get; set; }
        public int Priority { get; set; }

        /// <summary>Pending / Claimed / Completed / Failed / Canceled。</summary>
        public string Status { get; set; }

        public string ErrorMessage { get; set; }
        public string DataSummary { get; set; }
        public System.DateTime CreationTime { get; set; }
    }
}
