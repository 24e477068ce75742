/*
 * Gives the shape of the IranKish terminal reply: an outer status with ActionResult and
 * Description, and a nested Result holding the transaction details. StartProcess checks Result for
 * null before copying each of its fields.
 */
namespace CalleLin
{
    public partial class Form1
    {
        public class IranKishPosResultModel
        {
            public string ActionResult { get; set; }
            public string Description { get; set; }
            public IranKishResultModel Result { get; set; }

        }
        public class IranKishResultModel
        {
            public string RRN { get; set; }
            public string RespCode { get; set; }
            public string SerialNo { get; set; }
            public string TransactionDate { get; set; }
            public string TransactionTime { get; set; }
            public string Amount { get; set; }
            public string TerminalId { get; set; }
            public string TraceNo { get; set; }
            public string Pan { get; set; }
            /// <summary>
            /// This value is sent back to the hub as Approve.
            /// </summary>
            public string PaymentlId { get; set; }
            public string CRCResponse { get; set; }
        }
    }
}
