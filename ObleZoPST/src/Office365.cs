/*
 * Moves exported mailbox items from files on disk into an Exchange or Office 365 mailbox over EWS,
 * and lists the mailboxes an administrator can pick. ConnectExchangeServer builds the
 * ExchangeService for hosted or on-premises mode, and ConnectMailbox points it at one mailbox by
 * impersonation. Each import turns a backslash-separated folder path into a server folder,
 * creating missing levels and caching the result by path in ClsData.OFFICE365_FolderHash. The
 * import then either saves items whose content was already loaded from a file, or reads a file and
 * uploads it according to its item class. Exceptions are mostly caught where they occur and
 * written to the trace log, some only when ClsData.DEBUG_APPLICATION is set, while connection and
 * listing methods also return error text.
 */
using Microsoft.Exchange.WebServices.Data;
using System;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ObleZo
{
    /// <summary>
    /// Groups static helpers for connecting, listing mailboxes, resolving folders and uploading
    /// items, plus three instance methods (Checkfor365FolderID, UploadItems, ImportOnlineServer).
    /// No instance state is declared, so both paths share only the ClsData values.
    /// </summary>
    class Office365
    {
        static System.Net.Security.RemoteCertificateValidationCallback delegateValidation;

        static bool RedirectionCallback(string url)
        {
            return url.ToLower().StartsWith("https://");
        }

        /// <summary>
        /// read file bytes and and set into 365 obj Contact object
        /// For Contacts
        /// </summary>
        /// <param name="obj365Contact">Contact obj365Contact</param>
        /// <param name="path">File path where EML was saved from exchange edb</param>
        public static void Set365ContactBodyFromFile(ref Contact obj365Contact, ref ContactGroup obj365Contactgrp, string path)
        {
            // Reads the whole file and puts its text, as returned by Util.GetString, into the Body
            // of whichever of the contact and the contact group is non-null. Both get the same
            // text if both are given, and nothing is set if both are null. The objects come by
            // ref, but only their properties change. A missing or unreadable file is caught and
            // traced, and the bodies stay as they were.
            try
            {
                using (System.IO.FileStream _fileStream = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    // The buffer is sized from the file length and filled in a loop because one
                    // Read call may return fewer bytes than asked. Each pass moves pos forward and
                    // shrinks len by the count read: a 10,000-byte file read as 4,096 then 5,904
                    // bytes ends with pos 10,000 and len 0. If Read returns 0 first, the loop
                    // stops and the unread tail of the buffer stays zero.
                    byte[] array = new byte[_fileStream.Length];
                    int len = ((int)_fileStream.Length);
                    int pos = 0;
                    while (len > 0)
                    {
                        int n = _fileStream.Read(array, pos, len);
                        if (n == 0) { break; }
                        pos += n;
                        len -= n;
                    }

                    if (obj365Contact != null)
                        obj365Contact.Body = Util.GetString(array);

                    if (obj365Contactgrp != null)
                        obj365Contactgrp.Body = Util.GetString(array);
                }
            }
            catch (Exception ex)
            {
                Util.WriteTrace("Error in uploaditemcontact " + ex.ToString());
            }
        }

        /// <summary>
        /// read file bytes and and set into 365 obj Appointment object
        /// For Appointments
        /// </summary>
        /// <param name="obj365Calendar">Appointment obj365Calendar</param>
        /// <param name="path">File path where EML was saved from exchange edb</param>
        public static void Set365CalendarBodyFromFile(ref Appointment obj365Calendar, string path)
        {
            // Loads the file's raw bytes as the appointment's MIME content, so the server builds
            // the item from that content when a caller saves it. There is no null check, so a null
            // appointment throws inside the try and is only traced.
            try
            {
                using (System.IO.FileStream _fileStream = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    // Same whole-file read loop as in Set365ContactBodyFromFile.
                    byte[] array = new byte[_fileStream.Length];
                    int len = ((int)_fileStream.Length);
                    int pos = 0;
                    while (len > 0)
                    {
                        int n = _fileStream.Read(array, pos, len);
                        if (n == 0) { break; }
                        pos += n;
                        len -= n;
                    }

                    // "UTF-8" only labels the character set; this method does not convert the
                    // bytes.
                    obj365Calendar.MimeContent = new MimeContent("UTF-8", array);
                }
            }
            catch (Exception ex)
            {
                Util.WriteTrace("Error in uploaditemappointment " + ex.ToString());
            }
        }

        /// <summary>
        /// read file bytes and and set into 365 obj Task object
        /// For Tasks
        /// </summary>
        /// <param name="obj365Tasks">Task obj365Tasks</param>
        /// <param name="path">File path where EML was saved from exchange edb</param>
        public static void Set365TasksBodyFromFile(ref Task obj365Tasks, string path)
        {
            // Same steps as the appointment variant, for a task: the file's bytes become the
            // task's MIME content, and any failure, including a null task, is caught and traced.
            try
            {
                using (System.IO.FileStream _fileStream = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    // Same whole-file read loop as in Set365ContactBodyFromFile.
                    byte[] array = new byte[_fileStream.Length];
                    int len = ((int)_fileStream.Length);
                    int pos = 0;
                    while (len > 0)
                    {
                        int n = _fileStream.Read(array, pos, len);
                        if (n == 0) { break; }
                        pos += n;
                        len -= n;
                    }
                    obj365Tasks.MimeContent = new MimeContent("UTF-8", array);
                }
            }
            catch (Exception ex)
            {
                Util.WriteTrace("Error in uploaditemappointment " + ex.ToString());
            }
        }

        /// <summary>
        /// read file bytes and and set into 365 obj EmailMessage object
        /// For Messages
        /// </summary>
        /// <param name="obj365Mail">EmailMessage obj365Mail</param>
        /// <param name="path">File path where EML was saved from exchange edb</param>
        public static void Set365MailBodyFromFile(ref EmailMessage obj365Mail, string path)
        {
            // Loads the file as the message's MIME content and then sets the MAPI message-flags
            // property. Both happen only in memory; the item reaches the server when a caller
            // saves it, as Import365OnlineServer does.
            try
            {
                using (System.IO.FileStream _fileStream = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    // Same whole-file read loop as in Set365ContactBodyFromFile.
                    byte[] array = new byte[_fileStream.Length];
                    int len = ((int)_fileStream.Length);
                    int pos = 0;
                    while (len > 0)
                    {
                        int n = _fileStream.Read(array, pos, len);
                        if (n == 0) { break; }
                        pos += n;
                        len -= n;
                    }

                    obj365Mail.MimeContent = new MimeContent("UTF-8", array);
                }

                // 0x0E07 is the MAPI message-flags property tag. Writing 1 sets the read flag and
                // replaces the whole flag value, so every other flag, such as unsent, is left
                // clear.
                ExtendedPropertyDefinition PR_MESSAGE_FLAGS = new ExtendedPropertyDefinition(0x0E07, MapiPropertyType.Integer);
                obj365Mail.SetExtendedProperty(PR_MESSAGE_FLAGS, 1);
            }
            catch (Exception ex)
            {
                Util.WriteTrace("Error in uploaditemmail " + ex.ToString());
            }
        }

        /// <summary>
        /// read file bytes and and set into 365 obj EmailMessage object
        /// For Mails
        /// </summary>
        /// <param name="service">ExchangeService</param>
        /// <param name="folder">Folder to upload into</param>
        /// <param name="path">File path where EML was saved from exchange edb</param>
        private static void UploadItemMail(ref ExchangeService service, ref FolderId folder, string path)
        {
            // Builds a new message bound to service from the file, sets the same read flag as
            // Set365MailBodyFromFile and saves it into folder, so one call both reads and stores
            // one item. An unreadable file or a failed Save of the new item ends in the outer
            // catch's trace, and the method returns normally.
            try
            {
                EmailMessage e_message = new EmailMessage(service);
                using (System.IO.FileStream _fileStream = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    // Same whole-file read loop as in Set365ContactBodyFromFile.
                    byte[] array = new byte[_fileStream.Length];
                    int len = ((int)_fileStream.Length);
                    int pos = 0;
                    while (len > 0)
                    {
                        int n = _fileStream.Read(array, pos, len);
                        if (n == 0) { break; }
                        pos += n;
                        len -= n;
                    }

                    e_message.MimeContent = new MimeContent("UTF-8", array);
                }

                // Set before Save so the flag value travels to the server together with the new
                // item.
                ExtendedPropertyDefinition PR_MESSAGE_FLAGS = new ExtendedPropertyDefinition(0x0E07, MapiPropertyType.Integer);
                e_message.SetExtendedProperty(PR_MESSAGE_FLAGS, 1);

                try
                {
                    // If Save fails on a new item, Update cannot save it, so the error goes to the
                    // outer catch and its trace. Otherwise Update with AutoResolve is tried, then
                    // once more; a second failure is traced only in debug mode.
                    e_message.Save(folder);
                }
                catch
                {
                    if (e_message.IsNew)
                        throw;
                    try
                    {
                        try
                        {
                            // AutoResolve lets the server settle a change-key conflict instead of
                            // failing; the catch below repeats the identical call once.
                            e_message.Update(ConflictResolutionMode.AutoResolve);
                        }
                        catch
                        {
                            e_message.Update(ConflictResolutionMode.AutoResolve);
                        }
                    }
                    catch (Exception ex)
                    {
                        if (ClsData.DEBUG_APPLICATION == true)
                            Util.WriteTrace("Error in uploaditemmail " + ex.ToString());
                    }
                }

                // Setting the local to null only drops this method's reference; the stored server
                // item is not affected.
                if (e_message != null)
                    e_message = null;
            }
            catch (Exception ex)
            {
                Util.WriteTrace("Error in uploaditemmail " + ex.ToString());
            }
        }

        /// <summary>
        /// Creates a contact from the file's MIME content and saves it into folder, with the same
        /// Save-then-Update fallback as UploadItemMail. Contacts get no message-flags property.
        /// </summary>
        private static void UploadItemContact(ref ExchangeService service, ref FolderId folder, string path)
        {
            try
            {
                // fills the Contact object with contact information.
                Contact contact = new Contact(service);
                using (System.IO.FileStream _fileStream = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    // Same whole-file read loop as in Set365ContactBodyFromFile.
                    byte[] array = new byte[_fileStream.Length];
                    int len = ((int)_fileStream.Length);
                    int pos = 0;
                    while (len > 0)
                    {
                        int n = _fileStream.Read(array, pos, len);
                        if (n == 0) { break; }
                        pos += n;
                        len -= n;
                    }

                    contact.MimeContent = new MimeContent("UTF-8", array);
                }
                try
                {
                    contact.Save(folder);
                }
                catch (Exception ex)
                {
                    // A new contact whose Save failed is rethrown to the outer catch, which traces
                    // it in every mode; only an item that already exists on the server goes on to
                    // Update.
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
                    catch (Exception)
                    {
                        // Because this catch has no name, the traced text is ex, the Save
                        // exception from the enclosing catch, not the error from the second
                        // Update.
                        if (ClsData.DEBUG_APPLICATION == true)
                            Util.WriteTrace("Error in uploaditemcontact " + ex.ToString());
                    }
                }

                if (contact != null)
                    contact = null;

            }
            catch (Exception ex)
            {
                Util.WriteTrace("Error in uploaditemcontact " + ex.ToString());
            }
        }

        /// <summary>
        /// Same sequence as UploadItemContact for an appointment: MIME content from the file, Save
        /// into folder, two Update attempts for an item that already exists, and a trace of the
        /// Save error.
        /// </summary>
        private static void UploadItemAppointment(ref ExchangeService service, ref FolderId folder, string path)
        {
            try
            {
                Appointment appointment = new Appointment(service);
                using (System.IO.FileStream _fileStream = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    // Same whole-file read loop as in Set365ContactBodyFromFile.
                    byte[] array = new byte[_fileStream.Length];
                    int len = ((int)_fileStream.Length);
                    int pos = 0;
                    while (len > 0)
                    {
                        int n = _fileStream.Read(array, pos, len);
                        if (n == 0) { break; }
                        pos += n;
                        len -= n;
                    }

                    appointment.MimeContent = new MimeContent("UTF-8", array);
                }
                try
                {
                    appointment.Save(folder);
                }
                catch (Exception ex)
                {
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
                    catch (Exception)
                    {
                        if (ClsData.DEBUG_APPLICATION == true)
                            Util.WriteTrace("Error in uploaditemappointment " + ex.ToString());
                    }
                }

                if (appointment != null)
                    appointment = null;

            }
            catch (Exception ex)
            {
                Util.WriteTrace("Error in uploaditemappointment " + ex.ToString());
            }
        }

        /// <summary>
        /// Looks for a folder named folderName among the children of the mailbox Root and returns
        /// the first match. If there is none, it creates the folder under MsgFolderRoot with
        /// folderType as its folder class. If the search itself throws, null is returned at once.
        /// </summary>
        private static Folder GetTopLevelFolder_NEW(string folderName, string folderType, ref ExchangeService m_exchangeService, ref string sErrorDesc)
        {
            try
            {
                FolderView view = new FolderView(10);
                view.PropertySet = new PropertySet(BasePropertySet.IdOnly);
                view.PropertySet.Add(FolderSchema.DisplayName);
                view.Traversal = FolderTraversal.Deep;

                // A FolderView with no Traversal setting searches only the direct children of
                // Root, which is the level above MsgFolderRoot, where a new folder is created.
                FindFoldersResults findFolderResults = m_exchangeService.FindFolders(WellKnownFolderName.Root, new FolderView(Int32.MaxValue));

                foreach (Folder folder in findFolderResults.Folders)
                {
                    // The type branches differ only in the cast. Each one returns the first folder
                    // whose name equals folderName with ==, which is case-sensitive, so "inbox"
                    // does not match "Inbox".
                    if (folder is SearchFolder)
                    {
                        if ((folder as SearchFolder).DisplayName == folderName)
                        {
                            return folder;
                        }
                    }
                    else if (folder is ContactsFolder)
                    {
                        if ((folder as ContactsFolder).DisplayName == folderName)
                        {
                            return folder;
                        }
                    }
                    else if (folder is TasksFolder)
                    {
                        if ((folder as TasksFolder).DisplayName == folderName)
                        {
                            return folder;
                        }
                    }
                    else if (folder is CalendarFolder)
                    {
                        if ((folder as CalendarFolder).DisplayName == folderName)
                        {
                            return folder;
                        }
                    }
                    else
                    {
                        if (folder.DisplayName == folderName)
                        {
                            return folder;
                        }
                    }
                }

                // FolderClass takes folderType, for example "IPF.Contact", which sets the kind of
                // items the new folder holds.
                Folder targetFolder = new Folder(m_exchangeService);
                targetFolder.DisplayName = folderName;
                targetFolder.FolderClass = folderType;

                try
                {
                    targetFolder.Save(WellKnownFolderName.MsgFolderRoot);

                    FolderId targetFolderId = targetFolder.Id;
                    return targetFolder;
                }
                catch (Exception ex)
                {
                    // The error text goes to sErrorDesc, and control falls through to the final
                    // null return.
                    sErrorDesc = ex.ToString();
                }
            }
            catch
            {
                return null;
            }
            // A null return with an empty sErrorDesc means the search itself failed. A Save
            // failure fills sErrorDesc.
            return null;
        }

        /// <summary>
        /// Returns the folder named folderName directly under MsgFolderRoot, matching names
        /// case-insensitively, or creates it there with folderType as its class. If the search
        /// throws, it reconnects once through ClsData.ExchangeConnect and searches again; a failed
        /// or empty second search still leads to creation. It returns null when creation fails or
        /// when a step outside the inner handlers throws, and in both cases sErrorDesc holds the
        /// exception text.
        /// </summary>
        private static Folder GetTopLevelFolder(string folderName, string folderType, ref ExchangeService m_exchangeService, ref string sErrorDesc)
        {
            // Cleared first, so a non-empty value after the call comes from this call.
            sErrorDesc = "";
            try
            {
                FindFoldersResults findFolderResults = null;

                try
                {
                    findFolderResults = m_exchangeService.FindFolders(WellKnownFolderName.MsgFolderRoot, new FolderView(Int32.MaxValue));

                    // The loop body returns at once, so this is a first-match lookup. If "Archive"
                    // and "ARCHIVE" both exist, whichever FindFolders lists first is returned.
                    foreach (Folder folder in findFolderResults.Where(folder =>
                             folderName.Equals(folder.DisplayName,
                             StringComparison.InvariantCultureIgnoreCase)))
                    {
                        return folder;
                    }
                }
                catch (Exception e1)
                {
                    Util.WriteTrace("Error in GetTopLevelFolder Find: " + e1.Message);

                    // The app data path is recomputed from the program's start folder and stored
                    // back into ClsData.sAppData before the reconnect uses it.
                    ClsData.sAppData = Util.GetAppDataPath(System.Windows.Forms.Application.StartupPath);
                    string folderpath = ClsData.sAppData;
                    // The fixed segment is removed so that ExchangeConnect gets the folder above it.
                    folderpath = folderpath.Replace(System.IO.Path.DirectorySeparatorChar + "2defbd4a818b221", "");

                    //we try to reconnect here
                    try
                    {
                        Util.WriteTrace("Reconnect: ExchangeConnect");
                        // ExchangeConnect receives the formatted folder path and the current
                        // hosted or on-premises mode; the retry then calls FindFolders on
                        // m_exchangeService again.
                        ClsData.ExchangeConnect(Util.FormatFolderPath(folderpath), ClsData.OFFICE365_LIVEEXCHANGE);

                        findFolderResults = m_exchangeService.FindFolders(WellKnownFolderName.MsgFolderRoot, new FolderView(Int32.MaxValue));

                        foreach (Folder folder in findFolderResults.Where(folder =>
                                 folderName.Equals(folder.DisplayName,
                                 StringComparison.InvariantCultureIgnoreCase)))
                        {
                            return folder;
                        }
                    }
                    catch (Exception e2)
                    {
                        // A failed reconnect is traced with its message only, and the method still
                        // goes on to create the folder.
                        Util.WriteTrace("Error in GetTopLevelFolder FindConnect: " + e2.Message);

                    }
                }

                // Declared outside the try so the Save block below can use it.
                Folder newFolder = null;
                try
                {
                    newFolder = new Folder(m_exchangeService);
                    newFolder.DisplayName = folderName;
                    newFolder.FolderClass = folderType;

                }
                catch (Exception e)
                {
                    Util.WriteTrace("Error in GetTopLevelFolder Create: " + e.ToString());
                }
                // If building newFolder threw above, newFolder is still null, so Save throws here
                // and the message lands in sErrorDesc.
                try
                {
                    newFolder.Save(WellKnownFolderName.MsgFolderRoot);

                    FolderId targetFolderId = newFolder.Id;
                    return newFolder;
                }
                catch (Exception ex)
                {
                    Util.WriteTrace("Error in GetTopLevelFolder Save: " + ex.ToString());
                    sErrorDesc = ex.ToString();
                }
            }
            catch (Exception e)
            {
                sErrorDesc = e.ToString();
                Util.WriteTrace("Error in GetTopLevelFolder : " + e.ToString());
            }
            return null;
        }

        private static Folder GetFolder(FolderId parentFolderId, string folderName, string folderType, ref ExchangeService m_exchangeService)
        {
            try
            {
                FindFoldersResults findFolderResults = m_exchangeService.FindFolders(parentFolderId, new FolderView(Int32.MaxValue));

                foreach (Folder folder in findFolderResults.Where(folder =>
                         folderName.Equals(folder.DisplayName,
                         StringComparison.InvariantCultureIgnoreCase)))
                {
                    return folder;
                }


                Folder targetFolder = new Folder(m_exchangeService);
                targetFolder.DisplayName = folderName;
                targetFolder.FolderClass = folderType;

                try
                {
                    targetFolder.Save(parentFolderId);
                    FolderId targetFolderId = targetFolder.Id;
                    return targetFolder;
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
        /// Walks a backslash-separated path one level at a time. The first segment is resolved with
        /// GetTopLevelFolder, and each later segment with GetFolder under the folder found before
        /// it, creating missing levels along the way. For "Inbox\Projects\Old" it finds or creates
        /// Inbox under MsgFolderRoot, then Projects inside it, then Old inside that, and returns
        /// Old. Every created level gets the same folderType. An empty path gives one empty
        /// segment. If a level comes back null, the next step reads Id of null and throws, since
        /// this method has no catch of its own.
        /// </summary>
        public static Folder CreateFolder(string ewsFolderPath, string folderType, ref ExchangeService m_service)
        {
            string[] FolderArray = ewsFolderPath.Split(new[] { '\\' });
            Folder folderToFind = null;

            // Enumerate the split folder path.
            for (int i = 0; i < FolderArray.Length; i++)
            {
                // Retrieve the top-level folders.
                if (i == 0)
                {
                    // The error text from GetTopLevelFolder stays in this local and is dropped, so
                    // callers see only a null folder.
                    string sErrorDesc = "";

                    folderToFind = GetTopLevelFolder(FolderArray[i], folderType, ref m_service, ref sErrorDesc);
                }
                else
                {
                    folderToFind = GetFolder(folderToFind.Id, FolderArray[i], folderType, ref m_service);
                }
            }

            return folderToFind;
        }

        /// <summary>
        /// Resolves folderpath to a folder and hands it back through folder: first from
        /// ClsData.OFFICE365_FolderHash, keyed by the path string, otherwise by CreateFolder. An
        /// empty path is never looked up or stored, so it reaches CreateFolder on every call. The
        /// result is stored even when it is null. A stored null reads as a miss, so the next call
        /// runs CreateFolder again and the stored null stays in place.
        /// </summary>
        public void Checkfor365FolderID(string folderpath, string folderType, ref ExchangeService service_local, ref Folder folder)
        {
            try
            {
                Folder objFolder365 = null;

                // Any exception from the lookup, such as a stored value that is not a Folder, is
                // swallowed and treated as a cache miss.
                try
                {
                    if (string.IsNullOrEmpty(folderpath) == false && ClsData.OFFICE365_FolderHash.ContainsKey(folderpath) == true)
                        objFolder365 = (Folder)ClsData.OFFICE365_FolderHash[folderpath];
                }
                catch (Exception) { }

                if (objFolder365 == null)
                {
                    folder = CreateFolder(folderpath, folderType, ref service_local);

                    if (string.IsNullOrEmpty(folderpath) == false && ClsData.OFFICE365_FolderHash.ContainsKey(folderpath) == false)
                        ClsData.OFFICE365_FolderHash.Add(folderpath, folder);
                }
                else
                {
                    folder = objFolder365;
                }
            }
            catch (Exception ex)
            {
                Util.WriteTrace("Error in Checkfor365FolderID : " + ex.ToString());
            }
        }

        /// <summary>
        /// Static counterpart of Checkfor365FolderID, used by both import methods. A cached folder
        /// for folderpath is reused; otherwise CreateFolder runs, and only a non-null result is
        /// cached, so a path that failed is tried again on the next call. If CreateFolder throws,
        /// folder keeps the value the caller passed in, and the error is traced only in debug mode.
        /// </summary>
        public static void CheckforFolderID(string folderpath, string folderType, ref ExchangeService service_local, ref Folder folder)
        {
            try
            {
                Folder objFolder365 = null;

                try
                {
                    if (string.IsNullOrEmpty(folderpath) == false && ClsData.OFFICE365_FolderHash.ContainsKey(folderpath) == true)
                        objFolder365 = (Folder)ClsData.OFFICE365_FolderHash[folderpath];
                }
                catch (Exception) { }

                if (objFolder365 == null)
                {
                    folder = CreateFolder(folderpath, folderType, ref service_local);

                    if (string.IsNullOrEmpty(folderpath) == false && ClsData.OFFICE365_FolderHash.ContainsKey(folderpath) == false && folder != null)
                        ClsData.OFFICE365_FolderHash.Add(folderpath, folder);
                }
                else
                {
                    folder = objFolder365;
                }
            }
            catch (Exception ex)
            {
                if (ClsData.DEBUG_APPLICATION == true)
                    Util.WriteTrace("Error in CheckforFolderID : " + ex.ToString());
            }
        }

        /// <summary>
        /// Creates a task from the file's MIME content and saves it into folder, with the same
        /// fallback and tracing as UploadItemContact. Tasks get no message-flags property.
        /// </summary>
        private static void UploadItemTask(ref ExchangeService service, ref FolderId folder, string path)
        {
            try
            {

                // fills the Tasks object with Tasks information.
                Task tasks = new Task(service);
                using (System.IO.FileStream _fileStream = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    // Same whole-file read loop as in Set365ContactBodyFromFile.
                    byte[] array = new byte[_fileStream.Length];
                    int len = ((int)_fileStream.Length);
                    int pos = 0;
                    while (len > 0)
                    {
                        int n = _fileStream.Read(array, pos, len);
                        if (n == 0) { break; }
                        pos += n;
                        len -= n;
                    }

                    tasks.MimeContent = new MimeContent("UTF-8", array);
                }

                try
                {
                    // Same save-then-twice-Update pattern as mail.
                    tasks.Save(folder);
                }
                catch (Exception ex)
                {
                    if (tasks.IsNew)
                        throw;
                    try
                    {
                        try
                        {
                            tasks.Update(ConflictResolutionMode.AutoResolve);
                        }
                        catch
                        {
                            tasks.Update(ConflictResolutionMode.AutoResolve);
                        }
                    }
                    catch (Exception)
                    {
                        // As in UploadItemContact, the traced text is the Save exception ex, not
                        // the Update error.
                        if (ClsData.DEBUG_APPLICATION == true)
                            Util.WriteTrace("Error in uploaditemtask " + ex.ToString());
                    }
                }




            }
            catch (Exception ex)
            {
                Util.WriteTrace("Error in uploaditemtask " + ex.ToString());
            }
        }


        /// <summary>
        /// Picks the upload routine from the item class after lower-casing it, so "IPF.Contact"
        /// becomes "ipf.contact" and goes to UploadItemContact. Only exact matches select contact,
        /// appointment or task. Anything else, including "ipf.note" and subclasses such as
        /// "IPF.Contact.Custom", is uploaded as mail. A null itemType throws on ToLower and is
        /// traced only in debug mode.
        /// </summary>
        public void UploadItems(ref ExchangeService service, string itemType, ref FolderId folderid, string itempath)
        {
            try
            {
                switch (itemType.ToLower())
                {
                    case "ipf.note":
                        UploadItemMail(ref service, ref folderid, itempath);
                        break;
                    case "ipf.contact":
                        UploadItemContact(ref service, ref folderid, itempath);
                        break;

                    case "ipf.appointment":
                        UploadItemAppointment(ref service, ref folderid, itempath);
                        break;

                    case "ipf.task":
                        UploadItemTask(ref service, ref folderid, itempath);
                        break;

                    default:
                        UploadItemMail(ref service, ref folderid, itempath);
                        break;
                }
            }
            catch (Exception ex)
            {
                if (ClsData.DEBUG_APPLICATION == true)
                    Util.WriteTrace("Error in UploadItems " + ex.ToString());
            }
        }


        /// <summary>
        /// ServicePointManager is process-wide, so this resets certificate validation for every
        /// later HTTPS connection in the process, not only Exchange ones. ListMailboxesNew and
        /// ConnectExchangeServer both call it before connecting.
        /// </summary>
        private static void Security()
        {
            // Use the platform's default SSL certificate validation.
            System.Net.ServicePointManager.ServerCertificateValidationCallback = null;
        }

        /// <summary>
        /// Lists mailbox addresses through a remote PowerShell session. It signs in with the user
        /// name and password held in ClsData, runs get-mailbox with no result limit, and returns
        /// the addresses sorted. bOffice365 picks the hosted endpoint with Basic authentication, or
        /// an HTTP endpoint on sDomainName with Kerberos for on-premises; sDomainName is not used
        /// in hosted mode. On any exception, sError gets the message and the list holds whatever
        /// was added before it.
        /// </summary>
        public static List<string> ListMailboxesNew(ref string sError, bool bOffice365, string sDomainName)
        {

            List<string> list_mailbox = new List<string>();
            // Cleared so that an empty value after the call means the listing finished without an
            // exception.
            sError = "";
            try
            {
                Security();
                // The password is copied into a SecureString one character at a time because the
                // PSCredential constructor used here takes a SecureString.
                SecureString ss = new SecureString();
                string secPassword = ClsData.OFFICE365_USER_PSD;
                foreach (var chPasswd in secPassword) ss.AppendChar(chPasswd);
                PSCredential cred = new PSCredential(ClsData.OFFICE365_USER_NAME, ss);

                WSManConnectionInfo connectionInfo = null;
                if (bOffice365)
                {
                    connectionInfo = new WSManConnectionInfo(new Uri("https://ps.outlook.com/PowerShell-LiveID?PSVersion=2.0"),
                                                                                                 "http://schemas.microsoft.com/powershell/Microsoft.Exchange", cred);
                    connectionInfo.AuthenticationMechanism = AuthenticationMechanism.Basic;

                }
                else
                {
                    //from local exchange
                    string connectToUri = "http://" + sDomainName + "/powershell";
                    string resourceUri = "http://schemas.microsoft.com/powershell/Microsoft.Exchange";
                    connectionInfo = new WSManConnectionInfo(new Uri(connectToUri),
                                                       resourceUri, cred);
                    connectionInfo.AuthenticationMechanism = AuthenticationMechanism.Kerberos;
                }

                // Lets the WS-Management client follow up to 4 redirects from the endpoint it
                // first contacts.
                connectionInfo.MaximumConnectionRedirectionCount = 4;

                Runspace runspace = RunspaceFactory.CreateRunspace(connectionInfo);
                // Opening the runspace makes the connection and signs in, so bad credentials or an
                // unreachable endpoint throw here and end in the catch.
                runspace.Open();

                //To get the users/mailboxes  
                Command getUsers = new Command("get-mailbox");
                // ResultSize Unlimited lifts the default cap on how many mailboxes get-mailbox
                // returns.
                getUsers.Parameters.Add("ResultSize", "Unlimited");//to increase the result

                Pipeline pipeline = runspace.CreatePipeline();
                pipeline.Commands.Add(getUsers);
                // Invoke runs the command synchronously and returns one PSObject per mailbox.
                Collection<PSObject> psObjects = pipeline.Invoke();


                foreach (PSObject psObject in psObjects)
                {

                    // The address property differs by target: WindowsEmailAddress for Office 365
                    // and PrimarySmtpAddress on-premises. A mailbox without that value is skipped.
                    if (psObject.Members[bOffice365 ? "WindowsEmailAddress" : "PrimarySmtpAddress"]?.Value == null)
                        continue;
                    if (bOffice365)
                    {
                        list_mailbox.Add(psObject.Members["WindowsEmailAddress"].Value.ToString());
                    }
                    else
                    {
                        list_mailbox.Add(psObject.Members["PrimarySmtpAddress"].Value.ToString());
                    }

                }

                // Sort uses the default string comparer, so addresses are ordered alphabetically
                // under the current culture.
                if (list_mailbox.Count > 0)
                    list_mailbox.Sort();

                pipeline.Runspace.Close();
                pipeline.Runspace.Dispose();
                pipeline.Stop();
                pipeline.Dispose();
            }
            catch (Exception ex)
            {
                Util.WriteTrace(ex.ToString());
                sError = ex.Message;
            }
            return list_mailbox;
        }

        /// <summary>
        /// Lists mailbox addresses through EWS instead of PowerShell. It resolves the partial name
        /// "SMTP:" against the directory only and asks for contact details, so each result carries
        /// a Contact. Entries whose contact has a null Alias are skipped, and each remaining
        /// Mailbox.Address is added. Errors are traced, and because sorting runs after the catch, a
        /// partly built list is still returned sorted.
        /// </summary>
        public static List<string> ListMailboxes(ref ExchangeService service)
        {
            List<string> list_mailbox = new List<string>();

            try
            {
                PropertySet psProperties = new PropertySet(BasePropertySet.FirstClassProperties);
                NameResolutionCollection pNameCol = service.ResolveName("SMTP:", ResolveNameSearchLocation.DirectoryOnly, true, psProperties);

                foreach (NameResolution objCon in pNameCol)
                {
                    if (objCon.Contact.Alias != null)
                    {
                        list_mailbox.Add(objCon.Mailbox.Address);
                    }
                }
            }
            catch (Exception ex)
            {
                Util.WriteTrace("Error in ListMailboxes " + ex.ToString());
            }

            if (list_mailbox.Count > 0)
                list_mailbox.Sort();

            return list_mailbox;
        }

        /// <summary>
        /// Saves items whose content was set in memory beforehand, for example by the
        /// Set365...FromFile methods, into the folder for folderpath, which CheckforFolderID finds
        /// or creates. Null items are skipped. If the folder resolves to null, nothing is saved and
        /// this method writes no trace outside debug mode.
        /// </summary>
        public static void Import365OnlineServer(ref ExchangeService service_365, ref EmailMessage obj365Mail,
                                ref Contact obj365Contact, ref ContactGroup obj365Contactgrp, ref Appointment obj365Calendar, ref Task obj365Tasks,
                                string folderpath, string folderType, string itemType)
        {
            try
            {
                Folder folder = null;

                if (ClsData.DEBUG_APPLICATION == true)
                    Util.WriteTrace("Import365OnlineServer before CheckforFolderID");

                // The first time a path is seen, this may create the whole folder chain on the
                // server.
                CheckforFolderID(folderpath, folderType, ref service_365, ref folder);

                if (ClsData.DEBUG_APPLICATION == true)
                    Util.WriteTrace("Import365OnlineServer After CheckforFolderID");

                if (folder != null)
                {
                    try
                    {
                        if (ClsData.DEBUG_APPLICATION == true)
                            Util.WriteTrace("Import365OnlineServer After CheckforFolderID ID = " + folder.Id);

                        FolderId folder_id = folder.Id;

                        try
                        {
                            // All non-null prepared items are saved into the same folder, in the
                            // order mail, contact, contact group, appointment, task. If one Save throws, the
                            // later ones are not saved in this block; the fallback below then
                            // calls Update on each.
                            if (obj365Mail != null)
                                obj365Mail.Save(folder_id);

                            if (obj365Contact != null)
                                obj365Contact.Save(folder_id);

                            if (obj365Contactgrp != null)
                                obj365Contactgrp.Save(folder_id);

                            if (obj365Calendar != null)
                                obj365Calendar.Save(folder_id);

                            if (obj365Tasks != null)
                                obj365Tasks.Save(folder_id);
                        }
                        catch (Exception ex)
                        {
                            // The Save error is traced in every mode. The Update fallback that
                            // follows covers mail, contact, appointment and task, but not the
                            // contact group.
                            Util.WriteTrace("Error in Import365OnlineServer 1 : " + ex.ToString());

                            try
                            {
                                // Each item gets an Update and, if that throws, one identical
                                // retry. A retry that throws leaves this block for the ex2 catch,
                                // so the Updates for later items are skipped. An item whose Save
                                // never ran is still new, so its Update throws as well.
                                try
                                {
                                    if (obj365Mail != null)
                                        obj365Mail.Update(ConflictResolutionMode.AutoResolve);
                                }
                                catch (Exception ex1)
                                {
                                    if (ClsData.DEBUG_APPLICATION == true)
                                        Util.WriteTrace("Error in Import365OnlineServer 2 : " + ex1.ToString());

                                    if (obj365Mail != null)
                                        obj365Mail.Update(ConflictResolutionMode.AutoResolve);
                                }

                                try
                                {
                                    if (obj365Contact != null)
                                        obj365Contact.Update(ConflictResolutionMode.AutoResolve);
                                }
                                catch (Exception ex1)
                                {
                                    if (ClsData.DEBUG_APPLICATION == true)
                                        Util.WriteTrace("Error in Import365OnlineServer 3 : " + ex1.ToString());

                                    if (obj365Contact != null)
                                        obj365Contact.Update(ConflictResolutionMode.AutoResolve);
                                }

                                try
                                {
                                    if (obj365Calendar != null)
                                        obj365Calendar.Update(ConflictResolutionMode.AutoResolve);
                                }
                                catch (Exception ex1)
                                {
                                    if (ClsData.DEBUG_APPLICATION == true)
                                        Util.WriteTrace("Error in Import365OnlineServer 4 : " + ex1.ToString());

                                    if (obj365Calendar != null)
                                        obj365Calendar.Update(ConflictResolutionMode.AutoResolve);
                                }

                                try
                                {
                                    if (obj365Tasks != null)
                                        obj365Tasks.Update(ConflictResolutionMode.AutoResolve);
                                }
                                catch (Exception ex1)
                                {
                                    if (ClsData.DEBUG_APPLICATION == true)
                                        Util.WriteTrace("Error in Import365OnlineServer 5 : " + ex1.ToString());

                                    if (obj365Tasks != null)
                                        obj365Tasks.Update(ConflictResolutionMode.AutoResolve);
                                }
                            }
                            catch (Exception ex2)
                            {
                                if (ClsData.DEBUG_APPLICATION == true)
                                    Util.WriteTrace("Error in Import365OnlineServer : " + ex2.ToString());
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Util.WriteTrace("Import365OnlineServer CheckforFolderID : " + ex.ToString());
                    }
                }

                if (folder != null)
                    folder = null;
            }
            catch (Exception ex)
            {
                Util.WriteTrace("Error in Import365OnlineServer : " + ex.ToString());
            }
        }

        /// <summary>
        /// Uploads one item file into the folder for folderpath: CheckforFolderID resolves or
        /// creates the folder, then UploadItems picks the routine by itemType. When the folder
        /// resolves to null, the file is not uploaded and this method writes no trace of its own.
        /// </summary>
        public void ImportOnlineServer(ref ExchangeService service_365, string folderpath,
            string folderType, string itempath, string itemType)
        {
            try
            {
                Folder folder = null;

                CheckforFolderID(folderpath, folderType, ref service_365, ref folder);

                if (folder != null)
                {
                    // Copied to a local because UploadItems takes the id by ref.
                    FolderId folderid = folder.Id;
                    UploadItems(ref service_365, itemType, ref folderid, itempath);
                }

                if (folder != null)
                    folder = null;
            }
            catch (Exception ex)
            {
                Util.WriteTrace("Error in ImportOnlineServer " + ex.ToString());
            }
        }

        /// <summary>
        /// Points an existing service at one mailbox by Exchange impersonation, so later EWS calls
        /// act as sMailboxLiveOffice365. It also returns a Mailbox for that address and records the
        /// address in ClsData.PrvMailboxname. Nothing is sent to the server here, so a wrong
        /// address or missing impersonation rights only show up on the next EWS call. A null
        /// service throws, is traced, and leaves gpmailbox_local unchanged.
        /// </summary>
        public static void ConnectMailbox(ref ExchangeService service, string sMailboxLiveOffice365,
            ref Mailbox gpmailbox_local, ref string error)
        {
            try
            {
                service.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, sMailboxLiveOffice365);
                gpmailbox_local = new Mailbox(sMailboxLiveOffice365);
                ClsData.PrvMailboxname = sMailboxLiveOffice365;
            }
            catch (Exception ex)
            {
                Util.WriteTrace("Error in ConnectMailbox " + ex.ToString());
            }
        }

        /// <summary>
        /// Maps a version name to the library enum by exact, case-sensitive match. Any other
        /// string, including null or "exchange2013" in lower case, keeps the Exchange2010_SP1 start
        /// value.
        /// </summary>
        private static ExchangeVersion GetExchangeVersion(string sExchangeVersion)
        {
            ExchangeVersion exchangeVersion = ExchangeVersion.Exchange2010_SP1;
            switch (sExchangeVersion)
            {
                case "Exchange2007_SP1":
                    exchangeVersion = ExchangeVersion.Exchange2007_SP1;
                    break;
                case "Exchange2010":
                    exchangeVersion = ExchangeVersion.Exchange2010;
                    break;
                case "Exchange2010_SP1":
                    exchangeVersion = ExchangeVersion.Exchange2010_SP1;
                    break;
                case "Exchange2010_SP2":
                    exchangeVersion = ExchangeVersion.Exchange2010_SP2;
                    break;
                case "Exchange2013":
                    exchangeVersion = ExchangeVersion.Exchange2013;
                    break;
                default:
                    {
                    }
                    break;
            }
            return exchangeVersion;
        }

        /// <summary>
        /// Creates the EWS service for the mode in ClsData.OFFICE365_LIVEEXCHANGE, using the user
        /// name and password given, and builds a Mailbox for uploadmailbox. It then tests the
        /// connection with one FindFolders call whose result is discarded. "365FROMCLIENT" uses the
        /// fixed hosted endpoint; "LIVEFROMCLIENT" uses HTTPS on sDomain with the version named in
        /// ClsData.OFFICE365_EXCH_VER. Any other mode assigns nothing. sErrorDesc is not cleared,
        /// so it stays as passed unless this call fails.
        /// </summary>
        public static void ConnectExchangeServer(string adminimpersonation, string password, string uploadmailbox,
            ref ExchangeService service_local, ref Mailbox gpmailbox_local, ref string sErrorDesc, string sDomain)
        {
            try
            {
                Security();

                if (ClsData.OFFICE365_LIVEEXCHANGE == "365FROMCLIENT")
                {
                    // The parameterless constructor leaves the requested server version at the
                    // library's default.
                    service_local = new ExchangeService();

                    service_local.Credentials = new WebCredentials(adminimpersonation, password);
                    service_local.Url = new Uri("https://outlook.office365.com/EWS/Exchange.asmx");

                    gpmailbox_local = new Mailbox(uploadmailbox);

                    try
                    {
                        // A failed test only records the message: service_local and
                        // gpmailbox_local are still returned, so sErrorDesc is the only sign that
                        // the connection does not work.
                        service_local.FindFolders(WellKnownFolderName.MsgFolderRoot, new FolderView(Int32.MaxValue));
                    }
                    catch (Exception ex)
                    {
                        sErrorDesc = ex.Message;
                    }
                }
                else if (ClsData.OFFICE365_LIVEEXCHANGE == "LIVEFROMCLIENT")
                {
                    // An unrecognised version string ends up as Exchange2010_SP1.
                    ExchangeVersion exchangeVersion = GetExchangeVersion(ClsData.OFFICE365_EXCH_VER);

                    service_local = new ExchangeService(exchangeVersion);

                    // Default Windows credentials are turned off so the explicit WebCredentials
                    // below are used.
                    service_local.UseDefaultCredentials = false;
                    service_local.Credentials = new WebCredentials(adminimpersonation, password);

                    // sDomain becomes the host part of the HTTPS address, followed by the standard
                    // EWS path.
                    service_local.Url = new Uri("https://" + sDomain + "/EWS/Exchange.asmx");

                    gpmailbox_local = new Mailbox(uploadmailbox);

                    try
                    {
                        service_local.FindFolders(WellKnownFolderName.MsgFolderRoot, new FolderView(Int32.MaxValue));
                    }
                    catch (Exception ex)
                    {
                        sErrorDesc = ex.Message;
                    }
                }
            }
            catch (Exception ex)
            {
                sErrorDesc = ex.Message;
                Util.WriteTrace("Error in ConnectExchangeServer : " + ex.ToString());
            }
        }
    }
}
