using System.Windows.Forms;
using CalleLin;
using Newtonsoft.Json.Linq;
using Xunit;

public sealed class Form1Fixture : System.IDisposable
{
    public readonly HubStandIn Hub = new HubStandIn();
    public readonly Form1 Form;
    public readonly string ConnectionId;

    public Form1Fixture()
    {
        // The continuations of StartProcess run on the thread pool, as no message loop runs here.
        WindowsFormsSynchronizationContext.AutoInstall = false;
        Form = new Form1();
        // Waits up to 20 seconds for the hub to print the form's connection and keeps the id after
        // the prefix; if none comes it stays null, and the first test reports that.
        ConnectionId = Hub.WaitFor(20, "connected ")?.Substring("connected ".Length);
    }

    public void Dispose()
    {
        Form.Dispose();
        Hub.Dispose();
    }
}

public class Form1Tests : IClassFixture<Form1Fixture>
{
    private readonly Form1Fixture _fixture;

    public Form1Tests(Form1Fixture fixture) => _fixture = fixture;

    // The handlers are registered just after the connection starts, so the first token
    // messages may come too early and are typed again.
    private string Token()
    {
        string line = null;
        // Makes up to 20 tries of one second each and stops at the first GetToken line, whose
        // second word is the new token.
        for (var i = 0; i < 20 && line == null; i++)
        {
            _fixture.Hub.Type("token");
            line = _fixture.Hub.WaitFor(1, "GetToken ");
        }
        return line?.Split(' ')[1];
    }

    // Each reply must come under the token fetched last.
    private JObject Sale(string line)
    {
        // Fetches a token twice and keeps only the second, so a reply carrying the first one fails
        // the check below.
        Token();
        var last = Token();
        _fixture.Hub.Type(line);
        // Splits into the prefix, the token and the JSON details; the limit of three parts keeps
        // any spaces inside the details intact.
        var reply = _fixture.Hub.WaitFor(20, "SendPosResult ").Split(new[] { ' ' }, 3);
        Assert.Equal(last, reply[1]);
        return JObject.Parse(reply[2]);
    }

    [Fact]
    public void Connects_and_asks_for_a_token_on_the_token_message()
    {
        Assert.NotNull(_fixture.ConnectionId);
        Assert.NotNull(Token());
    }

    [Fact]
    public void Mellat_sale_replies_under_the_last_token()
    {
        // The words are posKey, posType, price, modalId and bankCode. The hub adds the form's
        // connection id before bankCode, so posCode and connectionId should come back as P1 and
        // the fixture's id.
        var details = Sale("P1 3 1000 M1 7");
        Assert.Equal("3", (string)details["posType"]);
        Assert.Equal("100", (string)details["returnCode"]);
        Assert.NotEmpty((string)details["pan"]);
        Assert.Equal((string)details["serialTransaction"], (string)details["approve"]);
        Assert.Equal("M1", (string)details["modalId"]);
        Assert.Equal(_fixture.ConnectionId, (string)details["connectionId"]);
        Assert.Equal("P1", (string)details["posCode"]);
    }

    [Fact]
    public void IranKish_sale_copies_the_result_and_a_declined_one_sends_empty_fields()
    {
        var sale = Sale("P2 4 2000 M2 8");
        Assert.Equal("4", (string)sale["posType"]);
        Assert.Equal("2000", (string)sale["amount"]);
        Assert.NotEmpty((string)sale["iranKishPan"]);
        Assert.Equal("P" + (string)sale["serialNo"], (string)sale["approve"]);
        Assert.Equal("M2", (string)sale["modalId"]);

        // 12.5 fails the hub's whole-number parse, so the terminal declines with ActionResult 1
        // and no Result, and the form is expected to send every copied field as an empty string.
        var declined = Sale("P3 4 12.5 M3 8");
        Assert.Equal("1", (string)declined["actionResult"]);
        Assert.Equal("Invalid amount", (string)declined["description"]);
        foreach (var name in new[] { "rrn", "serialNo", "amount", "iranKishPan", "approve", "crcResponse" })
            Assert.Equal("", (string)declined[name]);
    }

    [Fact]
    public void Other_pos_type_calls_no_terminal_and_gets_no_reply()
    {
        // A token exchange first shows that the form already handles hub messages, so the three
        // seconds of silence below come from pos type 9 and not from a message sent too early.
        Token();
        _fixture.Hub.Type("P4 9 1000 M4 7");
        Assert.Null(_fixture.Hub.WaitFor(3, "POST 127.0.0.1:5003", "POST 127.0.0.1:5004", "SendPosResult "));
    }
}
