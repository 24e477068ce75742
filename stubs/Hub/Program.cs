/*
 * Stand-in for the shop's SignalR hub (http://127.0.0.1:5000/hub) and for the Mellat and IranKish
 * card terminal services (127.0.0.1:5003 and 127.0.0.1:5004, POST /Default/3 and /Default/4),
 * which are a server and devices that can't be had here. It prints everything it receives.
 * Typed lines: "token" sends RefreshToken to every connected program; "posKey posType price
 * modalId bankCode" sends posRequest to each, with its own connection id.
 */
using System.Collections.Concurrent;
using System.Globalization;
using System.Text.Json;
using Microsoft.AspNetCore.SignalR;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.ClearProviders();
builder.WebHost.UseUrls("http://127.0.0.1:5000", "http://127.0.0.1:5003", "http://127.0.0.1:5004");
builder.Services.AddSignalR();
var app = builder.Build();
app.Use(async (context, next) =>
{
    Console.WriteLine($"{context.Request.Method} {context.Request.Host}{context.Request.Path}");
    await next();
});
app.MapHub<ShopHub>("/hub");

var serial = 0;
(bool, long, string, DateTime) Receive(string posType, Sale sale)
{
    Console.WriteLine($"sale {posType} {JsonSerializer.Serialize(sale)}");
    var approved = long.TryParse(sale.Amount, NumberStyles.None, CultureInfo.InvariantCulture, out var amount) && amount > 0;
    return (approved, amount, Interlocked.Increment(ref serial).ToString("D6"), DateTime.Now);
}
app.MapPost("/Default/3", (Sale sale) =>
{
    var (approved, amount, number, now) = Receive("3", sale);
    object reply = approved
        ? new { AccountNo = "0001234567", PcID = "1", PAN = "603799******1234", ReturnCode = "100", ReturnText = "Approved", TerminalNo = "30001",
            TransactionDate = now.ToString("yyyyMMdd"), TransactionTime = now.ToString("HHmmss"), SerialTransaction = number, TraceNumber = "T" + number, TotalAmount = amount.ToString() }
        : new { ReturnCode = "-1", ReturnText = "Invalid amount" };
    return Results.Json(JsonSerializer.Serialize(reply));
});
app.MapPost("/Default/4", (Sale sale) =>
{
    var (approved, amount, number, now) = Receive("4", sale);
    object reply = approved
        ? new { ActionResult = "0", Description = "Approved", Result = new { RRN = "R" + number, RespCode = "00", SerialNo = number, TransactionDate = now.ToString("yyyyMMdd"),
            TransactionTime = now.ToString("HHmmss"), Amount = amount.ToString(), TerminalId = "40001", TraceNo = "T" + number, Pan = "621986******5678", PaymentlId = "P" + number, CRCResponse = (amount ^ long.Parse(number)).ToString("X8") } }
        : new { ActionResult = "1", Description = "Invalid amount", Result = (object?)null };
    return Results.Json(JsonSerializer.Serialize(reply));
});

await app.StartAsync();
Console.WriteLine($"listening on {string.Join(" ", app.Urls)}");
var hub = app.Services.GetRequiredService<IHubContext<ShopHub>>();
while (Console.ReadLine() is { } line)
{
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words is ["token"])
        await hub.Clients.All.SendAsync("RefreshToken");
    else if (words.Length == 5)
        foreach (var id in ShopHub.Connected.Keys)
            await hub.Clients.Client(id).SendAsync("posRequest", words[0], words[1], words[2], words[3], id, words[4]);
    else
        Console.WriteLine("type: token | posKey posType price modalId bankCode");
}
await app.WaitForShutdownAsync();

record Sale(string? Amount);

class ShopHub : Hub
{
    public static readonly ConcurrentDictionary<string, bool> Connected = new();

    public override Task OnConnectedAsync()
    {
        Connected[Context.ConnectionId] = true;
        Console.WriteLine($"connected {Context.ConnectionId}");
        return base.OnConnectedAsync();
    }

    public override Task OnDisconnectedAsync(Exception? exception)
    {
        Connected.TryRemove(Context.ConnectionId, out _);
        Console.WriteLine($"disconnected {Context.ConnectionId}");
        return base.OnDisconnectedAsync(exception);
    }

    public string GetToken()
    {
        var token = Guid.NewGuid().ToString("N");
        Console.WriteLine($"GetToken {token}");
        return token;
    }

    public void SendPosResult(string token, JsonElement details) => Console.WriteLine($"SendPosResult {token} {details}");

    public void GetPrintResultInfo(long id) => Console.WriteLine($"GetPrintResultInfo {id}");
}
