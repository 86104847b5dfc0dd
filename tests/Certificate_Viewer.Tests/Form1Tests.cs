/*
 * Runs Form1 end to end against DataPower stub processes. The Appliance fixture copies the sample
 * data, creates a client certificate in a temporary per-user store, starts two stub processes, and
 * on disposal kills them and deletes its folder. xUnit makes one Appliance for the Form1Tests
 * class and shares it across every test. Form1Tests reaches Form1's private controls and handlers
 * through reflection: View fills the fields and calls the button handler, Rows reads the ListView
 * back, and Certificates builds the expected rows from the PEM files on disk.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Certificate_Viewer.Tests
{
    // Starts the DataPower stand-in on a free loopback port with a copy of its sample data, plus an
    // object that is not a certificate, and points Mono's CurrentUser stores at a temporary folder
    // that holds one client certificate and trusts the stand-in's server certificate. A second stand-in
    // holds a copy of the domain "default" alone.
    public sealed class Appliance : IDisposable
    {
        /// <summary>
        /// A new folder for each fixture, named from a Guid in "N" format (32 hex digits, no
        /// dashes); data, one, config, the keys and the export all live here, so Dispose removes
        /// everything at once.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "certificate-viewer-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Both ports are kept as strings because they are pasted into txtPort and into command
        /// lines.
        /// </summary>
        public readonly string Port;
        public readonly string OneDomainPort;
        readonly string stubs;
        /// <summary>
        /// Every stub process is recorded here so that Dispose can kill it.
        /// </summary>
        readonly List<Process> started = new List<Process>();

        public Appliance()
        {
            // BaseDirectory ends with a separator, and GetDirectoryName of "a/b/" gives "a/b", so
            // TrimEnd is needed for each step to actually climb one folder.
            string repository = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(repository, "stubs")))
                repository = Path.GetDirectoryName(repository.TrimEnd(Path.DirectorySeparatorChar));
            stubs = Path.Combine(repository, "stubs", "DataPower");

            foreach (string file in Directory.GetFiles(Path.Combine(stubs, "data"), "*", SearchOption.AllDirectories))
            {
                // Cuts the stub's data path off the front, e.g.
                // ".../stubs/DataPower/data/default/x.pem" becomes "default/x.pem" under
                // Root/data; "/data/" counts 6 characters of a '/'-separated path.
                string copy = Path.Combine(Root, "data", file.Substring(stubs.Length + "/data/".Length));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            // The stub answers 400 for the details of this object because its file does not load
            // as a certificate; this is the failing object that the tests count.
            Directory.CreateDirectory(Path.Combine(Root, "data", "damaged"));
            File.WriteAllText(Path.Combine(Root, "data", "damaged", "damaged.pem"), "not a certificate");

            // Before the first store access, as Mono reads the folder once
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
            // The openssl and certmgr runs use Root as their working directory, which exists only
            // after the copy loop above has created folders in it.
            AddClientCertificate();

            // As Program does before it creates Form1
            ServicePointManager.DefaultConnectionLimit = int.MaxValue;

            // When the stub first starts, it writes localhost.pem into Root, and Start returns
            // only once the port accepts connections, so the file exists for cert-sync to trust.
            Port = Start(Path.Combine(Root, "data"));
            Run("cert-sync", "--user localhost.pem");

            // The second data folder holds only a "default" sub-folder, so the domain list has one
            // entry; its stub reuses the localhost.pem that is already written and trusted.
            string one = Path.Combine(Root, "one", "default");
            Directory.CreateDirectory(one);
            foreach (string file in Directory.GetFiles(Path.Combine(Root, "data", "default")))
                File.Copy(file, Path.Combine(one, Path.GetFileName(file)));
            OneDomainPort = Start(Path.GetDirectoryName(one));
        }

        // A stand-in on a free port, with the same server certificate: its port
        string Start(string data)
        {
            // Port 0 lets the OS choose a free port; the listener is stopped so that the stub can
            // bind that port itself.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            // Takes the first DataPower.dll found under any build output folder; First throws if
            // the stub has not been built.
            string dll = Directory.GetFiles(Path.Combine(stubs, "bin"), "DataPower.dll", SearchOption.AllDirectories).First();
            started.Add(Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --data \"{data}\" --port {port} --certificate \"{Path.Combine(Root, "localhost.pem")}\" --Logging:LogLevel:Default=Warning") { UseShellExecute = false }));
            // Polls every 200 ms. Once i reaches 100 the filter no longer matches, so after about
            // 20 s of refused connects the SocketException escapes and the fixture fails.
            for (int i = 0; ; i++)
            {
                try { using (new TcpClient("localhost", int.Parse(port))) return port; }
                catch (SocketException) when (i < 100) { Thread.Sleep(200); }
            }
        }

        // Mono can't use a private key of which a value has a leading zero byte: make another until it takes one
        void AddClientCertificate()
        {
            // A single CA, valid for two days, signs every client certificate that the loop below
            // tries.
            Run("openssl", "req -x509 -newkey rsa:2048 -nodes -keyout ca.key -subj \"/CN=Test Client CA\" -days 2 -out ca.pem");
            do
            {
                // Each try starts from empty stores, so at most one client certificate is present;
                // the CA trust is removed here too and is added again by cert-sync in the loop.
                if (Directory.Exists(Path.Combine(Root, "config")))
                    Directory.Delete(Path.Combine(Root, "config"), true);
                Run("openssl", "req -newkey rsa:2048 -nodes -keyout client.key -subj \"/CN=Test User\" -out client.csr");
                Run("openssl", "x509 -req -in client.csr -CA ca.pem -CAkey ca.key -CAcreateserial -days 2 -out client.pem");
                Run("openssl", "pkcs12 -export -in client.pem -inkey client.key -out client.pfx -passout pass:secret -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1");
                Run("cert-sync", "--user ca.pem");
                // -add puts the certificate into the user's My store and -importKey adds its
                // private key from the same password-protected PKCS#12 file.
                Run("certmgr", "-add -c -p secret My client.pfx");
                Run("certmgr", "-importKey -c -p secret My client.pfx");
                var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadOnly);
                // The loop ends only once some certificate in CurrentUser My reports a private
                // key.
                if (store.Certificates.Cast<X509Certificate2>().Any(x509 => x509.HasPrivateKey))
                    return;
            } while (true);
        }

        void Run(string program, string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false, WorkingDirectory = Root }))
            {
                process.WaitForExit();
                // Any nonzero exit fails the fixture, with the command line as the message.
                Assert.True(process.ExitCode == 0, program + " " + arguments);
            }
        }

        public void Dispose()
        {
            foreach (var stub in started)
            {
                // The processes are stopped before Root is deleted, because they serve files from
                // it.
                stub.Kill();
                stub.WaitForExit();
            }
            Directory.Delete(Root, true);
        }
    }

    public class Form1Tests : IClassFixture<Appliance>
    {
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        readonly Appliance appliance;

        public Form1Tests(Appliance appliance)
        {
            this.appliance = appliance;
        }

        /// <summary>
        /// Reads a private Form1 field by name; a wrong name makes GetField return null and the
        /// call throw.
        /// </summary>
        static T Get<T>(Form1 form, string field) => (T)typeof(Form1).GetField(field, Private).GetValue(form);

        /// <summary>
        /// Calls a private event handler with a null sender, on the test thread; the tests read the
        /// results right after, so they rely on the handler finishing its requests before it
        /// returns.
        /// </summary>
        static void Click(Form1 form, string handler) => typeof(Form1).GetMethod(handler, Private).Invoke(form, new object[] { null, EventArgs.Empty });

        // The text of the newest ToolTip that Form1 set on the control
        static string ToolTipOf(Control control)
        {
            // Each ToolTip attached to a control adds a handler to its MouseEnter event; the last
            // handler in that list belongs to the newest ToolTip, and its Target is cast back to
            // read the text.
            object key = typeof(Control).GetField("MouseEnterEvent", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var events = (EventHandlerList)typeof(Component).GetProperty("Events", Private).GetValue(control);
            return ((ToolTip)events[key].GetInvocationList().Last().Target).GetToolTip(control);
        }

        // A port that forwards the first CONNECTIONS connections to the stand-in's PORT, then refuses connections
        static string Forward(string port, int connections)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Each accepted client is piped both ways to the stub with unawaited copies; after
            // CONNECTIONS accepts the listener stops, so later connects are refused.
            new Thread(() =>
            {
                for (int i = 0; i < connections; i++)
                {
                    var client = listener.AcceptTcpClient();
                    var server = new TcpClient("localhost", int.Parse(port));
                    client.GetStream().CopyToAsync(server.GetStream());
                    server.GetStream().CopyToAsync(client.GetStream());
                }
                listener.Stop();
            }).Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
        }

        Form1 View(string host, string user = null, string password = null, int certificate = 0, string port = null)
        {
            // Without a port, the stub that has every domain is used.
            port = port ?? appliance.Port;
            var form = new Form1();
            Get<TextBox>(form, "txtIP").Text = host;
            Get<TextBox>(form, "txtPort").Text = port;
            // Index 0 is the "Do not use a client certificate" entry, as
            // ViewWithTheChosenClientCertificate checks.
            Get<ComboBox>(form, "cmbCertificates").SelectedIndex = certificate;
            if (user != null)
            {
                Get<CheckBox>(form, "chkBasicAuth").Checked = true;
                Get<TextBox>(form, "txtUsername").Text = user;
                Get<TextBox>(form, "txtPassword").Text = password;
            }
            // Mono reuses a connection whatever client certificate it was opened with: each View starts with none
            ServicePointManager.FindServicePoint(new Uri("https://localhost:" + port)).CloseConnectionGroup("");
            Click(form, "button1_Click");
            return form;
        }

        /// <summary>
        /// Each row's subitems are joined with "|" and the rows are sorted, so the order in which
        /// Form1 lists them does not matter.
        /// </summary>
        static string[] Rows(Form1 form) => Get<ListView>(form, "listView1").Items.Cast<ListViewItem>()
            .Select(item => string.Join("|", item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(sub => sub.Text))).OrderBy(row => row).ToArray();

        // A row per readable certificate file: object name, fingerprint, domain, not before, not after
        string[] Certificates() => Directory.GetFiles(Path.Combine(appliance.Root, "data"), "*.pem", SearchOption.AllDirectories)
            .Where(file => !file.EndsWith("damaged.pem")).Select(file =>
            {
                // The domain column is the name of the file's parent folder, matching how the stub
                // maps domains to folders.
                var certificate = new X509Certificate2(file);
                string Date(DateTime date) => date.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss 'UTC'");
                return string.Join("|", Path.GetFileNameWithoutExtension(file), certificate.Thumbprint, Path.GetFileName(Path.GetDirectoryName(file)),
                    Date(certificate.NotBefore), Date(certificate.NotAfter));
            }).OrderBy(row => row).ToArray();

        [Fact]
        public void StartOpensTheWindowWithTheIconOfItsResources()
        {
            using (var form = new Form1())
            {
                form.Show();
                Assert.Equal("Certificate Viewer", form.Text);
                Assert.Equal(new Size(16, 16), form.Icon.Size);
                Assert.True(Get<Button>(form, "button1").Visible);
            }
        }

        [Fact]
        public void ViewWithBasicAuthListsEveryCertificateOfEveryDomainAndCountsTheObjectThatFails()
        {
            var form = View("localhost", "admin", "admin");

            // The sample data holds three readable certificates; damaged.pem gives no row.
            Assert.Equal(3, Rows(form).Length);
            Assert.Equal(Certificates(), Rows(form));
            Assert.Equal("?", Get<Label>(form, "lblError").Text);
            // Only damaged.pem fails, so the count is 1.
            Assert.StartsWith("1 Errors : ", ToolTipOf(Get<Label>(form, "lblError")));
            Assert.True(Get<Button>(form, "btnexport").Enabled);

            // Viewed again, the failing object is counted once
            Click(form, "button1_Click");
            Assert.StartsWith("1 Errors : ", ToolTipOf(Get<Label>(form, "lblError")));

            // An appliance with one domain answers it as an object rather than an array
            Assert.Equal(Certificates().Where(row => row.Contains("|default|")), Rows(View("localhost", "admin", "admin", port: appliance.OneDomainPort)));
        }

        [Fact]
        public void ViewWithTheChosenClientCertificate()
        {
            var items = Get<ComboBox>(new Form1(), "cmbCertificates").Items.Cast<string>().ToList();
            Assert.Equal("Do not use a client certificate", items[0]);
            // A positive index means the certificate made by AddClientCertificate, with its CA as
            // issuer, is offered in the list.
            int chosen = items.IndexOf("CN=Test User (Issued by: CN=Test Client CA)");
            Assert.True(chosen > 0);

            // With neither Basic auth nor a client certificate, the stub's middleware answers 401.
            var refused = View("localhost");
            Assert.Equal("Error", Get<Label>(refused, "lblError").Text);
            Assert.Empty(Rows(refused));

            Assert.Equal(Certificates(), Rows(View("localhost", certificate: chosen)));
        }

        [Fact]
        public void ViewShowsErrorForAWrongPasswordAndDoesNothingWithoutHost()
        {
            var refused = View("localhost", "admin", "wrong");
            var label = Get<Label>(refused, "lblError");
            Assert.Equal("Error", label.Text);
            Assert.Equal(Color.Red, label.ForeColor);
            Assert.Contains("401", ToolTipOf(label));
            Assert.Empty(Rows(refused));

            // The server certificate is issued to localhost
            var impostor = View("127.0.0.1", "admin", "admin");
            Assert.Equal("Error", Get<Label>(impostor, "lblError").Text);
            Assert.Empty(Rows(impostor));

            // An appliance that stops after it has listed the objects of its one domain: the connections for
            // their details are refused, and each object is counted
            var stopped = View("localhost", "admin", "admin", port: Forward(appliance.OneDomainPort, 2));
            Assert.Empty(Rows(stopped));
            Assert.StartsWith("2 Errors : ", ToolTipOf(Get<Label>(stopped, "lblError")));

            // With an empty host nothing is requested: the label keeps "?" and export stays
            // disabled.
            var idle = View("", "admin", "admin");
            Assert.Equal("?", Get<Label>(idle, "lblError").Text);
            Assert.False(Get<Button>(idle, "btnexport").Enabled);
        }

        [Fact]
        public void BasicAuthSwapsTheCertificatesForUserAndPassword()
        {
            using (var form = new Form1())
            {
                form.Show();
                var basicAuth = Get<CheckBox>(form, "chkBasicAuth");
                // Arrays let Assert.All check both groups the same way whichever way the checkbox
                // is set.
                Control[] certificates = { Get<ComboBox>(form, "cmbCertificates") };
                Control[] credentials = { Get<TextBox>(form, "txtUsername"), Get<TextBox>(form, "txtPassword") };

                basicAuth.Checked = true;
                Assert.All(certificates, control => Assert.False(control.Visible));
                Assert.All(credentials, control => Assert.True(control.Visible && control.Enabled));

                basicAuth.Checked = false;
                Assert.All(certificates, control => Assert.True(control.Visible && control.Enabled));
                Assert.All(credentials, control => Assert.False(control.Visible));
            }
        }

        [Fact]
        public void ExportWritesTheHeadersAndAQuotedRowPerCertificate()
        {
            var form = View("localhost", "admin", "admin");
            string csv = Path.Combine(appliance.Root, "export.csv");

            // With true the first line holds the column headers, as the check on lines[0] expects.
            Form1.ListViewToCSV(Get<ListView>(form, "listView1"), csv, true);

            var lines = File.ReadAllLines(csv);
            Assert.Equal("\"Object Name\",\"Fingerprint\",\"Domain\",\"Not Before\",\"Not After\"", lines[0]);
            // Each expected row "a|b" becomes "\"a\",\"b\""; the data lines are sorted to match
            // the sorted expectation.
            Assert.Equal(Certificates().Select(row => "\"" + row.Replace("|", "\",\"") + "\""), lines.Skip(1).OrderBy(line => line));
        }
    }
}
