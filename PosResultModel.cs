/*
 * Gives the shape of the Mellat terminal reply. PosResultModel holds the routing fields, and
 * MellatPosResultModel adds the transaction fields, which are filled by JSON property name when
 * GetCallApi parses the reply.
 */
namespace CalleLin
{
    public partial class Form1
    {
        public class PosResultModel
        {
            public string ModalId { get; set; }
            public string ConnectionId { get; set; }
            public string PosCode { get; set; }
            public string Approve { get; set; }
            public string PosType { get; set; }
        }

        public class MellatPosResultModel : PosResultModel
        {
            public string AccountNo { get; set; }
            public string PcID { get; set; }
            public string PAN { get; set; }
            public string ReturnCode { get; set; }
            public string ReturnText { get; set; }
            public string TerminalNo { get; set; }
            public string TransactionDate { get; set; }
            public string TransactionTime { get; set; }
            /// <summary>
            /// StartProcess sends this value both as SerialTransaction and as Approve.
            /// </summary>
            public string SerialTransaction { get; set; }
            public string TraceNumber { get; set; }
            public string TotalAmount { get; set; }
        }
    }
}
