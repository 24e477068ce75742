/*
 * Gives the shape of the reply sent back through the hub: the Mellat fields with the routing
 * fields, and the IranKish fields beside them. Pan goes out as iranKishPan, since the hub
 * protocol matches names ignoring case and would take it for PAN.
 */
using System.Text.Json.Serialization;

namespace CalleLin
{
    public partial class Form1
    {
        public class JoinResult : MellatPosResultModel
        {
            public string ActionResult { get; set; }
            public string Description { get; set; }
            public string RRN { get; set; }
            public string RespCode { get; set; }
            public string SerialNo { get; set; }
            public string Amount { get; set; }
            public string TerminalId { get; set; }
            public string TraceNo { get; set; }
            [JsonPropertyName("iranKishPan")]
            public string Pan { get; set; }
            public string CRCResponse { get; set; }
        }
    }
}
