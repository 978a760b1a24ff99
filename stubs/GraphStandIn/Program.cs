// Stand-in for Microsoft Graph v1.0 (graph.microsoft.com) and its sign-in service
// (login.microsoftonline.com), which can't be reached from here: a small working replacement on
// 127.0.0.1:443 for the project's code and MSAL, with the users and the app of tenant.json.
// stubs/standin.sh builds and starts it: GraphStandIn CERT.pem KEY.pem
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

var ignoreCase = StringComparison.OrdinalIgnoreCase;
var tenant = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "tenant.json")))!;
var users = tenant["users"]!.AsArray().Select(u => u!.AsObject()).ToList();
var tokens = new HashSet<string>();
// The Graph store: one JSON item a path; a collection is the items directly below its path.
var store = new Dictionary<string, JsonObject>(StringComparer.OrdinalIgnoreCase);
var uploads = new Dictionary<string, Upload>();
foreach (var user in users)
{
    store["users/" + user["id"]] = user.DeepClone().AsObject();
}

var builder = WebApplication.CreateBuilder();
builder.Logging.ClearProviders();
var certificate = X509Certificate2.CreateFromPemFile(args[0], args[1]);
builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, 443, l => l.UseHttps(certificate)));
var app = builder.Build();

app.Use(async (ctx, next) =>
{
    await next();
    Console.WriteLine($"{ctx.Request.Method} {ctx.Request.Path}{ctx.Request.QueryString} {ctx.Response.StatusCode}");
});

// Sign-in: instance discovery and client-credentials tokens; no interactive sign-in.
app.MapGet("/common/discovery/instance", () => Results.Json(new Dictionary<string, object>
{
    ["tenant_discovery_endpoint"] = "https://login.microsoftonline.com/common/v2.0/.well-known/openid-configuration",
    ["api-version"] = "1.1",
    ["metadata"] = new[]
    {
        new Dictionary<string, object>
        {
            ["preferred_network"] = "login.microsoftonline.com",
            ["preferred_cache"] = "login.windows.net",
            ["aliases"] = new[] { "login.microsoftonline.com", "login.windows.net", "login.microsoft.com", "sts.windows.net" }
        }
    }
}));

app.MapPost("/{tenantId}/oauth2/v2.0/token", async (HttpContext ctx) =>
{
    var form = await ctx.Request.ReadFormAsync();
    if (form["grant_type"] != "client_credentials")
    {
        return Results.Json(new { error = "unsupported_grant_type", error_description = "Only client_credentials is served here." }, statusCode: 400);
    }
    var known = tenant["applications"]!.AsArray().Any(a =>
        (string?)a!["appId"] == form["client_id"] && (string?)a["clientSecret"] == form["client_secret"]);
    if (!known)
    {
        return Results.Json(new { error = "invalid_client", error_description = "Unknown client or wrong secret." }, statusCode: 401);
    }
    var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
    lock (tokens)
    {
        tokens.Add(token);
    }
    return Results.Json(new { token_type = "Bearer", expires_in = 3599, ext_expires_in = 3599, access_token = token });
});

// Upload sessions take no token: the upload URL itself is the permission.
app.MapPut("/upload/{sessionId}", async (HttpContext ctx, string sessionId) =>
{
    var range = Regex.Match(ctx.Request.Headers["Content-Range"].ToString(), @"^bytes (\d+)-(\d+)/(\d+)$");
    var data = new MemoryStream();
    await ctx.Request.Body.CopyToAsync(data);
    JsonNode? answer;
    int status;
    lock (store)
    {
        (status, answer) = Receive(sessionId, range, data.ToArray());
    }
    await Write(ctx, status, answer, null);
});

app.Map("/v1.0/{**path}", async (HttpContext ctx, string? path) =>
{
    var auth = ctx.Request.Headers.Authorization.ToString();
    bool signedIn;
    lock (tokens)
    {
        // Any known token reaches every path; unlike Graph, no permission of the app is checked
        // here.
        signedIn = auth.StartsWith("Bearer ") && tokens.Contains(auth.Substring(7));
    }
    if (!signedIn)
    {
        await Write(ctx, 401, ErrorBody("InvalidAuthenticationToken", "Access token is empty or invalid."), null);
        return;
    }
    // Only PUT takes a raw body, a file's content; the other methods take a JSON object or none.
    var content = new MemoryStream();
    await ctx.Request.Body.CopyToAsync(content);
    content.Position = 0;
    JsonObject? body = null;
    var text = ctx.Request.Method == "PUT" ? "" : await new StreamReader(content).ReadToEndAsync();
    try
    {
        body = text.Trim().Length > 0 ? JsonNode.Parse(text)!.AsObject() : null;
    }
    catch (Exception ex) when (ex is System.Text.Json.JsonException || ex is InvalidOperationException)
    {
        await Write(ctx, 400, ErrorBody("BadRequest", "The body is no JSON object."), null);
        return;
    }
    // users/{userPrincipalName} stands for users/{id}.
    var segments = (path ?? "").Trim('/').Split('/');
    if (segments.Length > 1 && segments[0].Equals("users", ignoreCase))
    {
        var user = users.FirstOrDefault(u => segments[1].Equals((string?)u["userPrincipalName"], ignoreCase));
        segments[1] = user == null ? segments[1] : (string)user["id"]!;
    }
    var ifMatch = ctx.Request.Headers.IfMatch.ToString();
    var representation = ctx.Request.Headers["Prefer"].ToString().Contains("return=representation");
    (int Status, JsonNode? Body, string? ETag) result;
    lock (store)
    {
        result = Handle(ctx.Request.Method, string.Join("/", segments), body, content.ToArray(), ifMatch.Length > 0 ? ifMatch : null,
            representation, ctx.Request.Query["$filter"].ToString());
    }
    await Write(ctx, result.Status, result.Body, result.ETag);
});

app.Run();

(int, JsonNode?, string?) Handle(string method, string path, JsonObject? body, byte[] content, string? ifMatch, bool representation, string filter)
{
    var cut = path.LastIndexOf('/');
    var parent = cut < 0 ? "" : path.Substring(0, cut);
    var last = path.Substring(cut + 1);
    store.TryGetValue(path, out var item);
    if (item != null && ifMatch != null && ifMatch != "*" && ifMatch != (string?)item["@odata.etag"])
    {
        return Error(412, "PreconditionFailed", "The If-Match header does not match the item's ETag.");
    }
    switch (method)
    {
        case "GET":
            if (item != null)
            {
                return (200, item, (string?)item["@odata.etag"]);
            }
            if (filter.Length > 0)
            {
                return path.Equals("users", ignoreCase) ? FindUsers(filter) : Error(400, "BadRequest", "$filter is served on users only.");
            }
            // Below a user, paths alternate between collection and item: a user's collections
            // are there even when empty.
            var parts = path.Split('/');
            var userCollection = parts.Length > 2 && parts.Length % 2 == 1 && parts[0].Equals("users", ignoreCase) && store.ContainsKey("users/" + parts[1]);
            var children = Below(path, false).Select(k => store[k].DeepClone()).ToArray();
            if (children.Length == 0 && !userCollection)
            {
                return NotFound(path);
            }
            return (200, new JsonObject { ["value"] = new JsonArray(children) }, null);
        case "POST":
            if (last.Equals("send", ignoreCase))
            {
                return Send(parent);
            }
            if (last.Equals("createUploadSession", ignoreCase))
            {
                return CreateUploadSession(parent, body);
            }
            // Any path takes a POST and keeps whatever body it gets, with a new id. Graph only
            // creates items in the collections it defines and checks their properties.
            var created = body ?? new JsonObject();
            created["id"] = Guid.NewGuid().ToString();
            created["@odata.etag"] = NewETag();
            store[path + "/" + created["id"]] = created;
            return (201, created, (string?)created["@odata.etag"]);
        case "PATCH":
            // A PATCH on a missing item creates it here, where Graph answers 404.
            item ??= new JsonObject { ["id"] = last };
            Merge(item, body ?? new JsonObject());
            item["@odata.etag"] = NewETag();
            store[path] = item;
            return (representation ? 200 : 204, representation ? item : null, (string?)item["@odata.etag"]);
        case "PUT":
            var file = FileItem((string?)item?["id"] ?? Guid.NewGuid().ToString(), content);
            store[path] = file;
            return (item == null ? 201 : 200, file, (string?)file["@odata.etag"]);
        case "DELETE":
            if (item == null)
            {
                return NotFound(path);
            }
            foreach (var key in Below(path, true).Append(path))
            {
                store.Remove(key);
            }
            return (204, null, null);
        default:
            return Error(405, "MethodNotAllowed", method + " is not served here.");
    }
}

// proxyAddresses/any(x:x eq 'smtp:ADDRESS'), where two single quotes stand for one.
(int, JsonNode?, string?) FindUsers(string filter)
{
    // Only this one filter form is understood; Graph's OData $filter takes many more expressions
    // and properties.
    var match = Regex.Match(filter, @"^proxyAddresses/any\(x:x eq '((?:[^']|'')*)'\)$", RegexOptions.IgnoreCase);
    if (!match.Success)
    {
        return Error(400, "BadRequest", "Unsupported filter: " + filter);
    }
    var address = match.Groups[1].Value.Replace("''", "'");
    var found = users.Where(u => u["proxyAddresses"]!.AsArray().Any(a => address.Equals((string?)a, ignoreCase)));
    return (200, new JsonObject { ["value"] = new JsonArray(found.Select(u => u.DeepClone()).ToArray()) }, null);
}

// users/{user}/messages/{id}/send moves the message with all below it to the sent items.
(int, JsonNode?, string?) Send(string messagePath)
{
    var parts = messagePath.Split('/');
    if (parts.Length != 4 || !parts[2].Equals("messages", ignoreCase) || !store.ContainsKey(messagePath))
    {
        return NotFound(messagePath);
    }
    // The message only moves to the sender's sent items. Unlike Graph, nothing is delivered to the
    // recipients' mailboxes.
    var sent = $"users/{parts[1]}/mailFolders/sentItems/messages/{parts[3]}";
    foreach (var key in Below(messagePath, true).Append(messagePath))
    {
        store[sent + key.Substring(messagePath.Length)] = store[key];
        store.Remove(key);
    }
    return (202, null, null);
}

(int, JsonNode?, string?) CreateUploadSession(string attachmentsPath, JsonObject? body)
{
    var messagePath = attachmentsPath.Substring(0, Math.Max(0, attachmentsPath.LastIndexOf('/')));
    if (!store.ContainsKey(messagePath))
    {
        return NotFound(messagePath);
    }
    var attachment = body?.FirstOrDefault(p => p.Key.Equals("attachmentItem", ignoreCase)).Value;
    var size = (long?)attachment?["size"] ?? 0;
    if (size <= 0 || size > int.MaxValue)
    {
        return Error(400, "BadRequest", "The attachment item needs a size.");
    }
    var id = Guid.NewGuid().ToString("N");
    uploads[id] = new Upload(attachmentsPath, (string?)attachment!["name"] ?? "", new byte[size]);
    return (201, new JsonObject
    {
        ["uploadUrl"] = "https://graph.microsoft.com/upload/" + id,
        ["expirationDateTime"] = DateTime.UtcNow.AddHours(1).ToString("o"),
        ["nextExpectedRanges"] = new JsonArray("0-")
    }, null);
}

// Takes the bytes that Content-Range names; with the last of them the file attachment is added.
(int, JsonNode?) Receive(string sessionId, Match range, byte[] data)
{
    if (!uploads.TryGetValue(sessionId, out var upload))
    {
        return (404, ErrorBody("ResourceNotFound", "No upload session " + sessionId));
    }
    var from = range.Success ? long.Parse(range.Groups[1].Value) : -1;
    if (from != upload.Received || long.Parse(range.Groups[2].Value) - from + 1 != data.Length
        || long.Parse(range.Groups[3].Value) != upload.Content.Length || from + data.Length > upload.Content.Length)
    {
        return (416, ErrorBody("InvalidRange", $"Expected bytes {upload.Received}- of {upload.Content.Length}."));
    }
    data.CopyTo(upload.Content, from);
    upload.Received += data.Length;
    if (upload.Received < upload.Content.Length)
    {
        return (200, new JsonObject
        {
            ["expirationDateTime"] = DateTime.UtcNow.AddHours(1).ToString("o"),
            ["nextExpectedRanges"] = new JsonArray($"{upload.Received}-")
        });
    }
    uploads.Remove(sessionId);
    var attachment = FileItem(Guid.NewGuid().ToString(), upload.Content);
    attachment["@odata.type"] = "#microsoft.graph.fileAttachment";
    attachment["name"] = upload.Name;
    store[upload.AttachmentsPath + "/" + attachment["id"]] = attachment;
    return (201, null);
}

// A file as the store keeps it: its size, its bytes in base64 and a new ETag.
JsonObject FileItem(string id, byte[] content) => new JsonObject
{
    ["id"] = id,
    ["size"] = content.Length,
    ["contentBytes"] = Convert.ToBase64String(content),
    ["@odata.etag"] = NewETag()
};

IEnumerable<string> Below(string path, bool all) => store.Keys
    .Where(k => k.StartsWith(path + "/", ignoreCase) && (all || k.IndexOf('/', path.Length + 1) < 0))
    .ToList();

// A null value removes the property; objects merge property by property.
void Merge(JsonObject target, JsonObject patch)
{
    foreach (var (key, value) in patch.ToList())
    {
        if (value == null)
        {
            target.Remove(key);
        }
        else if (value is JsonObject inner && target[key] is JsonObject existing)
        {
            Merge(existing, inner);
        }
        else
        {
            target[key] = value.DeepClone();
        }
    }
}

string NewETag() => "W/\"" + Convert.ToBase64String(RandomNumberGenerator.GetBytes(12)) + "\"";

JsonObject ErrorBody(string code, string message) =>
    new JsonObject { ["error"] = new JsonObject { ["code"] = code, ["message"] = message } };

(int, JsonNode?, string?) Error(int status, string code, string message) => (status, ErrorBody(code, message), null);

(int, JsonNode?, string?) NotFound(string path) => Error(404, "ResourceNotFound", "Resource not found: " + path);

async Task Write(HttpContext ctx, int status, JsonNode? body, string? etag)
{
    ctx.Response.StatusCode = status;
    if (etag != null)
    {
        ctx.Response.Headers.ETag = etag;
    }
    if (body != null)
    {
        ctx.Response.ContentType = "application/json";
        await ctx.Response.WriteAsync(body.ToJsonString());
    }
}

class Upload(string attachmentsPath, string name, byte[] content)
{
    public string AttachmentsPath { get; } = attachmentsPath;
    public string Name { get; } = name;
    public byte[] Content { get; } = content;
    public long Received { get; set; }
}
