// SiteStandIn: a STAND-IN for the site's hosts, not the real ones. It plays the machines, the
// Delivery Controller, the XenServer, the upload service and the update service for tries and
// tests, on loopback only: HTTP at MachineQueryPort and HTTPS (a self-signed certificate made at
// each start) at XenServerPort, both read from src/App.config. Its answers come from Site.xml.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml.Linq;

var builder = WebApplication.CreateBuilder(args);
string root = builder.Environment.ContentRootPath;
var site = XDocument.Load(Path.Combine(root, "Site.xml")).Root;
var settings = XDocument.Load(Path.Combine(root, "..", "..", "src", "App.config")).Root.Element("appSettings").Elements("add")
    .ToDictionary(a => (string)a.Attribute("key"), a => (string)a.Attribute("value"));
builder.WebHost.ConfigureKestrel(kestrel =>
{
    kestrel.ListenLocalhost(int.Parse(settings["MachineQueryPort"]));
    kestrel.ListenLocalhost(int.Parse(settings["XenServerPort"]), listen => listen.UseHttps(CreateCertificate()));
});
var app = builder.Build();
var sessions = new ConcurrentDictionary<string, bool>();
var xenServer = site.Element("XenServer");
var upload = site.Element("Upload");

// A machine's components, by the host name the request was sent to; with a session, the XenServer's.
app.MapGet("/components", (HttpRequest request, string session) =>
{
    var machine = session != null
        ? (sessions.ContainsKey(session) ? xenServer : null)
        : site.Elements("Machine").FirstOrDefault(m => string.Equals((string)m.Attribute("Name"), request.Host.Host, StringComparison.OrdinalIgnoreCase));
    return machine == null ? Results.NotFound() : Xml(new XElement("Components", machine.Elements("Component")));
});

app.MapPost("/session", (HttpRequest request) =>
{
    if (!IsAccount(request, xenServer))
    {
        return Results.Unauthorized();
    }
    string session = Guid.NewGuid().ToString("N");
    sessions[session] = true;
    return Results.Text(session);
});

app.MapDelete("/session/{session}", (string session) => sessions.TryRemove(session, out _) ? Results.Ok() : Results.NotFound());

// Keeps an accepted package in the upload folder under the name it was sent with.
app.MapPost("/upload", async (HttpRequest request, string name) =>
{
    if (!IsAccount(request, upload))
    {
        return Results.Unauthorized();
    }
    string folder = Path.Combine(root, (string)upload.Attribute("Folder"));
    Directory.CreateDirectory(folder);
    await using (var file = File.Create(Path.Combine(folder, Path.GetFileName(name))))
    {
        await request.Body.CopyToAsync(file);
    }
    return Results.Ok();
});

app.MapGet("/update", () => Xml(new XElement("Update", site.Element("Update").Attributes())));

app.Run();

static IResult Xml(XElement element) => Results.Text(element.ToString(), "application/xml");

// True when the request's Basic credentials are the account's user name and password.
static bool IsAccount(HttpRequest request, XElement account)
{
    string header = request.Headers.Authorization;
    if (header == null || !header.StartsWith("Basic "))
    {
        return false;
    }
    string credentials = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6)));
    return credentials == (string)account.Attribute("UserName") + ":" + (string)account.Attribute("Password");
}

static X509Certificate2 CreateCertificate()
{
    using var key = RSA.Create(2048);
    var request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
    var names = new SubjectAlternativeNameBuilder();
    names.AddDnsName("localhost");
    request.CertificateExtensions.Add(names.Build());
    using var certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
    return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
}
