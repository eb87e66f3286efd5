// Test helper: writes a small Exchange mailbox database (.edb) in one of the layouts ObleZo reads, from
// sample mailboxes, folders and items (SampleEdb.Write). Names follow Exchange's column naming (type letter + tag:
// B bool, L long, N binary, Q 8-byte id, S string, T time, D double) as the column lists of Util.Edb.cs ask for;
// every column is tagged and the columns of a table are ordered by name (ESENT lists them by name).
//
// Ex2007 (8 KiB pages) and Ex2003 (the same with 4 KiB pages; ClsData.Export/.RecordSeek/.Body20032007, ClsMain.FillDataToEsobleZoTable):
//   Mailbox   Q6748 root folder id (8 bytes, hex is the MailboxNames key), S3001 name       (GetMailboxColumn)
//   Folders   L3600 0, L3601 level (0 root), Q6748 id, Q6749 parent id (zeros for a root), Q674a empty,
//             S3001 name (empty for a root), S3613 class (IPF.Note...)                           (GetFoldersColumn)
//   1-<n>     one per folder, n = folder id minus its 0001 replica prefix, in hex ("1-25"): the 14 list columns
//             of GetFoldersSummary("2003"): Be1b has attachments, L17 importance, Le07 flags, Le08 size,
//             N67b0 item key (8 bytes), S1035 message id, S1a class, S3d prefix, S4031 sender address,
//             S42 sender name, Se1d subject, T39 sent, T6709 commit, Te06 received (T* = FILETIME, Currency);
//             index MsgFolderIndex6 (N67b0)
//   Msg       the item by N67b0 (index MsgIndex1): L3fde/L3ffd code page, N1013 HTML, S1000 text, N67b3 keys
//             of its attachments, N67b4 recipients, S7d internet headers (From/To/Subject, FromToMailAddress),
//             Q6748 folder, S1a class and the contact/calendar/task columns GetBodyContent20032007 reads first:
//             S3a06 S3a11 S8010 S8012 S3a16 S3a17 S3a08 S3a09, S8208 location, T60/T61 start/end,
//             T8032 task reminder, T8205/T8206 task start/due, D8121 fraction complete
//   1-23      attachments (DecideAttachmentTable): N67b0 key, N3701 data, S3707 name; index MsgFolderIndex6
// Ex2010 (32 KiB pages): Mailbox as above; per mailbox, <n> = its 3-digit number (frmMainEDB.Helpers takes it from
// the tree ids, which Folder-<n> prefixes with it):
//   Folder-<n>      the Folders columns above
//   MsgHeader-<n>   the 15 list columns (the 14 above + Q6748 folder id); index "MsgHeader FIDMID Index"
//                   (Q6748, N67b0)
//   Body-<n>        the Msg columns above by N67b0 (index BodyIndex1), and one row per attachment (N67b0 its
//                   key as listed in the item's N67b3, N3701 data, S3001 name)
// Ex2013 (32 KiB pages; ClsData.Edb2013/.BodyAndAttachments, ClsMain.FromToSubjectFormatting2013), per mailbox <n> = MailboxNumber:
//   Mailbox         DisplayName, MailboxNumber                                          (GetMailboxColumn2013)
//   Folder_<n>      ContainerClass, DisplayName (empty for a root), FolderId (22 bytes), ParentFolderId (none
//                   for a root); index FolderPK (FolderId)                               (GetFoldersColumn2013)
//   Message_<n>     CodePage 65001, CreationTime/DateReceived/DateSent (FILETIME bytes), FolderId,
//                   HasAttachments, Importance, IsRead, MessageClass, MessageDocumentId, NativeBody (UTF-8
//                   HTML or text), OffPagePropertyBlob (internet headers), PropertyBlob (see Blob2013),
//                   RecipientList, Size, SubobjectsBlob (8-byte little-endian AttachmentIds);
//                   indexes MessagePK (MessageDocumentId), MessageUnique (FolderId, MessageDocumentId)
//   Attachment_<n>  AttachmentId (8 bytes), Content, Name (UTF-16); index AttachmentPK (AttachmentId)
// Every mailbox gets a root folder and under it "Top of Information Store", which holds the sample folders.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ObleZo.Tests.EdbMaker
{
    public enum EdbLayout { Ex2003, Ex2007, Ex2010, Ex2013 }

    public enum ItemKind { Mail, Contact, Appointment, Task }

    public class SampleAttachment
    {
        public string Name;
        public byte[] Data;
        public SampleAttachment(string name, byte[] data) { Name = name; Data = data; }
    }

    public class SampleItem
    {
        public ItemKind Kind = ItemKind.Mail;
        public string Subject, From, To, Body, HtmlBody;
        public DateTime Date = new DateTime(2024, 3, 4, 10, 30, 0);
        public bool Read = true;
        public int Importance = 1;
        public List<SampleAttachment> Attachments = new List<SampleAttachment>();
        public bool NoAttachmentFlag; // 2013: HasAttachments left unset
        // Contact
        public string GivenName, Surname, Email, Company, JobTitle, BusinessPhone, MobilePhone;
        // Appointment (Start, End, Location) and task (Start, Due, PercentComplete 0..100)
        public string Location;
        public DateTime Start, End, Due, Reminder;
        public int PercentComplete;
        // Listed in its folder only: no Msg/Body record holds its body and details (2003-2010 layouts).
        public bool ListedOnly;

        public string MessageClass
        {
            get { return Kind == ItemKind.Contact ? "IPM.Contact" : Kind == ItemKind.Appointment ? "IPM.Appointment" : Kind == ItemKind.Task ? "IPM.Task" : "IPM.Note"; }
        }
    }

    public class SampleFolder
    {
        public string Name, Class;
        public List<SampleFolder> Subfolders = new List<SampleFolder>();
        public List<SampleItem> Items = new List<SampleItem>();
        public SampleFolder(string name, string folderClass = "IPF.Note") { Name = name; Class = folderClass; }
    }

    public class SampleMailbox
    {
        public string Name;
        public int Number;
        public List<SampleFolder> Folders = new List<SampleFolder>();
        // 1252: the text columns of the tables of its items are single-byte (2003/2007: its item lists, and Msg and
        // 1-23, which all mailboxes share; 2010: its Folder-, MsgHeader- and Body-).
        public int TextCodepage = 1200;
        public SampleMailbox(string name, int number = 0) { Name = name; Number = number; }
    }

    public static class SampleEdb
    {
        // The columns of the 2003/2007/2010 folder tables (a test may leave some out).
        public static string FolderColumns = "L3600:Long L3601:Long Q6748:Binary Q6749:Binary Q674a:Binary S3001:Text S3613:Text";

        // Writes the mailboxes to sPath in the given layout. Mailboxes without a Number (100-999) get 101, 102, ...
        // Each item (with its bodies) must fit in one page: 4 KiB for Ex2003, 8 KiB for Ex2007, else 32 KiB.
        public static void Write(string sPath, EdbLayout layout, params SampleMailbox[] mailboxes)
        {
            for (int i = 0; i < mailboxes.Length; i++)
            {
                if (mailboxes[i].Number == 0) mailboxes[i].Number = 101 + i;
                if (mailboxes[i].Number < 100 || mailboxes[i].Number > 999) throw new ArgumentException("A mailbox Number has 3 digits.");
            }
            var b = new Builder();
            if (layout == EdbLayout.Ex2013) b.Build2013(mailboxes); else b.Build2007(mailboxes, layout == EdbLayout.Ex2010);
            EseWriter.Write(sPath, b.Tables, layout == EdbLayout.Ex2003 ? 4096 : layout == EdbLayout.Ex2007 ? 8192 : 32768);
        }

        // One mailbox with an Inbox (two mails, one with an attachment), Contacts, Calendar and Tasks.
        public static SampleMailbox[] Demo()
        {
            var mb = new SampleMailbox("Alice Example");
            var inbox = new SampleFolder("Inbox");
            inbox.Items.Add(new SampleItem { Subject = "Hello Alice", From = "Bob Sender <bob@example.com>", To = "alice@example.com", Body = "First test mail.\r\nSecond line." });
            var withAtt = new SampleItem { Subject = "Report attached", From = "Carol <carol@example.com>", To = "alice@example.com", HtmlBody = "<html><body><p>See the report.</p></body></html>", Date = new DateTime(2024, 3, 5, 9, 0, 0) };
            withAtt.Attachments.Add(new SampleAttachment("report.txt", Encoding.ASCII.GetBytes("quarterly numbers\r\n")));
            inbox.Items.Add(withAtt);
            var contacts = new SampleFolder("Contacts", "IPF.Contact");
            contacts.Items.Add(new SampleItem { Kind = ItemKind.Contact, Subject = "John Smith", GivenName = "John", Surname = "Smith", Email = "john.smith@example.com", Company = "Acme Ltd", JobTitle = "Engineer", BusinessPhone = "555 0100 123", MobilePhone = "555 0199 456" });
            var calendar = new SampleFolder("Calendar", "IPF.Appointment");
            calendar.Items.Add(new SampleItem { Kind = ItemKind.Appointment, Subject = "Team meeting", Location = "Room Blue", Start = new DateTime(2024, 3, 6, 14, 0, 0), End = new DateTime(2024, 3, 6, 15, 0, 0), Body = "Weekly sync." });
            var tasks = new SampleFolder("Tasks", "IPF.Task");
            tasks.Items.Add(new SampleItem { Kind = ItemKind.Task, Subject = "Write summary", Start = new DateTime(2024, 3, 7, 9, 0, 0), Due = new DateTime(2024, 3, 8, 17, 0, 0), PercentComplete = 50 });
            mb.Folders.AddRange(new[] { inbox, contacts, calendar, tasks });
            return new[] { mb };
        }

        class Builder
        {
            public List<EseTable> Tables = new List<EseTable>();
            static readonly Encoding Latin1 = Encoding.GetEncoding(28591);
            long nFolder = 0x24, nKey = 0x1000;
            int nDoc = 1;

            EseTable Table(string name, string cols, params string[] index)
            {
                var t = new EseTable(name);
                foreach (string c in cols.Split(' '))
                {
                    var p = c.Split(':');
                    t.Col(p[0], (ColType)Enum.Parse(typeof(ColType), p[1]));
                }
                if (index.Length > 0) t.Index(index[0], index.Skip(1).ToArray());
                Tables.Add(t);
                return t;
            }

            // An 8-byte id: replica 0001 and a 6-byte counter. No odd byte falls in D8-DF, so the id also
            // reads back from UTF-16 text (FormatBytesUnicode).
            byte[] Id(ref long n)
            {
                while (((n & 0xff) >= 0xd8 && (n & 0xff) <= 0xdf) || ((n >> 16 & 0xff) >= 0xd8 && (n >> 16 & 0xff) <= 0xdf)) n++;
                long v = n++;
                return new byte[] { 0, 1, 0, 0, (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
            }

            const string ItemColumns = "L3fde:Long L3ffd:Long N1013:LongBinary N67b0:Binary N67b3:LongBinary N67b4:LongBinary N67b5:LongBinary N67b6:LongBinary Q6748:Binary " +
                "S1a:Text S1000:LongText S7d:LongText S3a06:Text S3a11:Text S8010:Text S8012:Text S3a16:Text S3a17:Text S3a08:Text " +
                "S3a09:Text S8208:Text T60:Currency T61:Currency T8032:Currency T8205:Currency T8206:Currency D8121:IEEEDouble";
            const string ListColumns = "Be1b:Bit L17:Long Le07:Long Le08:Long N67b0:Binary S1035:Text S1a:Text S3d:Text S4031:Text " +
                "S42:Text Se1d:Text T39:Currency T6709:Currency Te06:Currency";

            public void Build2007(SampleMailbox[] mailboxes, bool b2010)
            {
                var tMailbox = Table("Mailbox", "Q6748:Binary S3001:Text");
                EseTable tFolders = b2010 ? null : Table("Folders", FolderColumns);
                int nShared = mailboxes.Max(m => m.TextCodepage);
                EseTable tMsg = b2010 ? null : Codepage(Table("Msg", ItemColumns, "MsgIndex1", "N67b0"), nShared);
                EseTable tAtt = b2010 ? null : Codepage(Table("1-23", "N67b0:Binary N3701:LongBinary S3707:LongText", "MsgFolderIndex6", "N67b0"), nShared);
                foreach (var mb in mailboxes)
                {
                    byte[] root = Id(ref nFolder);
                    tMailbox.Row("Q6748", root, "S3001", mb.Name);
                    EseTable tList = null, tBody = null;
                    if (b2010)
                    {
                        tFolders = Codepage(Table("Folder-" + mb.Number, FolderColumns), mb.TextCodepage);
                        tList = Codepage(Table("MsgHeader-" + mb.Number, ListColumns + " Q6748:Binary", "MsgHeader FIDMID Index", "Q6748", "N67b0"), mb.TextCodepage);
                        tBody = Codepage(Table("Body-" + mb.Number, ItemColumns + " N3701:LongBinary S3001:Text", "BodyIndex1", "N67b0"), mb.TextCodepage);
                    }
                    tFolders.Row("L3600", 0, "L3601", 0, "Q6748", root, "Q6749", new byte[8]);
                    Walk(TopOf(mb), root, (f, id, parent) =>
                    {
                        tFolders.Row("L3600", 0, "L3601", 1, "Q6748", id, "Q6749", parent, "S3001", f.Name, "S3613", f.Class);
                        if (!b2010)
                            tList = Codepage(Table("1-" + BitConverter.ToInt64(id.Skip(2).Reverse().Concat(new byte[2]).ToArray(), 0).ToString("X"), ListColumns, "MsgFolderIndex6", "N67b0"), mb.TextCodepage);
                        foreach (var it in f.Items)
                        {
                            byte[] key = Id(ref nKey);
                            var attKeys = new List<byte>();
                            foreach (var a in it.Attachments)
                            {
                                byte[] ak = Id(ref nKey);
                                attKeys.AddRange(ak);
                                if (b2010) tBody.Row("N67b0", ak, "N3701", a.Data, "S3001", a.Name);
                                else tAtt.Row("N67b0", ak, "N3701", a.Data, "S3707", a.Name);
                            }
                            string sAddr, sName;
                            SplitAddress(it.From, out sName, out sAddr);
                            tList.Row("Be1b", it.Attachments.Count > 0, "L17", it.Importance, "Le07", it.Read ? 1 : 0, "Le08", Size(it), "N67b0", key,
                                "S1035", "<" + Hex(key) + "@edbmaker>", "S1a", it.MessageClass, "S4031", sAddr, "S42", sName, "Se1d", it.Subject,
                                "T39", it.Date.ToFileTime(), "T6709", it.Date.ToFileTime(), "Te06", it.Date.ToFileTime(), "Q6748", b2010 ? id : null);
                            if (!it.ListedOnly) (b2010 ? tBody : tMsg).Row("N67b0", key, "Q6748", id, "S1a", it.MessageClass, "L3fde", 65001, "L3ffd", 65001,
                                "S1000", it.Body, "N1013", it.HtmlBody == null ? null : Encoding.UTF8.GetBytes(it.HtmlBody),
                                "N67b3", attKeys.Count > 0 ? attKeys.ToArray() : null, "N67b4", it.To == null ? null : Encoding.ASCII.GetBytes(it.To.Replace(",", "\0\0")),
                                "S7d", it.Kind == ItemKind.Mail ? Headers(it) : null,
                                "S3a06", it.GivenName, "S3a11", it.Surname, "S8010", it.Email, "S8012", FileAs(it), "S3a16", it.Company, "S3a17", it.JobTitle,
                                "S3a08", it.BusinessPhone, "S3a09", it.MobilePhone, "S8208", it.Location,
                                "T60", Time(it.Kind == ItemKind.Appointment, it.Start), "T61", Time(it.Kind == ItemKind.Appointment, it.End), "T8032", Time(it.Kind == ItemKind.Task, it.Reminder),
                                "T8205", Time(it.Kind == ItemKind.Task, it.Start), "T8206", Time(it.Kind == ItemKind.Task, it.Due),
                                "D8121", it.Kind == ItemKind.Task ? (object)(it.PercentComplete / 100.0) : null);
                        }
                    });
                }
            }

            public void Build2013(SampleMailbox[] mailboxes)
            {
                var tMailbox = Table("Mailbox", "DisplayName:Text MailboxNumber:Long");
                foreach (var mb in mailboxes)
                {
                    tMailbox.Row("DisplayName", mb.Name, "MailboxNumber", mb.Number);
                    var tFolder = Table("Folder_" + mb.Number, "ContainerClass:Text DisplayName:Text FolderId:Binary ParentFolderId:Binary", "FolderPK", "FolderId");
                    var tMessage = Table("Message_" + mb.Number, "CodePage:Long CreationTime:DateTime DateReceived:DateTime DateSent:DateTime FolderId:Binary " +
                        "HasAttachments:Bit Importance:Long IsRead:Bit MessageClass:Text MessageDocumentId:Long NativeBody:LongBinary OffPagePropertyBlob:LongBinary " +
                        "PropertyBlob:LongBinary RecipientList:LongBinary Size:LongLong SubobjectsBlob:LongBinary", "MessagePK", "MessageDocumentId");
                    tMessage.Index("MessageUnique", "FolderId", "MessageDocumentId");
                    var tAttachment = Table("Attachment_" + mb.Number, "AttachmentId:Binary Content:LongBinary Name:LongText", "AttachmentPK", "AttachmentId");
                    byte[] guid = new Guid(mb.Number, 0x2013, 0, new byte[8]).ToByteArray();
                    Func<byte[]> folderId = () => guid.Concat(Id(ref nFolder).Skip(2)).ToArray();
                    byte[] root = folderId();
                    tFolder.Row("FolderId", root);
                    Walk(TopOf(mb), root, (f, id, parent) =>
                    {
                        tFolder.Row("ContainerClass", f.Class, "DisplayName", f.Name, "FolderId", id, "ParentFolderId", parent);
                        foreach (var it in f.Items)
                        {
                            var sub = new List<byte>();
                            foreach (var a in it.Attachments)
                            {
                                byte[] ak = BitConverter.GetBytes(nKey++);
                                sub.AddRange(ak);
                                tAttachment.Row("AttachmentId", ak, "Content", a.Data, "Name", a.Name);
                            }
                            byte[] when = BitConverter.GetBytes(it.Date.ToFileTime());
                            tMessage.Row("CodePage", 65001, "CreationTime", when, "DateReceived", when, "DateSent", when, "FolderId", id,
                                "HasAttachments", it.NoAttachmentFlag ? null : (object)(it.Attachments.Count > 0), "Importance", it.Importance, "IsRead", it.Read, "MessageClass", it.MessageClass,
                                "MessageDocumentId", nDoc++, "NativeBody", Encoding.UTF8.GetBytes(it.HtmlBody ?? it.Body ?? ""),
                                "OffPagePropertyBlob", it.Kind == ItemKind.Contact ? null : Latin1.GetBytes(Headers(it, true)), "PropertyBlob", Blob2013(it),
                                "RecipientList", it.To == null ? null : Latin1.GetBytes("RecipientsMListM" + it.To.Replace(",", " ") + "Q"),
                                "Size", (long)Size(it), "SubobjectsBlob", sub.Count > 0 ? sub.ToArray() : null);
                        }
                    }, folderId);
                }
            }

            static EseTable Codepage(EseTable t, int nCodepage)
            {
                foreach (var c in t.Columns) if (c.Codepage == 1200) c.Codepage = nCodepage;
                return t;
            }

            static SampleFolder TopOf(SampleMailbox mb)
            {
                var top = new SampleFolder("Top of Information Store");
                top.Subfolders.AddRange(mb.Folders);
                return top;
            }

            // Visits f and its subfolders with a new id each, parent first.
            void Walk(SampleFolder f, byte[] parent, Action<SampleFolder, byte[], byte[]> visit, Func<byte[]> newId = null)
            {
                byte[] id = newId != null ? newId() : Id(ref nFolder);
                visit(f, id, parent);
                foreach (var s in f.Subfolders) Walk(s, id, visit, newId);
            }

            // The 2013 property blob as the readers parse it (one character per byte, NULs dropped, split on
            // "M\x10"; a value ends with "Q"): contacts give the name in fields 2-5 (SubjectFromExtraction2013New)
            // then company and title (before the file-as), file-as, e-mail and phones (SplitContactData,
            // GetContact2013FNameLNameETC); appointments hold start and
            // end as 8-byte FILETIMEs at byte 8 and 16 (CalendarData2013 takes the last two dates on 5-minute
            // marks) and the location in the field before the last.
            static byte[] Blob2013(SampleItem it)
            {
                const string M = "M\x10";
                var parts = new List<string> { "ProP" };
                if (it.Kind == ItemKind.Contact)
                    parts.AddRange(new[] { it.Subject, it.Subject, it.Subject, it.Subject, it.Company, it.JobTitle, FileAs(it), it.Email, it.BusinessPhone, it.MobilePhone }.Select(s => (s ?? "") + "Q"));
                else
                    parts.AddRange(new[] { "0000", it.Subject + "Q", (it.Location ?? "") + "Q", "end" });
                byte[] text = Latin1.GetBytes(string.Join(M, parts));
                if (it.Kind != ItemKind.Appointment) return text;
                return Encoding.ASCII.GetBytes("ProP\0\0\0\0").Concat(BitConverter.GetBytes(it.Start.ToFileTime())).Concat(BitConverter.GetBytes(it.End.ToFileTime()))
                    .Concat(Encoding.ASCII.GetBytes(M)).Concat(text).ToArray();
            }

            // Internet headers as FromToSubCCExtraction2010_2013 reads them (Content-Type after the others). With
            // bBytes (2013, read one character per byte) text beyond Latin-1 goes in RFC 2047 encoded words, a
            // sender's address staying outside them.
            static string Headers(SampleItem it, bool bBytes = false)
            {
                Func<string, string, string> line = (n, v) => string.IsNullOrEmpty(v) ? "" : n + ": " + (bBytes ? Word(v) : v) + "\r\n";
                return "Received: from edbmaker\r\nDate: " + it.Date.ToString("r") + "\r\n" + line("From", it.From) + line("To", it.To) +
                    line("Subject", it.Subject) + "Message-ID: <" + it.Date.Ticks + "@edbmaker>\r\nMIME-Version: 1.0\r\n" +
                    "Content-Type: " + (it.HtmlBody != null ? "text/html" : "text/plain") + "; charset=utf-8\r\n";
            }

            static string Word(string s)
            {
                int i = s.IndexOf('<');
                if (s.All(c => c <= 0xff)) return s;
                if (i > 0) return Word(s.Substring(0, i).Trim()) + " " + s.Substring(i);
                return "=?utf-8?B?" + Convert.ToBase64String(Encoding.UTF8.GetBytes(s)) + "?=";
            }

            static void SplitAddress(string s, out string sName, out string sAddr)
            {
                s = s ?? "";
                int i = s.IndexOf('<');
                sName = i > 0 ? s.Substring(0, i).Trim().Trim('"') : null;
                sAddr = i >= 0 ? s.Substring(i + 1).TrimEnd('>') : s;
                if (sAddr == "") sAddr = null;
            }

            static string FileAs(SampleItem it) { return it.Surname != null && it.GivenName != null ? it.Surname + ", " + it.GivenName : null; }

            static object Time(bool b, DateTime dt) { return b && dt != default(DateTime) ? (object)dt.ToFileTime() : null; }

            static int Size(SampleItem it) { return (it.Body ?? "").Length * 2 + (it.HtmlBody ?? "").Length + it.Attachments.Sum(a => a.Data.Length) + 200; }

            static string Hex(byte[] b) { return BitConverter.ToString(b).Replace("-", ""); }
        }
    }
}
