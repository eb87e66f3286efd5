/*
 * Runs a loopback SMTP sink that plays the server side of an SMTP dialogue and stores the text of
 * each mail's DATA section, then drives the error-report form and a failing database connect and
 * checks what arrives. SmtpSink publishes its host and port through environment variables when it
 * is built, and the sends the tests trigger are expected to reach it there. Its accept loop runs
 * on a background thread and adds to Mails under a lock. The test thread reads Mails once the
 * click or call has returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace ObleZo.Tests
{
    /// <summary>An SMTP sink on 127.0.0.1 (a free port, set as OBLEZO_SMTP_PORT) that keeps each mail's DATA text.</summary>
    public sealed class SmtpSink : IDisposable
    {
        /// <summary>
        /// Filled by the Serve thread under lock(Mails); a mail is added only after its terminating
        /// "." line has been read.
        /// </summary>
        public readonly List<string> Mails = new List<string>();
        /// <summary>
        /// Port 0 makes the OS pick a free port, which is read back from LocalEndpoint once the
        /// listener has started.
        /// </summary>
        private readonly TcpListener objListener = new TcpListener(IPAddress.Loopback, 0);
        /// <summary>
        /// Volatile so the Serve thread sees the flag that Dispose sets on the test thread.
        /// </summary>
        private volatile bool bStopped;

        public SmtpSink()
        {
            // Start must come first: LocalEndpoint carries the real port only after the listener
            // has started.
            objListener.Start();
            Environment.SetEnvironmentVariable("OBLEZO_SMTP_HOST", "127.0.0.1");
            Environment.SetEnvironmentVariable("OBLEZO_SMTP_PORT", ((IPEndPoint)objListener.LocalEndpoint).Port.ToString());
            // A background thread so a sink that is never disposed does not keep the test process
            // alive.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (true)
            {
                try
                {
                    using (TcpClient objClient = objListener.AcceptTcpClient())
                    {
                        // A client that stops sending makes ReadLine throw after 5 s; the catch
                        // below then returns to accepting.
                        objClient.ReceiveTimeout = 5000;
                        StreamReader objReader = new StreamReader(objClient.GetStream());
                        StreamWriter objWriter = new StreamWriter(objClient.GetStream()) { AutoFlush = true, NewLine = "\r\n" };
                        objWriter.WriteLine("220 sink");
                        // Every command except DATA and QUIT, such as HELO, MAIL or RCPT, gets a
                        // plain "250 ok"; the sink checks nothing.
                        for (string sLine; (sLine = objReader.ReadLine()) != null && !sLine.StartsWith("QUIT");)
                        {
                            if (sLine.StartsWith("DATA"))
                            {
                                objWriter.WriteLine("354 go on");
                                StringBuilder sbMail = new StringBuilder();
                                for (string sData; (sData = objReader.ReadLine()) != null && sData != ".";)
                                    sbMail.AppendLine(sData);
                                lock (Mails) Mails.Add(sbMail.ToString());
                            }
                            // After DATA this 250 acknowledges the end of the mail text, as the
                            // sender expects.
                            objWriter.WriteLine("250 ok");
                        }
                        objWriter.WriteLine("221 bye");
                    }
                }
                catch (Exception) { if (bStopped) return; }
            }
        }

        public void Dispose()
        {
            // Set before Stop, so the exception Stop causes in AcceptTcpClient ends Serve instead
            // of looping again.
            bStopped = true;
            objListener.Stop();
        }
    }

    public class ReportTests
    {
        [Fact]
        public void ErrorReportMailsItsFieldsAndAnEmptyFieldSendsNothing()
        {
            using (SmtpSink objSink = new SmtpSink())
            using (MessageBoxes boxes = new MessageBoxes())
            using (ErrorReport frmReport = new ErrorReport())
            {
                frmReport.Show();
                frmReport.Controls["txtName"].Text = "Tess";
                frmReport.Controls["txtEmail"].Text = "tess@local.example";
                ((Button)frmReport.Controls["btnSend"]).PerformClick();
                // The description is still empty, so nothing is sent and a message asking for the
                // name is shown.
                Assert.Empty(objSink.Mails);
                Assert.Contains("Enter your name", boxes.All);

                frmReport.Controls["txtDescription"].Text = "The tree stays empty";
                ((Button)frmReport.Controls["btnSend"]).PerformClick();
                // Single also proves the first, refused click queued no mail.
                string sMail = Assert.Single(objSink.Mails);
                Assert.Contains("Subject: Error Report : Tess", sMail);
                Assert.Contains("From: tess@local.example", sMail);
                Assert.Contains("To: support@mailexport.example", sMail);
                Assert.Contains("The tree stays empty", sMail);
                Assert.Contains("has been sent", boxes.All);
            }
        }

        [Fact]
        public void DbConnectMailsTheErrorOfAFileThatIsNotAnEdb()
        {
            // File names are appended to sDir by concatenation below, so the formatted folder path
            // is used as a prefix.
            string sDir = Util.FormatFolderPath(Path.Combine(Path.GetTempPath(), "reporttests-" + Guid.NewGuid().ToString("N")));
            Directory.CreateDirectory(sDir);
            // Plain text under an .edb name, so opening it as a database fails.
            File.WriteAllText(sDir + "bad.edb", "not an edb");
            try
            {
                using (SmtpSink objSink = new SmtpSink())
                {
                    // This user name is expected in the subject of the mailed error report.
                    ClsData.sUserName = "tester@local.example";
                    Assert.False(new ClsDatabase { sAppData = sDir }.dbConnect(sDir + "bad.edb", 8192, 10));
                    string sMail = Assert.Single(objSink.Mails);
                    Assert.Contains("Subject: System Information Error : tester@local.example", sMail);
                    Assert.Contains("ClsDatabase.dbConnect", sMail);
                }
            }
            finally
            {
                // In finally, so the temporary folder goes even when an assertion fails.
                Util.DeleteFolder(sDir);
            }
        }
    }
}
