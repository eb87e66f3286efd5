/*
 * Drives the sign-in and source-chooser forms against fake licence servers listening on loopback
 * sockets. SignIn points the licence URL at the given address and clicks Sign In. The first test's
 * server reads the posted form and answers 403, after which the trial flags must be set. The
 * second test's server reads only the start of the TLS ClientHello and closes, so the sign-in
 * fails but the offered protocol version can be checked. The chooser test counts its validation
 * messages. Tests share static ClsData flags, an environment variable and open windows, which the
 * finally blocks reset or dispose.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace ObleZo.Tests
{
    public class StartTests
    {
        // Signs in on frmLogin against the licence server at sUrl; returns the messages shown.
        private static string SignIn(string sUrl)
        {
            // Set before the form is created and clicked, so the request goes to the fake server's
            // URL.
            Environment.SetEnvironmentVariable("OBLEZO_LICENCE_URL", sUrl);
            using (MessageBoxes boxes = new MessageBoxes())
            using (frmLogin frmSignIn = new frmLogin(null))
            {
                frmSignIn.Show();
                frmSignIn.Controls["txtUserName"].Text = "tester@local.example";
                frmSignIn.Controls["txtLicenceKey"].Text = "ABCD-1234";
                ((Button)frmSignIn.Controls["btnSignIn"]).PerformClick();
                // All texts shown in message boxes during the click.
                return boxes.All;
            }
        }

        [Fact]
        public void SignInStaysTrialWhenTheLicenceServerRefuses()
        {
            TcpListener objListener = new TcpListener(IPAddress.Loopback, 0);
            objListener.Start();
            // Written by the server thread; read only after Join, which makes the whole request
            // visible to the test thread.
            string sRequest = "";
            // The licence server: reads the posted form (saying "100 Continue" if asked) and answers 403.
            Thread objServer = new Thread(() =>
            {
                try
                {
                    using (TcpClient objClient = objListener.AcceptTcpClient())
                    {
                        objClient.ReceiveTimeout = 5000;
                        NetworkStream objStream = objClient.GetStream();
                        byte[] bBuffer = new byte[8192];
                        // Stops once the text holds "key=", the form's last field, or when the
                        // client closes and Read returns 0.
                        for (int nRead; !sRequest.Contains("key=") && (nRead = objStream.Read(bBuffer, 0, bBuffer.Length)) > 0;)
                        {
                            sRequest += Encoding.UTF8.GetString(bBuffer, 0, nRead);
                            // A client sending "Expect: 100-continue" holds back the body until
                            // this interim reply, so it is sent once the header block's blank line
                            // has arrived. 25 is the byte length of that reply.
                            if (sRequest.EndsWith("\r\n\r\n") && sRequest.Contains("100-continue"))
                                objStream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"), 0, 25);
                        }
                        // Content-Length 7 matches "refused"; Connection: close ends the exchange.
                        byte[] bAnswer = Encoding.ASCII.GetBytes("HTTP/1.1 403 Forbidden\r\nContent-Length: 7\r\nConnection: close\r\n\r\nrefused");
                        objStream.Write(bAnswer, 0, bAnswer.Length);
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true };
            objServer.Start();
            try
            {
                Assert.Contains("continues as trial version", SignIn("http://127.0.0.1:" + ((IPEndPoint)objListener.LocalEndpoint).Port + "/licence"));
                // True only if the server thread finished, that is read the request and answered,
                // within 5 s.
                Assert.True(objServer.Join(5000));
                Assert.Contains("POST /licence", sRequest);
                // The @ is percent-encoded as %40 in the form body.
                Assert.Contains("user=tester%40local.example&key=ABCD-1234", sRequest);
                // After the refusal the 100-item trial limits are on for EDB, OST and PST.
                Assert.True(ClsData.b100MailsAllowedEDB && ClsData.b100MailsAllowedOST && ClsData.b100MailsAllowedPST);
                Assert.False(ClsData.bPSTAllowedFull || ClsData.bOffice365AllowedFull || ClsData.bLiveExchangeAllowedFull || frmMainEDB.bAllowPSTSave);
            }
            finally
            {
                objListener.Stop();
                // Disposes any frmEDBOST windows still open so they do not carry into later tests.
                Application.OpenForms.OfType<frmEDBOST>().ToList().ForEach(f => f.Dispose());
            }
        }

        [Fact]
        public void SignInOverHttpsOffersTls12()
        {
            TcpListener objListener = new TcpListener(IPAddress.Loopback, 0);
            objListener.Start();
            // 11 bytes cover the 5-byte TLS record header and the 4-byte handshake header, leaving
            // the ClientHello's client_version at indexes 9 and 10.
            byte[] bHello = new byte[11];
            // The licence server over https: reads the client's hello up to the version it offers (bytes 9 and 10), then closes.
            Thread objServer = new Thread(() =>
            {
                try
                {
                    using (TcpClient objClient = objListener.AcceptTcpClient())
                        for (int n = 0, nRead; n < bHello.Length && (nRead = objClient.GetStream().Read(bHello, n, bHello.Length - n)) > 0; n += nRead) { }
                }
                catch (Exception) { }
            }) { IsBackground = true };
            objServer.Start();
            try
            {
                // The server closes without a ServerHello, so the handshake fails and the form
                // reports the server unreachable.
                Assert.Contains("Unable to reach the licence server", SignIn("https://127.0.0.1:" + ((IPEndPoint)objListener.LocalEndpoint).Port + "/licence"));
                Assert.True(objServer.Join(5000));
                // 0x16 is the TLS handshake record type, and version bytes 3,3 denote TLS 1.2.
                Assert.Equal(new byte[] { 0x16, 3, 3 }, new[] { bHello[0], bHello[9], bHello[10] });
            }
            finally
            {
                objListener.Stop();
                Environment.SetEnvironmentVariable("OBLEZO_LICENCE_URL", null);
                Application.OpenForms.OfType<frmEDBOST>().ToList().ForEach(f => f.Dispose());
            }
        }

        [Fact]
        public void SourceChooserNamesAMissingTypeAnEmptyPathAndAMissingFile()
        {
            using (MessageBoxes boxes = new MessageBoxes())
            using (frmEDBOST frmChooser = new frmEDBOST())
            {
                // Counted first, so the last assertion shows that none of the three clicks opened
                // a main window.
                int nMainWindows = Application.OpenForms.OfType<frmMainEDB>().Count();
                frmChooser.Show();
                CheckBox chkPST = (CheckBox)frmChooser.Controls["chkPSTExport"];
                Button btnContinue = (Button)frmChooser.Controls["btnContinue"];
                // Ticking and unticking runs the change handler both ways and leaves no type
                // chosen for the first Continue.
                chkPST.Checked = true;
                chkPST.Checked = false;
                btnContinue.PerformClick();
                chkPST.Checked = true;
                // A path of only a space is treated as missing.
                frmChooser.Controls["txtPSTPath"].Text = " ";
                btnContinue.PerformClick();
                // A fresh GUID name in the temp folder, so the file cannot exist.
                frmChooser.Controls["txtPSTPath"].Text = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pst");
                btnContinue.PerformClick();
                // One message per click, in click order.
                Assert.Equal(3, boxes.Texts.Count);
                Assert.StartsWith("Select one of the export method", boxes.Texts[0]);
                Assert.StartsWith("Select the PST file", boxes.Texts[1]);
                Assert.StartsWith("Invalid file path. Ensure that the PST", boxes.Texts[2]);
                Assert.Equal(nMainWindows, Application.OpenForms.OfType<frmMainEDB>().Count());
            }
        }
    }
}
