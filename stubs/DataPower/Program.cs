// Stand-in for the REST management interface of an IBM DataPower Gateway, which can't be had here.
// It serves the three calls that Certificate Viewer makes, over HTTPS on loopback only:
//   GET  /mgmt/domains/config/                  the application domains: one sub-folder of the data folder each
//   GET  /mgmt/config/DOMAIN/CryptoCertificate  the CryptoCertificate objects of a domain: one PEM file each
//   POST /mgmt/actionqueue/DOMAIN               ViewCertificateDetails: fingerprint and dates read from the object's file
// Every call needs the configured user and password (HTTP Basic) or a client certificate.
// Settings, on the command line: --data FOLDER --port 5554 --user admin --password admin --certificate FILE.pem
using System.Globalization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Server.Kestrel.Https;

var builder = WebApplication.CreateBuilder(args);
string data = builder.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "data");
int port = int.Parse(builder.Configuration["port"] ?? "5554");
string user = builder.Configuration["user"] ?? "admin";
string password = builder.Configuration["password"] ?? "admin";

// A self-signed server certificate, made at the first start and kept in CERTIFICATE.pem, its key beside it
// in CERTIFICATE.key: Certificate Viewer connects only once the certificate is trusted
string certificate = builder.Configuration["certificate"] ?? Path.Combine(AppContext.BaseDirectory, "localhost.pem");
string privateKey = Path.ChangeExtension(certificate, ".key");
if (!File.Exists(certificate))
{
    using RSA key = RSA.Create(2048);
    using var created = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
        .CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
    File.WriteAllText(privateKey, key.ExportPkcs8PrivateKeyPem());
    File.WriteAllText(certificate, created.ExportCertificatePem());
}
var serverCertificate = X509Certificate2.CreateFromPemFile(certificate, privateKey);

builder.WebHost.ConfigureKestrel(kestrel => kestrel.ListenLocalhost(port, listen => listen.UseHttps(https =>
{
    https.ServerCertificate = serverCertificate;
    https.ClientCertificateMode = ClientCertificateMode.AllowCertificate;
    https.AllowAnyClientCertificate();
})));

var app = builder.Build();

string basic = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
app.Use(async (context, next) =>
{
    if (context.Connection.ClientCertificate != null || context.Request.Headers.Authorization == basic)
        await next();
    else
        await Json(Error("Authentication failed"), 401).ExecuteAsync(context);
});

// Like the appliance, a single domain or object is answered as an object rather than an array
app.MapGet("/mgmt/domains/config/", () =>
{
    var domains = Directory.GetDirectories(data).Order()
        .Select(folder => (JsonNode)new JsonObject { ["name"] = Path.GetFileName(folder) }).ToArray();
    return Json(new JsonObject { ["domain"] = domains.Length == 1 ? domains[0] : new JsonArray(domains) });
});

app.MapGet("/mgmt/config/{domain}/CryptoCertificate", (string domain) =>
{
    string folder = Path.Combine(data, domain);
    if (!Directory.Exists(folder))
        return Json(Error("Unknown domain " + domain), 404);

    var objects = Directory.GetFiles(folder, "*.pem").Order()
        .Select(file => (JsonNode)new JsonObject { ["name"] = Path.GetFileNameWithoutExtension(file) }).ToArray();
    if (objects.Length == 0)
        return Json(new JsonObject { ["result"] = "No configuration retrieved." });
    return Json(new JsonObject { ["CryptoCertificate"] = objects.Length == 1 ? objects[0] : new JsonArray(objects) });
});

app.MapPost("/mgmt/actionqueue/{domain}", async (string domain, HttpRequest request) =>
{
    var action = await JsonNode.ParseAsync(request.Body);
    string? name = (string?)action?["ViewCertificateDetails"]?["CertificateObject"];
    string file = Path.Combine(data, domain, name + ".pem");
    if (name == null || !File.Exists(file))
        return Json(Error("Unknown CryptoCertificate object " + name), 400);

    X509Certificate2 certificate;
    try
    {
        certificate = X509CertificateLoader.LoadCertificateFromFile(file);
    }
    catch (CryptographicException e)
    {
        return Json(Error("Cannot read the certificate of " + name + ": " + e.Message), 400);
    }

    return Json(new JsonObject
    {
        ["CryptoCertificate"] = new JsonObject
        {
            ["CertificateObject"] = new JsonObject { ["value"] = name },
            ["Domain"] = new JsonObject { ["value"] = domain },
            ["CertificateDetails"] = new JsonObject
            {
                ["fingerprint-sha1"] = certificate.Thumbprint,
                ["NotBefore"] = new JsonObject { ["value"] = Date(certificate.NotBefore) },
                ["NotAfter"] = new JsonObject { ["value"] = Date(certificate.NotAfter) }
            }
        }
    });
});

app.Run();

// JSON names are written as they are: Certificate Viewer reads them case-sensitively
static IResult Json(JsonNode body, int status = 200) => Results.Text(body.ToJsonString(), "application/json", Encoding.UTF8, status);

static JsonObject Error(string message) => new() { ["error"] = message };

static string Date(DateTime date) => date.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss 'UTC'", CultureInfo.InvariantCulture);
