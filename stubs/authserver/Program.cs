// Stand-in for the game's account (sign-in) server, used for tries and tests on this machine.
// It is not the real service: accounts come from the command line and tokens live only in memory.

using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

if (args.Length < 2 || !int.TryParse(args[0], out var port))
{
    Console.Error.WriteLine("usage: authserver <port> <user>:<password>[:<profileName>] ...");
    return 1;
}

var accounts = new Dictionary<string, Account>();
foreach (var arg in args.Skip(1))
{
    var parts = arg.Split(':', 3);
    if (parts.Length < 2)
    {
        Console.Error.WriteLine($"bad account argument: {arg}");
        return 1;
    }
    var profile = parts.Length == 3 && parts[2].Length > 0 ? parts[2] : null;
    accounts[parts[0]] = new Account(parts[0], parts[1], profile, profile == null ? null : ProfileId(profile));
}

var tokens = new Dictionary<string, Account>();
var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{port}/");
listener.Start();
Console.WriteLine($"listening on http://127.0.0.1:{port}/");
Console.Out.Flush();

while (true)
{
    var context = listener.GetContext();
    try
    {
        Handle(context);
    }
    catch (Exception e)
    {
        Console.Error.WriteLine(e.Message);
        try
        {
            Reply(context, 400, new JsonObject { ["error"] = "IllegalArgumentException", ["errorMessage"] = "Bad request." });
        }
        catch (Exception)
        {
        }
    }
}

void Handle(HttpListenerContext context)
{
    var path = context.Request.Url!.AbsolutePath;
    if (context.Request.HttpMethod != "POST" || (path != "/authenticate" && path != "/refresh"))
    {
        Reply(context, 404, new JsonObject { ["error"] = "Not Found", ["errorMessage"] = "Not Found" });
        return;
    }

    using var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8);
    var request = JsonNode.Parse(reader.ReadToEnd())!.AsObject();
    var clientToken = (string?)request["clientToken"];

    if (path == "/authenticate")
    {
        var username = (string?)request["username"] ?? "";
        var password = (string?)request["password"];
        if (!accounts.TryGetValue(username, out var account) || account.Password != password)
        {
            Reply(context, 403, Forbidden("Invalid credentials. Invalid username or password."));
            return;
        }
        // The clientToken is echoed exactly as sent, including null when absent. The real account
        // server generates one when none is sent.
        var response = Session(account, clientToken);
        response["availableProfiles"] = account.ProfileName == null ? new JsonArray() : new JsonArray(ProfileJson(account));
        Reply(context, 200, response);
    }
    else
    {
        var oldToken = (string?)request["accessToken"] ?? "";
        Account? account;
        lock (tokens)
        {
            // Refresh here only checks that the old token exists and ignores the clientToken. The
            // real server also requires the clientToken the token was issued with.
            tokens.Remove(oldToken, out account);
        }
        if (account == null)
        {
            Reply(context, 403, Forbidden("Invalid token."));
            return;
        }
        Reply(context, 200, Session(account, clientToken));
    }
}

JsonObject Session(Account account, string? clientToken)
{
    var accessToken = Guid.NewGuid().ToString("N");
    lock (tokens)
    {
        tokens[accessToken] = account;
    }
    var response = new JsonObject { ["accessToken"] = accessToken, ["clientToken"] = clientToken };
    if (account.ProfileName != null)
    {
        response["selectedProfile"] = ProfileJson(account);
    }
    return response;
}

JsonObject ProfileJson(Account account) => new JsonObject { ["id"] = account.ProfileId, ["name"] = account.ProfileName };

JsonObject Forbidden(string message) => new JsonObject { ["error"] = "ForbiddenOperationException", ["errorMessage"] = message };

static string ProfileId(string profileName) =>
    Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes("profile:" + profileName))).ToLowerInvariant();

static void Reply(HttpListenerContext context, int status, JsonObject body)
{
    var bytes = Encoding.UTF8.GetBytes(body.ToJsonString());
    context.Response.StatusCode = status;
    context.Response.ContentType = "application/json";
    context.Response.ContentLength64 = bytes.Length;
    context.Response.OutputStream.Write(bytes);
    context.Response.Close();
}

record Account(string Username, string Password, string? ProfileName, string? ProfileId);
