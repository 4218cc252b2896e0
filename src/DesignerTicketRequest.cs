/*
 * Input and output of CreateDesignerTicketAsync. DesignerLaunchRequest is posted as camelCase JSON
 * with nulls omitted, and the reply is read into DesignerTicketResult, which CreateLaunchUrlAsync
 * turns into a full address.
 */
using System.Collections.Generic;

namespace LabelDesigner.Integration.Sdk
{
    public sealed class DesignerLaunchRequest
    {
        public string LabelCategory { get; set; }
        public string LabelName { get; set; }
        /// <summary>
        /// Nullable, so an unset id is dropped from the JSON body instead of being sent as an empty
        /// Guid.
        /// </summary>
        public System.Guid? LabelId { get; set; }

        /// <summary>键值对，null 值按空串处理。</summary>
        public Dictionary<string, string> Data { get; set; } = new Dictionary<string, string>();

        /// <summary>editor | labelling（不区分大小写，默认 editor）。</summary>
        public string Mode { get; set; }

        public bool AutoPrint { get; set; }
    }

    public sealed class DesignerTicketResult
    {
        public string Ticket { get; set; }

        /// <summary>相对路径（form-data 模式，例如 editor?ticket=xxx）。</summary>
        public string Url { get; set; }

        public int ExpiresIn { get; set; }
    }
}
