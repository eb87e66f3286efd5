/*
 * Sends one HTTP GET or POST request and returns the response body as a string, reporting failure
 * through a bool result instead of an exception. ExecutePost reorders its arguments for HttpPost
 * and adds one more failure rule. HttpPost builds the URL by plain concatenation and can route the
 * request through a proxy read from saved data files. For HTTPS it sets process-wide
 * ServicePointManager settings that also apply to later requests. The proxy branch writes
 * ClsData.bProxyEnabled, which other code can read after the call.
 */
using System;
using System.Net;
using System.Text;
using System.IO;
using System.Windows.Forms;
using System.Web;

namespace ObleZo
{
    // HTTP Response Class where HTTP Response is stored and parsed

    #region HTTP

    public class Http
    {
        /// <summary>
        /// Certificate validation callback installed for HTTPS. It accepts a server certificate
        /// only when the framework reports no policy errors, so a name mismatch or an untrusted
        /// chain makes the request fail and HttpPost return false.
        /// </summary>
        public bool AcceptAllCertifications(object sender,
           System.Security.Cryptography.X509Certificates.X509Certificate certification,
           System.Security.Cryptography.X509Certificates.X509Chain chain,
           System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }
        public bool HttpPost(String strServer, String sPagePath, String PostData, Boolean bProxy, String sHttps, String sRequestMethod, bool bTls, out string sOutData)
        {
            string sURL = "";

            System.IO.StreamReader loReader = null;
            System.IO.Stream strHttpResponseStream = null;
            System.Net.WebResponse strResponseObject = null;
            System.Net.WebProxy objWebProxy = new WebProxy();

            int iPortNum = 0;

            try
            {

                sURL = sHttps + strServer + sPagePath;
                if (sHttps.ToLower().IndexOf("https://") >= 0)
                {
                    System.Net.ServicePointManager.ServerCertificateValidationCallback
                        = new System.Net.Security.RemoteCertificateValidationCallback(AcceptAllCertifications);
                    // With bTls set, only TLS 1.2 is allowed; otherwise the operating system picks
                    // the protocol.
                    if (bTls)
                        System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    else
                        System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.SystemDefault;

                }
                System.Net.WebRequest objWebRequest = System.Net.WebRequest.Create(sURL);

                #region  Proxy Options

                if (bProxy)
                {
                    // These start empty, so if the reads below do not fill them, the checks fall
                    // through to a direct connection.
                    string sProxyServer = string.Empty;
                    string sProxyPort = string.Empty;
                    string sProxyUserName = string.Empty;
                    string sProxyUserPwd = string.Empty;

                    string sAppDataPath = Util.GetAppDataPath(Application.StartupPath);
                    string sUCDDlg = Util.FormatFolderPath(sAppDataPath.Replace("2defbd4a818b221", ""));

                    Util.ReadLoginData(sUCDDlg, "PrxServer.dat", ref sProxyPort, ref sProxyServer);
                    Util.ReadLoginData(sUCDDlg, "PrxUser.dat", ref sProxyUserPwd, ref sProxyUserName);

                    // Cleared first so that it reads true only when this call actually configures
                    // a proxy.
                    ClsData.bProxyEnabled = false;
                    try
                    {
                        // If the port does not parse, the exception is swallowed and iPortNum
                        // stays 0.
                        iPortNum = int.Parse(Util.ConvertToType("Int32", sProxyPort));
                    }
                    catch { }

                    if (!string.IsNullOrEmpty(sProxyServer) && !string.IsNullOrEmpty(sProxyPort))
                    {
                        Util.WriteTrace("Login is attempting via PROXY as proxy is enabled : " + sProxyServer + "<>" + sProxyPort);

                        ClsData.bProxyEnabled = true;

                        objWebRequest.Proxy = new WebProxy(sProxyServer, iPortNum);
                        // Credentials are attached only when both the user name and the password
                        // are present.
                        if (!string.IsNullOrEmpty(sProxyUserName) && !string.IsNullOrEmpty(sProxyUserPwd))
                        {
                            ICredentials credCache = new NetworkCredential(sProxyUserName, sProxyUserPwd);
                            objWebRequest.Proxy.Credentials = credCache;                           
                        }
                    }
                    else
                    {
                        // A null Proxy bypasses any system default proxy, so a half-filled
                        // configuration gives a direct connection rather than the machine setting.
                        objWebRequest.Proxy = null;
                        Util.WriteTrace("Login is attempting non PROXY as proxy parameter is incorrect");
                    }
                }
                else
                {
                    objWebRequest.Proxy = null;
                    Util.WriteTrace("Login is attempting direct connection");
                }

                #endregion

                // Any method other than GET, compared without regard to case, is sent as POST; for
                // example "put" becomes POST.
                if (sRequestMethod.ToUpper() == "GET")
                    objWebRequest.Method = "GET";
                else
                    objWebRequest.Method = "POST";

                // ContentLength must be set before GetRequestStream. The stream is closed before
                // GetResponse so the body is complete. The same variable is reused below for the
                // response stream.
                if (sRequestMethod.ToUpper() != "GET")
                {

                    //// Convert the post data string to bytes
                    byte[] objPostDataBytes = System.Text.Encoding.UTF8.GetBytes(PostData);

                    // Set the url-form-encoded MIME type. This is required for a POST in HTTP 
                    objWebRequest.ContentType = "application/x-www-form-urlencoded";

                    //// Set the data length of the POST request 
                    objWebRequest.ContentLength = objPostDataBytes.Length;


                    //// Query the request stream and write the post data to it
                    strHttpResponseStream = objWebRequest.GetRequestStream();

                    strHttpResponseStream.Write(objPostDataBytes, 0, objPostDataBytes.Length);

                    //// Close the request stream
                    strHttpResponseStream.Close();
                }

                //// Now request for a response
                strResponseObject = objWebRequest.GetResponse();

                //// Fetch the response back into a stream reader
                strHttpResponseStream = strResponseObject.GetResponseStream();
                loReader = new System.IO.StreamReader(strHttpResponseStream);

                //// Read it back as a string 
                string strHttpResponse = loReader.ReadToEnd();

                //// Close the reader
                if (loReader != null)
                    loReader.Close();

                if (strHttpResponseStream != null)
                    strHttpResponseStream.Close();

                if (strResponseObject != null)
                    strResponseObject.Close();

                //// Return it
                sOutData = strHttpResponse;
                return true;
            }
            catch (Exception e)
            {
                // Closes whatever was opened before the failure. Any of these may still be null if
                // the exception came early.
                if (strHttpResponseStream != null)
                    strHttpResponseStream.Close();

                if (strResponseObject != null)
                    strResponseObject.Close();

                if (loReader != null)
                    loReader.Close();

                sOutData = string.Empty;
                return false;
            }
        }

      

        /// <summary>
        /// Takes sRequestMethod before sHttps, the reverse of HttpPost, and swaps them back when
        /// passing them on. Returns false when the transport fails, with the output set to empty.
        /// Also returns false when the body contains "unknown error" in any case, and then the out
        /// value still holds the full response text.
        /// </summary>
        public Boolean ExecutePost(string sServerAddress,
                            string sCgiPath,
                            string sParam,
                            Boolean bProxy,
                            string sRequestMethod,
                            string sHttps,
                            bool bTls,
                            out string sNearestServerName)
        {

            try
            {
                if (!HttpPost(
                                sServerAddress,
                                sCgiPath,
                                sParam,
                                bProxy,
                                sHttps,
                                sRequestMethod,
                                bTls,
                                out sNearestServerName))
                {
                    sNearestServerName = "";
                    return false;
                }

                if (!string.IsNullOrEmpty(sNearestServerName) && sNearestServerName.ToLower().Contains("unknown error"))
                {
                    return false;
                }
                return true;
            }
            catch
            {
                sNearestServerName = "";
                return false;
            }
        }
    }

    #endregion
}
