/*
 * Lists the user's and machine's time-valid personal certificates as optional client certificates,
 * then queries a management interface over HTTPS at the entered host and port. The queries use
 * basic authentication or the chosen client certificate. button1_Click clears earlier results,
 * then getDomains reads the domain list into DP_Domains, and getCryptoCertificates runs once per
 * domain. Each run lists the domain's CryptoCertificate objects, POSTs a ViewCertificateDetails
 * action for each, and adds one list view row per successful reply. The basicAuth flag, kept in
 * step with the checkbox, decides which credential each request carries. The filled list view can
 * then be written to a CSV file.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;

namespace Certificate_Viewer
{
    public partial class Form1 : Form
    {


        /// <summary>
        /// Domain names parsed from the domains response; filled by getDomains and iterated by
        /// button1_Click, which clears it first so repeated runs do not query a domain twice.
        /// </summary>
        List<string> DP_Domains = new List<string>();
        string DP_IP = string.Empty;
        /// <summary>
        /// Valid certificates from both stores, held in the same order as the combo box entries
        /// after its first placeholder item, so combo index i maps to certificates[i - 1].
        /// </summary>
        X509Certificate2Collection certificates;
        
        /// <summary>
        /// Mirrors chkBasicAuth.Checked; each request builder checks it to choose between an
        /// Authorization header and a client certificate, never both.
        /// </summary>
        private bool basicAuth;
        /// <summary>
        /// Number of failed detail POSTs in the current run, reset by button1_Click and shown in
        /// the lblError tooltip.
        /// </summary>
        private int counter;

        public Form1()
        {
            InitializeComponent();
            // Must follow InitializeComponent, because loading fills cmbCertificates, which only
            // exists after the designer code has run.
            LoadClientCertificates();
        }

        private void LoadClientCertificates()
        {
            // load all client certificates with their private key

            X509Store storeCurrentUser = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            storeCurrentUser.Open(OpenFlags.ReadOnly);
            // validOnly is true, so besides the time check only certificates that pass validation
            // are returned.
            certificates = storeCurrentUser.Certificates.Find(X509FindType.FindByTimeValid, DateTime.Now, true);

            X509Store storeLocalMachine = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            storeLocalMachine.Open(OpenFlags.ReadOnly);
            // Local machine certificates are appended after the current user's, and the combo box
            // entries follow this same order.
            certificates.AddRange(storeLocalMachine.Certificates.Find(X509FindType.FindByTimeValid, DateTime.Now, true));

            string sItem = "Do not use a client certificate";
            // Item 0 is always a placeholder, so selecting it means no client certificate is
            // attached.
            if (certificates.Count == 0)
            {
                sItem= "No valid certificates found";
            }

            cmbCertificates.Items.Clear();
            cmbCertificates.Items.Add(sItem);
            cmbCertificates.SelectedIndex = 0;

            //Add a list of imported SSL certificates available to the combobox control
            foreach (X509Certificate2 x509 in certificates)
            {
                // An empty FriendlyName falls back to the subject's distinguished name for the
                // display text.
                string CommonName = x509.FriendlyName == string.Empty ? x509.SubjectName.Name : x509.FriendlyName;
                cmbCertificates.Items.Add(CommonName + " (Issued by: " + x509.IssuerName.Name + ")");
            }
        }

        //Get list of domains

        private void getDomains()
        {
            WebResponse response = null;
            string responseFromServer;

            // DP_IP must already be set by button1_Click; the port comes straight from txtPort
            // without validation.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create("https://" + DP_IP + ":" + txtPort.Text + "/mgmt/domains/config/");

            // Accept the server certificate only if it is trusted and issued to the host
            request.ServerCertificateValidationCallback += new RemoteCertificateValidationCallback(delegate (object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
            {
                return errors == SslPolicyErrors.None;
            });

            // Set request type
            request.Method = "GET";

            if (basicAuth)
            {
                //basic authentication
                string sUsername = txtUsername.Text;
                string sPassword = txtPassword.Text;
                // Header value is base64 of "username:password", e.g. "admin" and "pw" become
                // base64 of "admin:pw".
                string credentials = Convert.ToBase64String(Encoding.Default.GetBytes(sUsername + ":" + sPassword));
                request.Headers.Add("Authorization", "Basic " + credentials);

            }
            else
            {
                // Add client authentication certificate to request if selected
                if (cmbCertificates.SelectedIndex != 0)
                {
                    // Offset by one for the placeholder: SelectedIndex 2 selects certificates[1].
                    request.ClientCertificates.Add(certificates[cmbCertificates.SelectedIndex - 1]);
                }
            }



            // Get the response from the request and put into a stream
            try
            {
                response = request.GetResponse();
            }

            catch (WebException WebEx)
            {
                lblError.Text = "Error";
                lblError.ForeColor = Color.Red;
                ToolTip ToolTip1 = new ToolTip();
                ToolTip1.SetToolTip(this.lblError, "Connection Error : " + WebEx.Message);

                // Returning here leaves DP_Domains empty, so the caller's per-domain loop does
                // nothing.
                return;

            }

            // A successful connection resets the indicator from an earlier error back to its
            // neutral "?" state.
            lblError.Text = "?";
            lblError.ForeColor = Color.Black;
            ToolTip ToolTip2 = new ToolTip();
            ToolTip2.SetToolTip(this.lblError, "Connection Error : ");


            // convert stream to string
            StreamReader reader = new StreamReader(response.GetResponseStream());
            responseFromServer = reader.ReadToEnd();
            dynamic jsonResult = JToken.Parse(responseFromServer);
            // A single domain may arrive as one object instead of an array; wrapping it in a
            // one-element JArray lets the same loop handle both shapes.
            foreach (var dp in (jsonResult.domain as JArray ?? new JArray(jsonResult.domain)).Children())
            {
                JProperty jpn = dp.Children<JProperty>().FirstOrDefault(x => x.Name == "name");
                // Each domain entry's "name" property becomes one entry in DP_Domains.
                DP_Domains.Add(jpn.Value.ToString());
            }
        }

        private void getCryptoCertificates(string domain)
        {

            // Return Crypto Certificate Objects
            List<string> jsonCrypto = new List<string>();

            WebResponse response = null;
            string responseFromServer = string.Empty;

            // Lists the CryptoCertificate objects configured in the given domain.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create("https://" + DP_IP + ":" + txtPort.Text + "/mgmt/config/" + domain + "/CryptoCertificate");

            // Accept the server certificate only if it is trusted and issued to the host
            request.ServerCertificateValidationCallback += new RemoteCertificateValidationCallback(delegate (object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
            {
                return errors == SslPolicyErrors.None;
            });

            // Set request type
            request.Method = "GET";

            if (basicAuth)
            {
                //basic authentication
                string sUsername = txtUsername.Text;
                string sPassword = txtPassword.Text;
                string credentials = Convert.ToBase64String(Encoding.Default.GetBytes(sUsername + ":" + sPassword));
                request.Headers.Add("Authorization", "Basic " + credentials);

            }
            else
            {
                // Add client authentication certificate to request if selected
                if (cmbCertificates.SelectedIndex != 0)
                {
                    request.ClientCertificates.Add(certificates[cmbCertificates.SelectedIndex - 1]);
                }
            }



            // Get the response from the request and put into a stream
            try
            {
                response = request.GetResponse();
            }

            catch (WebException WebEx)
            {
                lblError.Text = "Error";
                lblError.ForeColor = Color.Red;
                ToolTip ToolTip1 = new ToolTip();
                ToolTip1.SetToolTip(this.lblError, "Connection Error : " + WebEx.Message);
                return;

            }

            // convert stream to string
            StreamReader reader = new StreamReader(response.GetResponseStream());
            responseFromServer = reader.ReadToEnd();


            // A domain without such objects returns this text, and the method ends before any JSON
            // parsing is done.
            if (responseFromServer.Contains("No configuration retrieved"))
            {
                return;
            }

            dynamic jsonResult = JToken.Parse(responseFromServer);

            
            try
            {
                // The cast fails when only one object exists and the property is a plain object;
                // the catch then reads that object's name directly.
                foreach (var cc in ((JArray)jsonResult["CryptoCertificate"]).Children())
                {
                    JProperty jpn = cc.Children<JProperty>().FirstOrDefault(x => x.Name == "name");
                    jsonCrypto.Add(jpn.Value.ToString());
                }
            }
            catch
            {
                jsonCrypto.Add(jsonResult.CryptoCertificate.name.ToString());
            }



            // Send message to DP
            // POST

            // loop through crypto certificate objects generating crypto strings

            foreach (string jsonc in jsonCrypto)
            {
                // format JSON request
                string jsonCryptoView = "{\"ViewCertificateDetails\":{\"CertificateObject\": \"" + jsonc + "\"}}";



                WebResponse CryptoResponse = null;
                string responseFromCryptoRequest = string.Empty;

                // One POST per certificate object, sent to the domain's action queue with a JSON
                // body naming the object, returns that certificate's details.
                HttpWebRequest cryptorequest = (HttpWebRequest)WebRequest.Create("https://" + DP_IP + ":" + txtPort.Text + "/mgmt/actionqueue/" + domain);

                // Accept the server certificate only if it is trusted and issued to the host
                cryptorequest.ServerCertificateValidationCallback += new RemoteCertificateValidationCallback(delegate (object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
                {
                    return errors == SslPolicyErrors.None;
                });

                // Set request type
                cryptorequest.Method = "POST";

                if (basicAuth)
                {
                    //basic authentication
                    string sUsername = txtUsername.Text;
                    string sPassword = txtPassword.Text;
                    string credentials = Convert.ToBase64String(Encoding.Default.GetBytes(sUsername + ":" + sPassword));
                    cryptorequest.Headers.Add("Authorization", "Basic " + credentials);
                }
                else
                {
                    // Add client authentication certificate to request if selected
                    if (cmbCertificates.SelectedIndex != 0)
                    {
                        cryptorequest.ClientCertificates.Add(certificates[cmbCertificates.SelectedIndex - 1]);
                    }
                }

                // Send the request and get the response from it into a stream
                try
                {
                    // The body has to be written and its stream closed before GetResponse sends
                    // the POST.
                    using (Stream cryptostream = cryptorequest.GetRequestStream())
                    using (StreamWriter cryptowriter = new StreamWriter(cryptostream))
                    {
                        cryptowriter.Write(jsonCryptoView);
                    }

                    CryptoResponse = cryptorequest.GetResponse();
                }

                catch (WebException WebEx)
                {
                    // Convert the exception response into a Stream and then load into Object; a failed connection has none
                    var jResult = WebEx.Response == null ? new JObject(new JProperty("error", WebEx.Message)) : JObject.Parse(new StreamReader(WebEx.Response.GetResponseStream()).ReadToEnd());
                    ListViewItem listItemWithError = new ListViewItem("ERROR: " + jsonc);
                    // counter accumulates over every domain in the run, so the tooltip shows the
                    // running total together with only the latest error message.
                    counter++;
                    ToolTip ToolTip1 = new ToolTip();
                    ToolTip1.SetToolTip(this.lblError, counter.ToString() + " Errors : " + jResult["error"]?.ToString());
                    continue;
                }


                // convert stream to string
                StreamReader certreader = new StreamReader(CryptoResponse.GetResponseStream());
                string jsonCryptoresult = certreader.ReadToEnd();
                var jCResult = JObject.Parse(jsonCryptoresult);
                // The nested CryptoCertificate value is reparsed as its own JObject so that
                // ContainsKey can test its top-level keys.
                var cryptoResult = JObject.Parse(jCResult["CryptoCertificate"].ToString());

                // Replies without a CertificateObject key add no row.
                if (cryptoResult.ContainsKey("CertificateObject"))
                {
                    // Build ListViewItems
                    ListViewItem listItem = new ListViewItem(cryptoResult["CertificateObject"]["value"].ToString());
                    // Sub-items are added in the order of listView1.Columns (Fingerprint, Domain,
                    // Not Before, Not After), not in their display order, so CSV export by column
                    // index lines up.
                    listItem.SubItems.Add(cryptoResult["CertificateDetails"]["fingerprint-sha1"].ToString());
                    listItem.SubItems.Add(cryptoResult["Domain"]["value"].ToString());
                    listItem.SubItems.Add(cryptoResult["CertificateDetails"]["NotBefore"]["value"].ToString());
                    listItem.SubItems.Add(cryptoResult["CertificateDetails"]["NotAfter"]["value"].ToString());
                    listView1.Items.Add(listItem);
                }
                else
                {

                    Console.WriteLine("noCryptoObject");
                }
            }
        }

        /// <summary>
        /// Writes the header row from column titles and then one row per item, all through
        /// WriteCSVRow with the same column filter; a column is skipped when includeHidden is false
        /// and its width is 0.
        /// </summary>
        public static void ListViewToCSV(ListView listView, string filePath, bool includeHidden)
        {
            //make header string
            var result = new StringBuilder();
            // The header uses the same filter as the data rows, so each header cell sits above the
            // matching values.
            WriteCSVRow(result, listView.Columns.Count, i => includeHidden || listView.Columns[i].Width > 0, i => listView.Columns[i].Text);


            //export data rows
            foreach (ListViewItem listItem in listView.Items)
                WriteCSVRow(result, listView.Columns.Count, i => includeHidden || listView.Columns[i].Width > 0, i => listItem.SubItems[i].Text);

            // An existing file at filePath is replaced with the whole text.
            File.WriteAllText(filePath, result.ToString());
        }

        /// <summary>
        /// Quotes every kept value and separates values with commas: for values a, b, c where
        /// column 1 is filtered out, this appends "a","c" and a line break; a skipped first column
        /// does not produce a leading comma.
        /// </summary>
        private static void WriteCSVRow(StringBuilder result, int itemsCount, Func<int, bool> isColumnNeeded, Func<int, string> columnValue)
        {
            bool isFirstTime = true;
            for (int i = 0; i < itemsCount; i++)
            {
                if (!isColumnNeeded(i))
                    continue;

                if (!isFirstTime)
                    result.Append(",");
                isFirstTime = false;

                result.Append(String.Format("\"{0}\"", columnValue(i)));
            }
            result.AppendLine();
        }

        /// <summary>
        /// Clears the results and the domain list before validating, so a rejected attempt still
        /// leaves an empty list.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            listView1.Items.Clear();
            DP_Domains.Clear();
            counter = 0;

            // Certificate mode needs a combo entry and a port; basic auth mode needs a username
            // and password instead and does not check the port here.
            if (!basicAuth && string.IsNullOrEmpty(cmbCertificates.Text)) { return; }
            if (string.IsNullOrEmpty(txtIP.Text)) { return; }

            if (!basicAuth)
            {
                if (string.IsNullOrEmpty(txtPort.Text)) { return; }

            }
            else
            {

                if (string.IsNullOrEmpty(txtUsername.Text)) { return; }
                if (string.IsNullOrEmpty(txtPassword.Text)) { return; }

            }
            Cursor.Current = Cursors.WaitCursor;
           
            // DP_IP has to be copied before getDomains, because each request URL reads it;
            // getDomains must finish before the loop, because the loop reads the DP_Domains it
            // fills.
            DP_IP = txtIP.Text;
            getDomains();

            foreach (string domain in DP_Domains)
            {
                getCryptoCertificates(domain);
            }

            Cursor.Current = Cursors.Default;
            // Export is enabled after any completed run, even when no rows were added.
            btnexport.Enabled = true;

        }

        /// <summary>
        /// Asks for a target path and exports the list view as CSV only if the user confirms.
        /// </summary>
        private void btnexport_Click(object sender, EventArgs e)
        {
            SaveFileDialog saveFileDialog1 = new SaveFileDialog();
            saveFileDialog1.InitialDirectory = @"C:\";
            saveFileDialog1.Title = "Choose Path";
            saveFileDialog1.DefaultExt = "csv";
            saveFileDialog1.Filter = "CSV Files (*.csv)|*.csv";
            saveFileDialog1.FilterIndex = 2;
            saveFileDialog1.RestoreDirectory = true;

            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                // includeHidden is true, so every column is exported, including ones with a width
                // of 0.
                ListViewToCSV(listView1, saveFileDialog1.FileName, true);
            }
        }

        /// <summary>
        /// cmbCertificates and txtUsername share the same form position, so the combo box is hidden
        /// when basic auth is on, and the credential boxes are hidden when it is off.
        /// </summary>
        private void chkBasicAuth_CheckedChanged(object sender, EventArgs e)
        {
            if (chkBasicAuth.Checked)
            {
                // Basic Auth is checked
                basicAuth = true;

                //clear combobox and disable 
                cmbCertificates.Text = "";
                // Disabling and hiding the combo box keeps its SelectedIndex, but the basicAuth
                // flag makes every request ignore it.
                cmbCertificates.Enabled = false;
                cmbCertificates.Visible = false;

                //Enabled Username and Password fields
                txtUsername.Enabled = true;
                txtUsername.Visible = true;
                txtPassword.Enabled = true;
                txtPassword.Visible = true;

                return;
            }

            // Reached only when the box is unchecked, since the checked branch returns early.
            if (!chkBasicAuth.Checked)
            {
                //Basic auth is not checked
                basicAuth = false;

                //enable combobox
                cmbCertificates.Enabled = true;
                cmbCertificates.Visible = true;

                //Disable Username and Password fields
                txtUsername.Enabled = false;
                txtUsername.Visible = false;
                txtPassword.Enabled = false;
                txtPassword.Visible = false;
            }

            return;

        }
    }
}
