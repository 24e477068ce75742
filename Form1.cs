/*
 * Connects to a real-time hub and handles two server messages: one makes it fetch a fresh token
 * through GetToken, and posRequest carries a sale. For a posRequest, the POS type picks a bank's
 * local terminal service, and GetCallApi posts the amount there and parses the reply into that
 * bank's result model. The parsed fields are then copied into a JoinResult and sent back through
 * the hub with the stored token. The token is shared between the two handlers by closure, and the
 * connection is built and started before either handler is registered.
 */
using Microsoft.AspNetCore.SignalR.Client;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Configuration;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CalleLin
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// One static HttpClient serves every terminal request, so all payments reuse it rather
        /// than each call creating its own.
        /// </summary>
        public static readonly HttpClient Client = new HttpClient();

        /// <summary>
        /// Values of the posType argument of posRequest: the switch compares against them and
        /// echoes the matching one back as PosType, and any other value gets no reply.
        /// </summary>
        public const string MellatPosType = "3";
        public const string IranKishPosType = "4";

        public Form1()
        {
            InitializeComponent();
            StartProcess();
        }

        /// <summary>
        /// Each call builds, starts and wires up a separate connection, with its own token variable
        /// and its own handlers.
        /// </summary>
        public async void StartProcess()
        {
            var hubConnectionBuilder = new HubConnectionBuilder();

            // Captured by both handlers: written when the token message arrives, and read at each
            // reply, so a result always goes out with the most recently fetched token.
            var hubToken = string.Empty;

            HubConnection hubConnection;

            // App settings must hold ConnectionUrl and ConnectionHubMethodToken, because a missing
            // key returns null and ToString throws before any connection is made.
            string connectionUrl =
                ConfigurationManager.AppSettings["ConnectionUrl"].ToString();

            string connectionHubMethodToken =
                ConfigurationManager.AppSettings["ConnectionHubMethodToken"].ToString();

            hubConnectionBuilder.WithUrl(connectionUrl);


            hubConnection = hubConnectionBuilder.Build();


            // Awaited, so the handlers below are only registered once the connection has
            // started.
            await hubConnection.StartAsync();



            // The configured setting names this message; it carries no arguments, and the handler
            // answers it by asking the hub for the token.
            hubConnection.On(
                connectionHubMethodToken,
                async () =>
                {
                    hubToken = await hubConnection.InvokeAsync<string>("GetToken");
                });

            // The six string arguments bind by position in the order the server sends them, and
            // modalId, connectionId and posKey are copied unchanged into the reply.
            hubConnection.On<string, string, string, string, string, string>(
                "posRequest",
                async (posKey, posType, price, modalId, connectionId, bankCode) =>
                {
                    // If the terminal call, the parsing or the reply throws, this request ends and
                    // no message goes back.
                    try
                    {
                        switch (posType)
                        {
                            case MellatPosType:
                                var mellatResult =
                                    await GetCallApi<MellatPosResultModel>(
                                            ConfigurationManager.AppSettings["MellatPosApiUrl"].ToString(),
                                                 "Request",
                                                  posType,
                                                 new { Amount = price });

                                // For Mellat, Approve carries the same value as SerialTransaction.
                                var stateDetails = new JoinResult
                                {
                                    ModalId = modalId,
                                    ConnectionId = connectionId,
                                    PosCode = posKey,
                                    Approve = mellatResult.SerialTransaction,
                                    PosType = MellatPosType,
                                    AccountNo = mellatResult.AccountNo,
                                    PcID = mellatResult.PcID,
                                    PAN = mellatResult.PAN,
                                    ReturnCode = mellatResult.ReturnCode,
                                    ReturnText = mellatResult.ReturnText,
                                    TerminalNo = mellatResult.TerminalNo,
                                    TransactionDate = mellatResult.TransactionDate,
                                    TransactionTime = mellatResult.TransactionTime,
                                    SerialTransaction = mellatResult.SerialTransaction,
                                    TraceNumber = mellatResult.TraceNumber
                                };
                                // MethodToken names the hub method that receives the result, and
                                // hubToken is passed as its first argument, ahead of the details.
                                await hubConnection.InvokeAsync(ConfigurationManager.AppSettings["MethodToken"],
                                    hubToken, stateDetails);
                                break;

                            case IranKishPosType:
                                var iranKishResult =
                                    await GetCallApi<IranKishPosResultModel>(
                                                ConfigurationManager.AppSettings["IranKishPosApiUrl"].ToString(),
                                                "Request",
                                                posType,
                                                new { Amount = price });

                                // When Result is null, every nested field is sent as an empty
                                // string, while ActionResult and Description still come through;
                                // Approve takes PaymentlId.
                                var iranKishStateDetails = new JoinResult
                                {
                                    ModalId = modalId,
                                    ConnectionId = connectionId,
                                    PosCode = posKey,
                                    PosType = IranKishPosType,
                                    ActionResult = iranKishResult.ActionResult,
                                    Description = iranKishResult.Description,
                                    RRN = iranKishResult.Result is null ? "" : iranKishResult.Result.RRN,
                                    RespCode = iranKishResult.Result is null ? "" : iranKishResult.Result.RespCode,
                                    SerialNo = iranKishResult.Result is null ? "" : iranKishResult.Result.SerialNo,
                                    TransactionDate = iranKishResult.Result is null ? "" : iranKishResult.Result.TransactionDate,
                                    TransactionTime = iranKishResult.Result is null ? "" : iranKishResult.Result.TransactionTime,
                                    Amount = iranKishResult.Result is null ? "" : iranKishResult.Result.Amount,
                                    TerminalId = iranKishResult.Result is null ? "" : iranKishResult.Result.TerminalId,
                                    TraceNo = iranKishResult.Result is null ? "" : iranKishResult.Result.TraceNo,
                                    Pan = iranKishResult.Result is null ? "" : iranKishResult.Result.Pan,
                                    Approve = iranKishResult.Result is null ? "" : iranKishResult.Result.PaymentlId,
                                    CRCResponse = iranKishResult.Result is null ? "" : iranKishResult.Result.CRCResponse,
                                };
                                await hubConnection.InvokeAsync(ConfigurationManager.AppSettings["MethodToken"],
                                    hubToken, iranKishStateDetails);
                                break;
                            default:
                                break;
                        }
                    }
                    catch (Exception)
                    {
                    }
                });
        }


        /// <summary>
        /// Posts input as JSON to the Default route for the given type on the bank's service and
        /// parses the reply into T.
        /// </summary>
        private async Task<T> GetCallApi<T>(string api, string actionName, string posType, object input)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, $"http://{api}/Default/{posType}");
            var js = JsonConvert.SerializeObject(input);
            request.Content = new StringContent(js, Encoding.UTF8, "application/json");
            var response = await Client.SendAsync(request);
            // The body is a JSON string whose text is itself JSON, so it is parsed twice: for
            // example, "{\"Description\":\"ok\"}" first becomes {"Description":"ok"} and then a T
            // object.
            var result = JsonConvert.DeserializeObject<string>(await response.Content.ReadAsStringAsync());

            return JsonConvert.DeserializeObject<T>(result);
        }
    }
}
