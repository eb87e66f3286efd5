/*
 * Moves exported mailbox items into Exchange or Office 365 over EWS and lists the mailboxes on a
 * server. A caller connects with ConnectExchangeServer, then calls ImportOnlineServer for each
 * item. CheckforFolderID resolves a backslash-separated folder path through CreateFolder, which
 * finds or creates each level under the message folder root, and caches the result in FolderHash.
 * UploadItems then picks an upload routine by folder class string, and each routine reads the
 * whole file as MIME and saves it into that folder. ListMailboxesNew queries mailboxes through
 * remote PowerShell and ListMailboxes through EWS name resolution; errors are mostly traced or
 * returned as text rather than thrown.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Exchange.WebServices.Data;
using System.Net;
using System.Management.Automation.Runspaces;
using System.Management.Automation;
using System.Collections.ObjectModel;
using System.Collections;
using System.Security.AccessControl;
using System.Security.Cryptography.X509Certificates;
using System.Security;
using System.Security.Cryptography;
using System.Collections.Generic;

namespace ObleZo
{
	/// <summary>
	/// FolderHash is the only instance state, so each instance keeps its own path-to-folder cache;
	/// a new instance starts empty and resolves every folder on the server again.
	/// </summary>
	class Office365
	{
		/// <summary>
		/// Keys are the exact path strings passed to CheckforFolderID, compared case-sensitively by
		/// the default Hashtable comparer, so "Inbox\A" and "inbox\A" are cached separately; a
		/// value may be null when resolution failed.
		/// </summary>
		public Hashtable FolderHash = new Hashtable();
        private static System.Net.Security.RemoteCertificateValidationCallback bm;
        static bool RedirectionCallback(string url)
        {
            return url.ToLower().StartsWith("https://");
        }

        /// <summary>
        /// Reads the file at path as raw MIME into a new EmailMessage bound to service and saves it
        /// into folder. Errors, including a missing file, are traced and not rethrown, so the
        /// caller cannot tell whether the item arrived.
        /// </summary>
        static void UploadItemMail(ref ExchangeService service, ref FolderId folder, string path)
        {
            try
            {
                EmailMessage emailMessage = new EmailMessage(service);
                using (FileStream fStream = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    // The buffer is sized to the stream length up front, and the loop copes with
                    // Read returning fewer bytes than asked; if the file ends early, the rest of
                    // the buffer stays zero-filled and is still sent as MIME.
                    byte[] cEmailMessageBuffer = new byte[fStream.Length];
                    int bytesToRead = (int)fStream.Length;
                    int bytesRead = 0;

                    while (bytesToRead > 0)
                    {
                        int read = fStream.Read(cEmailMessageBuffer, bytesRead, bytesToRead);
                        if (read == 0)
                            break;

                        bytesRead += read;
                        bytesToRead -= read;
                    }

                    // Modified UTF8 Encoding to read all unicode characters to bug 
                    emailMessage.MimeContent = new MimeContent("UTF-8", cEmailMessageBuffer);
                }
                // Extended MAPI property 0x0E07 of integer type is set to 1 before the first Save,
                // so the value is sent with the request that creates the item rather than by a
                // later update.
                ExtendedPropertyDefinition PidTagMessageFlagsProp = new ExtendedPropertyDefinition(0x0E07, MapiPropertyType.Integer);

                // Set the property on the e-mail message.
                emailMessage.SetExtendedProperty(PidTagMessageFlagsProp, 1);
                try
                {
                    // If Save throws on a new item, Update cannot save it, so the error goes to the
                    // trace below. Otherwise Update is tried twice with AutoResolve, and an error
                    // from the second try is dropped with no trace entry.
                    emailMessage.Save(folder);
                }
                catch (Exception ex)
                {
                    if (emailMessage.IsNew)
                        throw;
                    try
                    {
                        try
                        {
                            emailMessage.Update(ConflictResolutionMode.AutoResolve);
                        }
                        catch
                        {
                            emailMessage.Update(ConflictResolutionMode.AutoResolve);
                        }
                    }
                    catch
                    {
                    }
                }
                emailMessage = null;

            }
            catch (Exception ex)
            {
                // Reached by a file error, a failed Save of a new item, or any error before Save;
                // the full exception text is written with the method name as prefix.
                Util.WriteTrace("Error in uploaditemmail " + ex.ToString());
            }
        }
        /// <summary>
        /// Same read-and-save sequence as for mail, but for a contact file. A failed Update after a
        /// failed Save of a saved item is discarded silently; other errors reach the trace.
        /// </summary>
        static void UploadItemContact(ref ExchangeService service, ref FolderId folder, string path)
        {
            try
            {
                Microsoft.Exchange.WebServices.Data.Contact contact = new Microsoft.Exchange.WebServices.Data.Contact(service);
                using (FileStream fStream = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    // Same whole-file read as for mail: a short read ends the loop and leaves the
                    // tail of the buffer zero-filled.
                    byte[] cEmailMessageBuffer = new byte[fStream.Length];
                    int bytesToRead = (int)fStream.Length;
                    int bytesRead = 0;

                    while (bytesToRead > 0)
                    {
                        int read = fStream.Read(cEmailMessageBuffer, bytesRead, bytesToRead);
                        if (read == 0)
                            break;

                        bytesRead += read;
                        bytesToRead -= read;
                    }

                    // Modified UTF8 Encoding to read all unicode characters to bug 
                    contact.MimeContent = new MimeContent("UTF-8", cEmailMessageBuffer);
                }
                try
                {
                    contact.Save(folder);
                }
                catch (Exception ex)
                {
                    // A failed Save leaves the contact without a server Id, so IsNew stays true
                    // and this rethrow carries the error to the outer trace.
                    if (contact.IsNew)
                        throw;
                    try
                    {
                        try
                        {
                            contact.Update(ConflictResolutionMode.AutoResolve);
                        }
                        catch
                        {
                            contact.Update(ConflictResolutionMode.AutoResolve);
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                Util.WriteTrace("Error in uploaditemcontact " + ex.ToString());
            }
        }

        /// <summary>
        /// Same read-and-save sequence for an appointment file. Unlike the contact path, a failure
        /// of the second Update is traced here, with the same prefix as the outer catch, so the
        /// trace alone does not show which stage failed.
        /// </summary>
        static void UploadItemAppointment(ref ExchangeService service, ref FolderId folder, string path)
        {
            try
            {
                Appointment appointment = new Appointment(service);
                using (FileStream fStream = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    byte[] cEmailMessageBuffer = new byte[fStream.Length];
                    int bytesToRead = (int)fStream.Length;
                    int bytesRead = 0;

                    while (bytesToRead > 0)
                    {
                        int read = fStream.Read(cEmailMessageBuffer, bytesRead, bytesToRead);
                        if (read == 0)
                            break;

                        bytesRead += read;
                        bytesToRead -= read;
                    }

                    // Modified UTF8 Encoding to read all unicode characters to bug 
                    appointment.MimeContent = new MimeContent("UTF-8", cEmailMessageBuffer);
                }
                try
                {
                    appointment.Save(folder);
                }
                catch (Exception ex)
                {
                    // A new appointment whose Save failed cannot be updated, so its error is
                    // rethrown to the outer catch.
                    if (appointment.IsNew)
                        throw;
                    try
                    {
                        try
                        {
                            appointment.Update(ConflictResolutionMode.AutoResolve);
                        }
                        catch
                        {
                            appointment.Update(ConflictResolutionMode.AutoResolve);
                        }
                    }
                    catch (Exception ex2)
                    {
                        Util.WriteTrace("Error in uploaditemappointment " + ex2.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Util.WriteTrace("Error in uploaditemappointment " + ex.ToString());
            }
        }

        /// <summary>
        /// Gets the top level folder.
        /// </summary>
        /// <param name="folderName">Name of the folder.</param>
        /// <returns></returns>
        static Folder GetTopLevelFolder(string folderName, string folderType, ref ExchangeService m_exchangeService, ref string sErrorDesc)
        {
            // sErrorDesc is empty when a folder is returned. When lookup or creation fails, it
            // holds the exception text and null is returned.
            sErrorDesc = "";
            try
            {
                // A null service is only traced. The FindFolders call below then throws, and the
                // outer catch fills sErrorDesc.
                if (m_exchangeService == null)
                {
                    Util.WriteTrace("m_exchangeService null");
                }
                Util.WriteTrace("folderName " + folderName + "folderType " + folderType);
                // Lists the folders FindFolders returns under the message folder root, asking for
                // int.MaxValue of them in one page; the first whose DisplayName equals folderName,
                // ignoring case, is returned, so "inbox" finds "Inbox".
                FindFoldersResults folders = m_exchangeService.FindFolders(WellKnownFolderName.MsgFolderRoot, new FolderView(int.MaxValue));
                // A null folderName makes Equals throw inside this lambda; the outer catch then
                // puts that text in sErrorDesc and null is returned.
                foreach (Folder folder in folders.Where(folder => folderName.Equals(folder.DisplayName, StringComparison.InvariantCultureIgnoreCase)))
                {
                    return folder;
                }

                // No match: a new folder with this display name and folderType as its class is
                // saved directly under the root, and the saved object, now holding its server Id,
                // is returned.
                var topLevelFolder = new Folder(m_exchangeService);
                topLevelFolder.DisplayName = folderName;
                topLevelFolder.FolderClass = folderType;
                try
                {
                    topLevelFolder.Save(WellKnownFolderName.MsgFolderRoot);
                    var folderId = topLevelFolder.Id;
                    return topLevelFolder;
                }
                catch (Exception ex)
                {
                    sErrorDesc = ex.ToString();
                }
            }
            catch (Exception ex)
            {
                sErrorDesc = ex.ToString();
            }
            return null;
        }

        /// <summary>
        /// Gets the folder.
        /// </summary>
        /// <param name="parentFolderId">The parent folder id.</param>
        /// <param name="folderName">Name of the folder.</param>
        /// <returns></returns>
        static Folder GetFolder(FolderId parentFolderId, string folderName, string folderType, ref ExchangeService m_exchangeService)
        {
            // Same find-or-create as at the top level, but under parentFolderId. Any failure
            // is traced and returns null.
            try
            {
                FindFoldersResults folders = m_exchangeService.FindFolders(parentFolderId, new FolderView(int.MaxValue));
                // Only the first case-insensitive match is used, so a name shared by sibling
                // folders resolves to whichever the server lists first.
                foreach (Folder folder in folders.Where(folder => folderName.Equals(folder.DisplayName, StringComparison.InvariantCultureIgnoreCase)))
                {
                    return folder;
                }
                // Created only when no child matched; folderType becomes its FolderClass, the same
                // class the caller gave for every level of the path.
                Folder newFolder = new Folder(m_exchangeService);
                newFolder.DisplayName = folderName;
                newFolder.FolderClass = folderType;
                try
                {
                    newFolder.Save(parentFolderId);
                    var folderId = newFolder.Id;
                    return newFolder;
                }
                catch (Exception ex)
                {
                    Util.WriteTrace("Error in GetFolder : " + ex.ToString());
                }
            }
            catch (Exception ex)
            {
                Util.WriteTrace("Error in GetFolder : " + ex.ToString());
            }
            return null;
        }

        /// <summary>
        /// Walks ewsFolderPath one backslash-separated segment at a time: the first is found or
        /// created at the top level, each later one under the folder from the step before, all with
        /// the same folderType. For "Inbox\Projects\Old" it calls GetTopLevelFolder("Inbox"), then
        /// GetFolder(Inbox.Id, "Projects"), then GetFolder(Projects.Id, "Old"), and returns the Old
        /// folder.
        /// </summary>
        public static Folder CreateFolder(string ewsFolderPath, string folderType, ref ExchangeService m_service)
        {
            // Split keeps empty segments, so a trailing backslash adds an empty final name to look
            // up or create, and an empty path gives one empty segment.
            String[] dirs = ewsFolderPath.Split('\\');
            Folder curfolder = null;
            Folder prevfolder = null;
            for (int i = 0; i < dirs.Length; i++)
            {
                if (i == 0)
                {
                    // The lookup's error text is dropped here; only a null result carries the
                    // failure forward.
                    string sErrorDesc = "";
                    curfolder = GetTopLevelFolder(dirs[i], folderType, ref m_service, ref sErrorDesc);
                    prevfolder = curfolder;
                }
                else
                {
                    // If the previous step returned null, curfolder.Id throws a
                    // NullReferenceException, which leaves this method and reaches
                    // CheckforFolderID's trace.
                    curfolder = GetFolder(curfolder.Id, dirs[i], folderType, ref m_service);
                    prevfolder = curfolder;
                }
            }
            // prevfolder always equals curfolder, so this is the result of the last step, or null
            // when that step failed.
            return prevfolder;
        }

        /// <summary>
        /// Returns the cached folder for the path, or resolves it on the server and caches it.
        /// Errors are traced, and folder then keeps whatever it held before.
        /// </summary>
        public void CheckforFolderID(string folderpath, string folderType, ref ExchangeService service_local, ref Folder folder)
        {
            try
            {
                Folder folderExistingID = null;
                try
                {
                    // A missing key yields null from the Hashtable indexer; this catch covers a
                    // null folderpath, which the indexer rejects, and a cached value that is not a
                    // Folder.
                    folderExistingID = (Folder)FolderHash[folderpath];
                }
                catch (Exception ex)
                {
                }
                // A null from CreateFolder is cached too, and this test cannot tell it from a
                // missing key. The next call for that path resolves again and assigns folder, then
                // Add throws on the existing key and the outer catch traces it, so the caller
                // still gets the new result.
                if (folderExistingID == null)
                {
                    folder = Office365.CreateFolder(folderpath, folderType, ref service_local);
                    FolderHash.Add(folderpath, folder);
                }
                else
                {
                    folder = folderExistingID;
                }
            }
            catch (Exception ex)
            {
                Util.WriteTrace("Error in CheckforFolderID : " + ex.ToString());
            }
        }

        /// <summary>
		/// Uploads the item task.
		/// </summary>
		/// <param name="service">The service.</param>
		/// <param name="folder">The folder.</param>
		/// <param name="path">The path.</param>
		private static void UploadItemTask(ref ExchangeService service, ref FolderId folder, string path)
        {
            // Same sequence for a task file. The second Update is not guarded here, so its
            // exception reaches the outer catch and its trace, as a failed Save of a new item does.
            try
            {
                Task task = new Task(service);
                using (FileStream fStream = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    byte[] cEmailMessageBuffer = new byte[fStream.Length];
                    int bytesToRead = (int)fStream.Length;
                    int bytesRead = 0;

                    while (bytesToRead > 0)
                    {
                        int read = fStream.Read(cEmailMessageBuffer, bytesRead, bytesToRead);
                        if (read == 0)
                            break;

                        bytesRead += read;
                        bytesToRead -= read;
                    }

                    // Modified UTF8 Encoding to read all unicode characters to bug 
                    task.MimeContent = new MimeContent("UTF-8", cEmailMessageBuffer);
                }

                try
                {
                    // Same save, rethrow and double Update sequence as for mail, applied to the
                    // task item.
                    task.Save(folder);
                }
                catch (Exception ex)
                {
                    if (task.IsNew)
                        throw;
                    try
                    {
                        task.Update(ConflictResolutionMode.AutoResolve);
                    }
                    catch
                    {
                        task.Update(ConflictResolutionMode.AutoResolve);
                    }
                }
            }
            catch (Exception ex)
            {
                Util.WriteTrace("Error in uploaditemtask " + ex.ToString());
            }
        }

        /// <summary>
        /// Chooses the upload routine from the folder class string, matched exactly and
        /// case-sensitively; any other value, including null, is uploaded as a mail message. Each
        /// routine traces its own errors, and this catch adds nothing.
        /// </summary>
        public void UploadItems(ref ExchangeService service, string itemType, ref FolderId folderid, string itempath)
        {
            try
            {
                switch (itemType)
                {
                    case "IPF.Note":
                        UploadItemMail(ref service, ref folderid, itempath);
                        break;
                    case "IPF.Contact":
                        UploadItemContact(ref service, ref folderid, itempath);
                        break;
                    case "IPF.Appointment":
                        UploadItemAppointment(ref service, ref folderid, itempath);
                        break;
                    case "IPF.Task":
                        UploadItemTask(ref service, ref folderid, itempath);
                        break;
                    default:
                        UploadItemMail(ref service, ref folderid, itempath);
                        break;
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Resets the process-wide ServicePointManager certificate callback to null, so HTTPS
        /// connections use the framework's default certificate checks; this affects every request
        /// in the application domain, not only the ones made here.
        /// </summary>
        private static void Security()
        {
            System.Net.ServicePointManager.ServerCertificateValidationCallback = null;
        }

        /// <summary>
        /// Lists mailbox addresses through remote PowerShell: Office 365 at its public endpoint
        /// with Basic authentication, or an on-premises server named by sDomainName with Kerberos.
        /// Credentials come from ClsData. sError is cleared on entry and holds the exception
        /// message on failure, and the list is returned either way, possibly empty.
        /// </summary>
        static public List<string> ListMailboxesNew(ref string sError, bool bOffice365, string sDomainName)
        {
            List<string> mailboxes = new List<string>();
            sError = "";
            try
            {
                Security();

                // PSCredential takes a SecureString, so the stored password is copied into one a
                // character at a time.
                System.Security.SecureString sPassword = new System.Security.SecureString();

                foreach (char c in ClsData.OFFICE365_DOMAIN_PSD.ToCharArray())
                {
                    sPassword.AppendChar(c);
                }

                PSCredential credentials = new PSCredential(ClsData.OFFICE365_USER_NAME, sPassword);

                //Create the connection URI and initialize it to null
                Uri connectionUri = null;
                WSManConnectionInfo wsManConnectionInfo = null;

                // bOffice365 chooses both the endpoint and authentication here and the address
                // member read from each result further down.
                if (bOffice365)
                {
                    //Set the appropriate connection URL for Office 365
                    connectionUri = new Uri("https://ps.outlook.com/PowerShell-LiveID?PSVersion=2.0");

                    //Create the connection info object
                    wsManConnectionInfo = new WSManConnectionInfo(connectionUri, @"http://schemas.microsoft.com/powershell/Microsoft.Exchange", credentials);

                    //Specify that it will be Basic authentication
                    wsManConnectionInfo.AuthenticationMechanism = AuthenticationMechanism.Basic;

                }
                else
                {
                    //Set the appropriate connection URL for Exchange Server
                    string connectionUrl = "http://" + sDomainName + "/powershell";

                    //Specify the name of the schema for the connection
                    string shellUri = @"http://schemas.microsoft.com/powershell/Microsoft.Exchange";

                    //Create the connection info object
                    wsManConnectionInfo = new WSManConnectionInfo(new Uri(connectionUrl), shellUri, credentials);

                    //Specify that it will be Kerberos authentication
                    wsManConnectionInfo.AuthenticationMechanism = AuthenticationMechanism.Kerberos;
                }

                //Keep the certificate verification settings enabled
                wsManConnectionInfo.SkipCACheck = false;
                wsManConnectionInfo.SkipCNCheck = false;
                wsManConnectionInfo.SkipRevocationCheck = false;

                //Set a default max redirection count
                wsManConnectionInfo.MaximumConnectionRedirectionCount = 4;

                //Initialize a new runspace in which the command will be run
                Runspace runspace = RunspaceFactory.CreateRunspace(wsManConnectionInfo);

                //Open the runspace
                runspace.Open();
                // ResultSize Unlimited lifts the cmdlet's default cap, so every mailbox is
                // returned in one invocation.
                Command getMailBox = new Command("get-mailbox");
                getMailBox.Parameters.Add("ResultSize", "Unlimited");
                Pipeline remotePipe = runspace.CreatePipeline();
                remotePipe.Commands.Add(getMailBox);
                Collection<PSObject> PsMailBoxes = remotePipe.Invoke();
                foreach (PSObject Mailbox in PsMailBoxes)
                {
                    // Office 365 results are read from WindowsEmailAddress and on-premises ones
                    // from PrimarySmtpAddress. A mailbox without that value is skipped.
                    if (Mailbox.Members[bOffice365 ? "WindowsEmailAddress" : "PrimarySmtpAddress"]?.Value == null)
                        continue;
                    // Same member as tested above, so Value is known to be non-null when ToString
                    // is called.
                    if (bOffice365)
                    {
                        mailboxes.Add(Mailbox.Members["WindowsEmailAddress"].Value.ToString());// .DisplayName
                    }
                    else
                    {
                        mailboxes.Add(Mailbox.Members["PrimarySmtpAddress"].Value.ToString());// .DisplayName
                    }
                }
                // List<string>.Sort with no comparer orders the addresses by the current culture's
                // string comparison.
                if (mailboxes.Count > 0)
                {
                    mailboxes.Sort();
                }
                remotePipe.Runspace.Close();
                remotePipe.Runspace.Dispose();
                remotePipe.Stop();
                remotePipe.Dispose();
            }
            catch (Exception ex)
            {
                Util.WriteTrace(ex.ToString());
                sError = ex.Message;
            }

            return mailboxes;
        }

        /// <summary>
        /// Runs Get-User with ResultSize set to count on the given runspace and returns the raw
        /// result objects. The method opens runspace itself, so the caller must pass one that is
        /// not yet open; an already open runspace makes Open throw.
        /// </summary>
        public Collection<PSObject> GetUserInformation(int count, Runspace runspace)
        {
            using (var invoker = PowerShell.Create())
            {
                invoker.AddCommand("Get-User");
                invoker.AddParameter("ResultSize", count);
                runspace.Open();
                invoker.Runspace = runspace;
                return invoker.Invoke();
            }
        }

        /// <summary>
        /// Lists mailbox addresses through EWS by resolving the prefix "SMTP:" against the
        /// directory only, with contact details requested so each resolution can carry a Contact.
        /// Only resolutions whose contact has an alias are kept. sError is set on failure but never
        /// cleared on success, so the caller must reset it; whatever was collected is still sorted
        /// and returned.
        /// </summary>
        public static List<string> ListMailboxes(ref ExchangeService service, ref string sError)
        {
            List<string> mailboxes = new List<string>();
            try
            {
                //http://msdn.microsoft.com/en-us/library/exchange/microsoft.exchange.webservices.data.propertyset
                //Retrieves the properties that correspond to the field URIs.  
                //This is the default property set. Examine the service documentation to identify the properties included in this property set
                PropertySet properyset = new PropertySet(BasePropertySet.FirstClassProperties);

                //http://msdn.microsoft.com/en-us/library/exchange/microsoft.exchange.webservices.data.nameresolutioncollection
                //Resolves a name to an item. A name can be an e-mail alias, a display name, or a fully qualified SMTP address—For example: John Doe, johnd@contoso.com, or John.Doe
                NameResolutionCollection nameResolutionCollection = service.ResolveName("SMTP:", ResolveNameSearchLocation.DirectoryOnly, true, properyset);

                //Run a foreach loop to cycle 1-by-1  - final number of mailboxes in Exchange
                foreach (NameResolution nameResolution in nameResolutionCollection)
                {
                    // If a resolution has no Contact, this line throws and ends the loop;
                    // addresses added before it are kept, and the message goes to sError.
                    if (nameResolution.Contact.Alias != null)
                    {
                        mailboxes.Add(nameResolution.Mailbox.Address);// .DisplayName
                    }
                }
            }
            catch (Exception ex)
            {
                sError = ex.Message;
            }
            if (mailboxes.Count > 0)
            {
                mailboxes.Sort();
            }
            return mailboxes;
        }

        /// <summary>
        /// Uploads one exported item file: resolves folderpath to a server folder through the
        /// cache, creating missing levels with folderType, then uploads itempath as itemType into
        /// it. If no folder is resolved, the item is skipped with no trace here, and every error is
        /// swallowed.
        /// </summary>
        public void ImportOnlineServer(ref ExchangeService service_365, string folderpath, string folderType, string itempath, string itemType)
        {
            try
            {

                Folder folderServer = null;

                // folderServer starts as null, so a failed lookup leaves it null and the upload
                // below is skipped.
                CheckforFolderID(folderpath, folderType, ref service_365, ref folderServer);

                if (folderServer != null)
                {
                    var folderidServer = folderServer.Id;

                    // Upload contents to Mailboxes
                    UploadItems(ref service_365, itemType, ref folderidServer, itempath);

                }
            }
            catch
            {
            }
        }

        static ExchangeVersion GetExchangeVersion(string sExchangeVersion)
        {
            // Unknown, misspelled or null names fall back to Exchange2010_SP1. Names must match
            // exactly, case included.
            ExchangeVersion exchVersion = ExchangeVersion.Exchange2010_SP1;
            switch (sExchangeVersion)
            {
                case "Exchange2007_SP1":
                    exchVersion = ExchangeVersion.Exchange2007_SP1;
                    break;
                case "Exchange2010":
                    exchVersion = ExchangeVersion.Exchange2010;
                    break;
                case "Exchange2010_SP1":
                    exchVersion = ExchangeVersion.Exchange2010_SP1;
                    break;
                case "Exchange2010_SP2":
                    exchVersion = ExchangeVersion.Exchange2010_SP2;
                    break;
                case "Exchange2013":
                    exchVersion = ExchangeVersion.Exchange2013;
                    break;
            }
            return exchVersion;
        }

        /// <summary>
        /// Builds an EWS ExchangeService for the mode in ClsData.OFFICE365_LIVEEXCHANGE and checks
        /// it with one FindFolders call on the message folder root. "365" uses the Office 365 EWS
        /// endpoint with the library's default schema version; "LIVE" uses the version named by
        /// ClsData.OFFICE365_EXCH_VER and an endpoint built from sDomain. Any other mode leaves
        /// service_local, gpmailbox_local and sErrorDesc untouched.
        /// </summary>
        static public void ConnectExchangeServer(string adminimpersonation, string password, string uploadmailbox, ref ExchangeService service_local, ref Mailbox gpmailbox_local, ref string sErrorDesc, string sDomain)
        {
            try
            {
                Security();

                if (ClsData.OFFICE365_LIVEEXCHANGE == "365")
                {
                    service_local = new ExchangeService();
                    service_local.Credentials = new WebCredentials(adminimpersonation, password);
                    service_local.Url = new Uri("https://outlook.office365.com/EWS/Exchange.asmx");
                    // gpmailbox_local is only built from uploadmailbox and handed back; no request
                    // in this method uses it.
                    gpmailbox_local = new Mailbox(uploadmailbox);

                    // A failed probe only sets sErrorDesc and traces. service_local stays
                    // assigned, so callers must test sErrorDesc, which this method never clears,
                    // rather than the service for null.
                    try
                    {
                        service_local.FindFolders(WellKnownFolderName.MsgFolderRoot, new FolderView(int.MaxValue));
                    }
                    catch (Exception ex)
                    {
                        sErrorDesc = ex.Message;
                        Util.WriteTrace("Error in ConnectExchangeServer : " + ex.ToString());
                    }
                }
                else if (ClsData.OFFICE365_LIVEEXCHANGE == "LIVE")
                {

                    // An unknown or missing version name falls back to Exchange2010_SP1 through
                    // GetExchangeVersion.
                    ExchangeVersion exchVersion = GetExchangeVersion(ClsData.OFFICE365_EXCH_VER);

                    service_local = new ExchangeService(exchVersion);
                    service_local.UseDefaultCredentials = false;
                    service_local.Credentials = new WebCredentials(adminimpersonation, password);
                    // The EWS path is appended to sDomain as given, so sDomain must hold only the
                    // host part, optionally with a port.
                    service_local.Url = new Uri("https://" + sDomain + "/EWS/Exchange.asmx");
                    gpmailbox_local = new Mailbox(uploadmailbox);

                    try
                    {
                        service_local.FindFolders(WellKnownFolderName.MsgFolderRoot, new FolderView(int.MaxValue));
                    }
                    catch (Exception ex)
                    {
                        sErrorDesc = ex.Message;
                        Util.WriteTrace("Error in ConnectExchangeServer : " + ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached when Security, a constructor or a URI build throws, for example on a
                // malformed sDomain; the probe's own failures are caught above.
                sErrorDesc = ex.Message;
                Util.WriteTrace("Error in ConnectExchangeServer : " + ex.ToString());
            }
        }

    }
}
