// Stand-in for Outlook Redemption (COM library, namespace Redemption) doing its work for the members ObleZoPST
// calls: RDOSession.LogonPstStore creates a Unicode PST (or reopens one this stand-in wrote; Pst.cs writes the
// file), Folders.Add and Items.Add/Save write folders and items with the properties set on them, Import reads a
// MIME file (MimeKit), SaveAs writes EML, MHT, TXT or RTF (MimeKit) and MSG files are [MS-OXMSG] compound files
// (OpenMcdf, the container library MsgKit writes MSG with). Outlook itself is not needed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using MimeKit;
using MimeKit.Utils;
using OpenMcdf;

namespace ObleZo
{
    // Redemption's loader: a session without COM registration.
    public static class RedemptionLoader
    {
        public static Redemption.RDOSession new_RDOSession() => new Redemption.RDOSession();
    }
}

namespace Redemption
{
    public enum rdoSaveAsType { olTXT, olRTF, olMHTML, olRFC822, olRFC822_Redemption }

    public class RDOSession
    {
        readonly List<RDOPstStore> stores = new List<RDOPstStore>();

        /// <summary>
        /// Format is not read here, so a new store is always a Unicode PST; Redemption uses Format
        /// to choose between an ANSI and a Unicode PST.
        /// </summary>
        public RDOPstStore LogonPstStore(object Path, object Format = null, object DisplayName = null)
        {
            var s = new RDOPstStore((string)Path, DisplayName as string);
            stores.Add(s);
            return s;
        }

        public RDOFolder GetFolderFromID(string EntryIDFolder, object EntryIDStore = null, object Flags = null) =>
            stores.Select(s => s.Find(EntryIDFolder)).FirstOrDefault(f => f != null)
            ?? throw new COMException("MAPI_E_NOT_FOUND: no folder with the entry id " + EntryIDFolder, unchecked((int)0x8004010F));

        /// <summary>
        /// CreateNew is ignored and the file is always opened for reading, so a file that does not
        /// exist fails here, unlike Redemption, which creates a new MSG file when CreateNew is
        /// true.
        /// </summary>
        public RDOMail GetMessageFromMsgFile(string FileName, object CreateNew = null) => Msg.Read(FileName);

        // The MSG file is created at once; Save writes the item into it.
        public RDOMail CreateMessageFromMsgFile(string FileName, object MessageClass = null, object FileFormat = null)
        {
            // FileFormat is never read and the file is always written in one layout, whereas
            // Redemption uses it to choose between an ANSI and a Unicode MSG file.
            var m = RDOMail.New(MessageClass as string);
            m.MsgPath = FileName;
            Msg.Write(m);
            return m;
        }
    }

    public class RDOPstStore
    {
        static readonly uint[] HierCols = { 0x67F20003, 0x67F30003, 0x3001001F, 0x36020003, 0x36030003, 0x360A000B, 0x3613001F };
        static readonly uint[] ContCols = { 0x67F20003, 0x67F30003, 0x00170003, 0x001A001F, 0x00360003, 0x0037001F, 0x00390040, 0x0042001F,
            0x0C1A001F, 0x0E03001F, 0x0E04001F, 0x0E060040, 0x0E070003, 0x0E080003, 0x0E1B000B, 0x30080040 };
        static readonly uint[] RecipCols = { 0x67F20003, 0x67F30003, 0x0C150003, 0x0E0F000B, 0x0FFE0003, 0x39000003, 0x3001001F, 0x3002001F, 0x3003001F, 0x39FE001F };
        static readonly uint[] AttCols = { 0x67F20003, 0x67F30003, 0x0E200003, 0x3704001F, 0x37050003, 0x370B0003 };

        internal readonly PstFile File;
        internal readonly string Name;
        readonly byte[] uid;
        readonly Dictionary<uint, RDOFolder2> folders = new Dictionary<uint, RDOFolder2>();
        readonly RDOFolder2 ipm;

        internal RDOPstStore(string path, string name)
        {
            long length = 0;
            try { using (var f = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) length = f.Length; } catch (IOException) { }
            if (length > 0)
            {
                File = PstFile.Open(path);
                var sp = File.ReadPC(0x21);
                Name = (string)sp[0x3001001F];
                uid = (byte[])sp[0x0FF90102];
                foreach (var e in File.Nbt.Where(e => (e.Key & 0x1F) == 2))
                {
                    var p = File.ReadPC(e.Key);
                    folders[e.Key] = new RDOFolder2(this, e.Key, p.TryGetValue(0x3001001F, out var n) ? (string)n : "", p.TryGetValue(0x3613001F, out var c) ? (string)c : null);
                }
                foreach (var e in File.Nbt.Where(e => (e.Key & 0x1F) == 2 && e.Value.Item3 != e.Key))
                    folders[e.Value.Item3].Subs.Add(folders[e.Key].Under(folders[e.Value.Item3]));
                foreach (var e in File.Nbt.Where(e => (e.Key & 0x1F) == 4))
                    folders[e.Value.Item3].Rows.Add(Row(e.Key, File.ReadPC(e.Key), ContCols));
                ipm = folders[BitConverter.ToUInt32((byte[])sp[0x35E00102], 20)];
                return;
            }
            File = PstFile.Create(path);
            Name = name ?? Path.GetFileNameWithoutExtension(path);
            uid = Guid.NewGuid().ToByteArray();
            var root = folders[0x122] = new RDOFolder2(this, 0x122, "", null);
            ipm = new RDOFolder2(this, File.NewNid(2), "Top of Personal Folders", null).Under(root);
            root.Subs.Add(folders[ipm.Nid] = ipm);
            File.Batch(() =>
            {
                File.Set(Ltp.PC(0x21, new Dictionary<uint, object> { [0x0FF90102] = uid, [0x3001001F] = Name, [0x35E00102] = Id(ipm.Nid),
                    [0x35DF0003] = 1, [0x67FF0003] = 0 }), 0, false);
                File.Set(Ltp.PC(0x61, new Dictionary<uint, object> { [0x00010003] = 251, [0x00020102] = RDOMail.NameGuids,
                    [0x00030102] = RDOMail.NameEntries, [0x00040102] = new byte[0] }), 0, false);
                Write(root, 15);
                Write(ipm, 15);
                File.Flush();
            });
        }

        public RDOFolder IPMRootFolder => ipm;
        public string EntryID => "00000000" + Hex(uid);

        static string Hex(byte[] b) => BitConverter.ToString(b).Replace("-", "");
        internal byte[] Id(uint nid) => new byte[4].Concat(uid).Concat(BitConverter.GetBytes(nid)).ToArray();
        internal string IdHex(uint nid) => Hex(Id(nid));
        internal RDOFolder2 Find(string id) => folders.Values.FirstOrDefault(f => string.Equals(IdHex(f.Nid), id, StringComparison.OrdinalIgnoreCase));

        // A table row; a contents table row keeps its values encoded, as each Save writes the whole table again.
        static KeyValuePair<uint, IDictionary<uint, object>> Row(uint id, IDictionary<uint, object> p, uint[] cols = null) =>
            new KeyValuePair<uint, IDictionary<uint, object>>(id, cols == null ? p : cols.Where(p.ContainsKey).ToDictionary(t => t, t => (object)Ltp.Enc((ushort)t, p[t])));
        // A folder's properties, also its row in its parent's sub-folder table.
        static Dictionary<uint, object> Props(RDOFolder f) => new Dictionary<uint, object> { [0x3001001F] = f.Name, [0x36020003] = f.Rows.Count,
            [0x36030003] = f.Rows.Count(r => (((byte[])r.Value[0x0E070003])[0] & 1) == 0), [0x360A000B] = f.Subs.Count > 0, [0x3613001F] = f.Cls ?? "" };

        // Rewrites a folder's parts: 1 its properties, 2 its sub-folder table, 4 its contents table, 8 its empty FAI table.
        void Write(RDOFolder2 f, int parts)
        {
            if ((parts & 1) != 0) File.Set(Ltp.PC(f.Nid, Props(f)), f.Parent?.Nid ?? f.Nid, true);
            if ((parts & 2) != 0) File.Set(Ltp.TC(f.Nid + 11, HierCols, f.Subs.Select(s => Row(s.Nid, Props(s))).ToList()), 0, true);
            if ((parts & 4) != 0) File.Set(Ltp.TC(f.Nid + 12, ContCols, f.Rows), 0, true);
            if ((parts & 8) != 0) File.Set(Ltp.TC(f.Nid + 13, HierCols.Take(2).ToArray(), new List<KeyValuePair<uint, IDictionary<uint, object>>>()), 0, true);
        }

        internal RDOFolder AddFolder(RDOFolder2 parent, string name, string cls)
        {
            if (parent.Subs.Any(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)))
                throw new COMException("MAPI_E_COLLISION: a folder named " + name + " already exists", unchecked((int)0x80040604));
            var f = new RDOFolder2(this, File.NewNid(2), name, cls).Under(parent);
            parent.Subs.Add(folders[f.Nid] = f);
            File.Batch(() => { Write(f, 15); Write(parent, 3); File.Flush(); });
            return f;
        }

        // A message node: its properties, its recipient table and, with attachments, their table and their nodes.
        internal void Save(RDOMail m)
        {
            var f = m.Folder;
            if (m.Nid == 0) m.Nid = File.NewNid(4);
            var p = m.Props();
            var n = Ltp.PC(m.Nid, p);
            n.Subs.Add(Ltp.TC(0x692, RecipCols, m.Recips.Select((r, i) => Row((uint)i, r)).ToList()));
            var atts = m.Attachments.List.Select((a, i) => Ltp.PC((uint)(i + 1) << 5 | 5, a.P)).ToList();
            if (atts.Count > 0) n.Subs.Add(Ltp.TC(0x671, AttCols, atts.Select((a, i) => Row(a.Nid, m.Attachments.List[i].P)).ToList()));
            n.Subs.AddRange(atts);
            f.Rows.RemoveAll(r => r.Key == m.Nid);
            f.Rows.Add(Row(m.Nid, p, ContCols));
            File.Batch(() => { File.Set(n, f.Nid, false); Write(f, 5); if (f.Parent != null) Write(f.Parent, 2); File.Flush(); });
        }
    }

    public class RDOFolder
    {
        internal readonly RDOPstStore Store;
        internal readonly uint Nid;
        internal readonly string Cls;
        internal RDOFolder2 Parent;
        internal readonly List<RDOFolder2> Subs = new List<RDOFolder2>();
        internal readonly List<KeyValuePair<uint, IDictionary<uint, object>>> Rows = new List<KeyValuePair<uint, IDictionary<uint, object>>>();

        internal RDOFolder(RDOPstStore store, uint nid, string name, string cls) { Store = store; Nid = nid; Name = name; Cls = cls; }

        public string Name { get; }
        public string EntryID => Store.IdHex(Nid);
        public RDOItems Items => new RDOItems((RDOFolder2)this);
        public RDOFolders Folders => new RDOFolders((RDOFolder2)this);
    }

    public class RDOFolder2 : RDOFolder
    {
        internal RDOFolder2(RDOPstStore store, uint nid, string name, string cls) : base(store, nid, name, cls) { }
        internal RDOFolder2 Under(RDOFolder2 parent) { Parent = parent; return this; }

        // "\\store name\folder\sub-folder", counted from the IPM subtree (the store's top folder).
        public string FolderPath => Parent?.Parent == null ? "\\\\" + Store.Name : Parent.FolderPath + "\\" + Name;
    }

    public class RDOFolders : IEnumerable
    {
        readonly RDOFolder2 folder;
        internal RDOFolders(RDOFolder2 f) { folder = f; }
        /// <summary>
        /// Only a string Type is used, as the container class, so a numeric folder type gives a
        /// folder with no class; Redemption also accepts a default-folder constant there.
        /// </summary>
        public RDOFolder Add(string Name, object Type = null) => folder.Store.AddFolder(folder, Name, Type as string);
        public IEnumerator GetEnumerator() => folder.Subs.ToList().GetEnumerator();
    }

    public class RDOItems
    {
        readonly RDOFolder2 folder;
        internal RDOItems(RDOFolder2 f) { folder = f; }

        // The item's kind follows its message class; it is written to the folder by Save.
        public RDOMail Add(object Type = null)
        {
            // A numeric item type such as a contact or appointment constant is read as null here
            // and gives an IPM.Note, whereas Redemption maps item type numbers to their message
            // class.
            var m = RDOMail.New(Type as string);
            m.Folder = folder;
            return m;
        }
    }

    public class RDOAttachments
    {
        internal readonly List<RDOAttachment> List = new List<RDOAttachment>();

        // Source is a file (attached by value); Position is the rendering position; DisplayName defaults to the file name.
        public RDOAttachment Add(object Source, object Type = null, object Position = null, object DisplayName = null)
        {
            // Source must be a file path, because any other object fails this cast, and Type is
            // ignored, so every attachment is stored by value; Redemption also accepts a message
            // or attachment object as Source and uses Type for by-reference or embedded
            // attachments.
            string path = (string)Source;
            var a = RDOAttachment.Make(System.IO.File.ReadAllBytes(path), Path.GetFileName(path), DisplayName as string, Position == null ? -1 : Convert.ToInt32(Position), null);
            List.Add(a);
            return a;
        }

        public RDOAttachment Item(object Index) => List[Convert.ToInt32(Index) - 1];
    }

    public class RDOAttachment
    {
        internal readonly Dictionary<uint, object> P;
        internal RDOAttachment(Dictionary<uint, object> p) { P = p; }

        internal static RDOAttachment Make(byte[] data, string name, string display, int position, string mime) =>
            new RDOAttachment(new Dictionary<uint, object> { [0x37050003] = 1, [0x37010102] = data, [0x0E200003] = data.Length, [0x370B0003] = position,
                [0x3704001F] = name, [0x3707001F] = name, [0x3001001F] = string.IsNullOrEmpty(display) ? name : display,
                [0x3703001F] = Path.GetExtension(name), [0x370E001F] = mime ?? MimeTypes.GetMimeType(name) });

        internal string FileName => (string)P[0x3707001F];
        internal byte[] Data => (byte[])P[0x37010102];
        public string ContentID { get => P.TryGetValue(0x3712001F, out var v) ? (string)v : null; set => P[0x3712001F] = value ?? ""; }
    }

    public class RDOMail
    {
        // Named properties this stand-in writes (PSETID_Address, _Task, _Appointment, _Common), property id 0x8000 + index.
        internal static readonly int[] Lids = { 0x8005, 0x8080, 0x8082, 0x8083, 0x8093, 0x801A, 0x801B, 0x804F, 0x8053, 0x8054, 0x8055, 0x8101, 0x8102, 0x8104,
            0x8105, 0x810F, 0x811C, 0x811F, 0x8205, 0x8208, 0x820D, 0x820E, 0x8213, 0x8215, 0x8234, 0x8516, 0x8517 };
        internal static int SetOf(int lid) => lid >= 0x8500 ? 3 : lid >= 0x8200 ? 1 : lid >= 0x8100 ? 2 : 0;
        internal static uint N(int lid, ushort type) => (uint)(0x8000 + Array.IndexOf(Lids, lid)) << 16 | type;
        internal static readonly Guid[] Sets = { new Guid("00062004-0000-0000-C000-000000000046"), new Guid("00062002-0000-0000-C000-000000000046"),
            new Guid("00062003-0000-0000-C000-000000000046"), new Guid("00062008-0000-0000-C000-000000000046") };
        // The named-property map as PST and MSG files keep it: the GUIDs and an (id, GUID index, property index) entry each.
        internal static readonly byte[] NameGuids = Sets.SelectMany(g => g.ToByteArray()).ToArray();
        internal static readonly byte[] NameEntries = Enumerable.Range(0, Lids.Length).SelectMany(i => BitConverter.GetBytes(Lids[i])
            .Concat(BitConverter.GetBytes((ushort)(3 + SetOf(Lids[i]) << 1))).Concat(BitConverter.GetBytes((ushort)i))).ToArray();

        internal readonly Dictionary<uint, object> P = new Dictionary<uint, object>();
        internal readonly List<Dictionary<uint, object>> Recips = new List<Dictionary<uint, object>>();
        internal RDOFolder2 Folder;
        internal string MsgPath;
        internal uint Nid;

        internal RDOMail() { Attachments = new RDOAttachments(); }

        internal static RDOMail New(string cls)
        {
            string c = (cls = cls ?? "IPM.Note").ToLowerInvariant();
            RDOMail m = c.StartsWith("ipm.contact") ? new RDOContactItem() : c.StartsWith("ipm.distlist") ? new RDODistListItem()
                : c.StartsWith("ipm.appointment") ? new RDOAppointmentItem() : c.StartsWith("ipm.task") ? new RDOTaskItem()
                : c.StartsWith("ipm.activity") || c.StartsWith("ipm.journal") ? new RDOJournalItem() : new RDOMail();
            m.P[0x001A001F] = cls;
            m.P[0x0E070003] = 9;
            m.P[0x30070040] = DateTime.UtcNow;
            return m;
        }

        internal void S(uint tag, object v)
        {
            if (v == null || v as string == "" || v is DateTime d && d.Year <= 1601) P.Remove(tag);
            else P[tag] = v is DateTime t ? t.ToUniversalTime() : v;
        }

        internal T G<T>(uint tag) => P.TryGetValue(tag, out var v) ? (T)v : default(T);
        internal DateTime D(uint tag) => G<DateTime>(tag).ToLocalTime();
        void Flag(int bit, bool on) => P[0x0E070003] = on ? G<int>(0x0E070003) | bit : G<int>(0x0E070003) & ~bit;

        public string Subject { get => G<string>(0x0037001F); set => S(0x0037001F, value); }
        public string Body { get => G<string>(0x1000001F); set => S(0x1000001F, value); }
        public string HTMLBody
        {
            get => P.TryGetValue(0x10130102, out var v) ? Encoding.UTF8.GetString((byte[])v) : null;
            set => S(0x10130102, string.IsNullOrEmpty(value) ? null : Encoding.UTF8.GetBytes(value));
        }
        // Kept as PR_RTF_COMPRESSED: LZFu of literal runs only, ended by the reference to the write position.
        public string RTFBody
        {
            // This property has only a setter here, while Redemption's RTFBody can be read as well
            // as written.
            set
            {
                byte[] r = Encoding.GetEncoding(1252).GetBytes(value);
                var z = new List<byte>();
                for (int i = 0, n = 8; n == 8; i += 8)
                {
                    n = Math.Min(8, r.Length - i);
                    z.Add((byte)(n < 8 ? 1 << n : 0));
                    z.AddRange(r.Skip(i).Take(n));
                    if (n < 8) z.AddRange(new[] { (byte)((207 + r.Length) >> 4 & 0xFF), (byte)((207 + r.Length) << 4 & 0xF0) });
                }
                uint crc = 0;
                foreach (byte b in z) { crc ^= b; for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ ((crc & 1) * 0xEDB88320); }
                S(0x10090102, new[] { z.Count + 12, r.Length, 0x75465A4C, (int)crc }.SelectMany(BitConverter.GetBytes).Concat(z).ToArray());
            }
        }
        public DateTime ReceivedTime { get => D(0x0E060040); set => S(0x0E060040, value); }
        public DateTime SentOn { get => D(0x00390040); set => S(0x00390040, value); }
        public bool Sent { get => (G<int>(0x0E070003) & 8) == 0; set => Flag(8, !value); }
        public bool UnRead { get => (G<int>(0x0E070003) & 1) == 0; set => Flag(1, !value); }
        public int Importance { get => G<int>(0x00170003); set => S(0x00170003, value); }
        public int Sensitivity { get => G<int>(0x00360003); set => S(0x00360003, value); }
        public string SenderName { get => G<string>(0x0C1A001F); set => S(0x0C1A001F, value); }
        public string SentOnBehalfOfName { get => G<string>(0x0042001F); set => S(0x0042001F, value); }
        public string SenderEmailAddress { get => G<string>(0x0C1F001F); set { S(0x0C1F001F, value); S(0x0C1E001F, string.IsNullOrEmpty(value) ? null : "SMTP"); } }
        public string To { get => Names(1); set => SetRecips(1, value); }
        public RDOAttachments Attachments { get; }

        string Names(int type) => string.Join("; ", Recips.Where(r => (int)r[0x0C150003] == type).Select(r => (string)r[0x3001001F]));

        void SetRecips(int type, string list)
        {
            Recips.RemoveAll(r => (int)r[0x0C150003] == type);
            foreach (var s in (list ?? "").Split(';').Select(x => x.Trim()).Where(x => x.Length > 0))
            {
                bool ok = MailboxAddress.TryParse(s, out var a);
                AddRecip(type, ok ? a.Name : s, ok ? a.Address : s);
            }
        }

        // A recipient as typed: a name or an address that is no e-mail address stays as it is.
        void AddRecip(int type, string name, string address) => Recips.Add(new Dictionary<uint, object> { [0x0C150003] = type, [0x0E0F000B] = true,
            [0x0FFE0003] = 6, [0x39000003] = 0, [0x3001001F] = string.IsNullOrEmpty(name) ? address : name, [0x3002001F] = "SMTP",
            [0x3003001F] = address, [0x39FE001F] = address });

        // All properties as they are written: set ones plus the display lists, flags and size derived from them.
        internal Dictionary<uint, object> Props()
        {
            var p = new Dictionary<uint, object>(P);
            for (int t = 1; t <= 3; t++) if (Names(t) != "") p[0x0E05001F - (uint)t * 0x10000] = Names(t);
            p[0x0E070003] = G<int>(0x0E070003) & ~0x10 | (Attachments.List.Count > 0 ? 0x10 : 0);
            p[0x0E1B000B] = Attachments.List.Count > 0;
            if (P.ContainsKey(0x10130102)) p[0x3FDE0003] = 65001;
            p[0x30080040] = DateTime.UtcNow;
            p[0x0E080003] = p.Values.Sum(v => v is string s ? 2 * s.Length : v is byte[] b ? b.Length : 8) + Attachments.List.Sum(a => a.Data.Length);
            return p;
        }

        public void Save()
        {
            if (MsgPath != null) Msg.Write(this);
            else if (Folder != null) Folder.Store.Save(this);
            else throw new InvalidOperationException("The item belongs to no folder or MSG file.");
        }

        // Takes subject, sender, recipients, dates, bodies, headers and attachments from a MIME (.eml) file.
        public void Import(string Path, object Type)
        {
            // Type is ignored and the file is always parsed as MIME, whereas Redemption uses Type
            // to import other formats, such as MSG or text.
            var m = MimeMessage.Load(Path);
            Subject = m.Subject;
            var from = m.From.Mailboxes.FirstOrDefault();
            SenderName = SentOnBehalfOfName = from == null ? null : string.IsNullOrEmpty(from.Name) ? from.Address : from.Name;
            SenderEmailAddress = from?.Address;
            S(0x0065001F, from?.Address);
            Recips.Clear();
            foreach (var l in new[] { m.To, m.Cc, m.Bcc }) foreach (var a in l.Mailboxes) AddRecip(l == m.To ? 1 : l == m.Cc ? 2 : 3, a.Name, a.Address);
            string rcv = m.Headers[HeaderId.Received];
            SentOn = m.Date.UtcDateTime;
            ReceivedTime = rcv != null && DateUtils.TryParse(rcv.Substring(rcv.LastIndexOf(';') + 1), out DateTimeOffset d) ? d.UtcDateTime : m.Date.UtcDateTime;
            Body = m.TextBody;
            HTMLBody = m.HtmlBody;
            Importance = (int)m.Importance;
            var hs = new MemoryStream();
            m.Headers.WriteTo(hs);
            S(0x007D001F, Encoding.UTF8.GetString(hs.ToArray()));
            S(0x1035001F, m.MessageId == null ? null : "<" + m.MessageId + ">");
            Attachments.List.Clear();
            foreach (var e in m.BodyParts)
            {
                var data = new MemoryStream();
                if (e is MessagePart mp) mp.Message.WriteTo(data);
                else if (e is MimePart p && (p.IsAttachment || !(p is TextPart))) p.Content.DecodeTo(data);
                else continue;
                string name = e.ContentDisposition?.FileName ?? e.ContentType.Name ?? (e is MessagePart x ? (x.Message.Subject ?? "message") + ".eml" : e.ContentId ?? "attachment");
                var att = RDOAttachment.Make(data.ToArray(), name, null, -1, e.ContentType.MimeType);
                if (e.ContentId != null) att.ContentID = e.ContentId;
                Attachments.List.Add(att);
            }
        }

        // Field lines for TXT and RTF; item kinds with fields of their own add them.
        internal virtual (string, uint)[] Fields => new[] { ("From", 0x0C1A001Fu), ("Sent", 0x00390040u), ("To", 0x0E04001Fu), ("Cc", 0x0E03001Fu), ("Subject", 0x0037001Fu) };

        string Text()
        {
            var p = Props();
            var sb = new StringBuilder();
            foreach (var f in Fields)
                if (p.TryGetValue(f.Item2, out var v)) sb.Append(f.Item1 + ":\t" + (v is DateTime d ? d.ToLocalTime().ToString() : v) + "\r\n");
            return sb.Append("\r\n").Append(Body ?? (HTMLBody == null ? "" : WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(Regex.Replace(HTMLBody,
                @"<(script|style|head)\b.*?</\1>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase), @"<br\b[^>]*>|</(p|div|tr|li)>", "\r\n", RegexOptions.IgnoreCase), "<[^>]*>", "")))).ToString();
        }

        MimeMessage Mime(bool mht)
        {
            var m = new MimeMessage { Subject = Subject ?? "" };
            if (MailboxAddress.TryParse(SenderEmailAddress ?? "", out var from)) m.From.Add(new MailboxAddress(SenderName ?? from.Name, from.Address));
            foreach (var r in Recips)
                if (MailboxAddress.TryParse((string)r[0x3003001F], out var a))
                    ((int)r[0x0C150003] == 2 ? m.Cc : (int)r[0x0C150003] == 3 ? m.Bcc : m.To).Add(new MailboxAddress((string)r[0x3001001F], a.Address));
            if (P.ContainsKey(0x00390040)) m.Date = SentOn;
            m.Importance = (MessageImportance)Math.Max(0, Math.Min(2, Importance));
            var b = new BodyBuilder { TextBody = mht ? null : Body, HtmlBody = HTMLBody };
            if (mht && b.HtmlBody == null) b.HtmlBody = "<html><body><pre>" + WebUtility.HtmlEncode(Body ?? "") + "</pre></body></html>";
            foreach (var a in Attachments.List)
                if (a.ContentID != null && (b.HtmlBody ?? "").IndexOf("cid:" + a.ContentID, StringComparison.OrdinalIgnoreCase) >= 0)
                    b.LinkedResources.Add(a.FileName, a.Data).ContentId = a.ContentID;
                else if (!mht) b.Attachments.Add(a.FileName, a.Data);
            m.Body = b.ToMessageBody();
            return m;
        }

        // olRFC822 / olRFC822_Redemption: EML; olMHTML: the HTML body with its inline images; olTXT; olRTF.
        public void SaveAs(string Path, object Type = null)
        {
            // The enum here numbers its five members 0 to 4 in the order they are declared, unlike
            // Outlook's save-as numbering, where 3 is olMSG and olMHTML is 10, so a caller passing
            // 10 gets an EML file from the last branch.
            var t = Type == null ? rdoSaveAsType.olRFC822 : (rdoSaveAsType)Convert.ToInt32(Type);
            if (t == rdoSaveAsType.olTXT) System.IO.File.WriteAllText(Path, Text(), Encoding.UTF8);
            else if (t == rdoSaveAsType.olRTF)
                System.IO.File.WriteAllText(Path, @"{\rtf1\ansi\deff0{\fonttbl{\f0 Calibri;}}\f0\fs22 " + string.Concat(Text().Where(c => c != '\r').Select(c =>
                    c == '\\' || c == '{' || c == '}' ? "\\" + c : c == '\n' ? "\\par\r\n" : c == '\t' ? "\\tab " : c > 127 ? "\\u" + (short)c + "?" : c.ToString())) + "}", Encoding.ASCII);
            else Mime(t == rdoSaveAsType.olMHTML).WriteTo(Path);
        }
    }

    public class RDOContactItem : RDOMail
    {
        internal RDOContactItem() { }
        void S2(uint a, uint b, object v) { S(a, v); S(b, v); }
        /// <summary>
        /// Like most item-kind properties in these classes, the contact fields have setters only,
        /// while Redemption's can also be read.
        /// </summary>
        public string FirstName { set => S(0x3A06001F, value); }
        public string LastName { set => S(0x3A11001F, value); }
        public string MiddleName { set => S(0x3A44001F, value); }
        public string FullName { set => S(0x3001001F, value); }
        public string Title { set => S(0x3A45001F, value); }
        public string Suffix { set => S(0x3A05001F, value); }
        public string Initials { set => S(0x3A0A001F, value); }
        public string CompanyName { set => S(0x3A16001F, value); }
        public string JobTitle { set => S(0x3A17001F, value); }
        public string FileAs { set => S(N(0x8005, 0x1F), value); }
        public string Email1Address { set { S2(N(0x8083, 0x1F), N(0x8080, 0x1F), value); S(N(0x8082, 0x1F), string.IsNullOrEmpty(value) ? null : "SMTP"); } }
        public string Email2Address { set => S(N(0x8093, 0x1F), value); }
        public string HomeTelephoneNumber { set => S(0x3A09001F, value); }
        public string MobileTelephoneNumber { set => S(0x3A1C001F, value); }
        public string BusinessTelephoneNumber { set => S(0x3A08001F, value); }
        public string BusinessFaxNumber { set => S(0x3A24001F, value); }
        public string PagerNumber { set => S(0x3A21001F, value); }
        public string BusinessAddress { set => S2(N(0x801B, 0x1F), 0x3A15001F, value); }
        public string BusinessAddressStreet { set => S(0x3A29001F, value); }
        public string BusinessAddressCity { set => S(0x3A27001F, value); }
        public string BusinessAddressState { set => S(0x3A28001F, value); }
        public string BusinessAddressPostalCode { set => S(0x3A2A001F, value); }
        public string BusinessAddressCountry { set => S(0x3A26001F, value); }
        public string HomeAddress { set => S(N(0x801A, 0x1F), value); }
        public string HomeAddressStreet { set => S(0x3A5D001F, value); }
        public string HomeAddressCity { set => S(0x3A59001F, value); }
        public string HomeAddressState { set => S(0x3A5C001F, value); }
        public string HomeAddressPostalCode { set => S(0x3A5B001F, value); }
        public string HomeAddressCountry { set => S(0x3A5A001F, value); }
        public string User1 { set => S(N(0x804F, 0x1F), value); }
        public DateTime Birthday { set => S(0x3A420040, value); }
        public DateTime Anniversary { set => S(0x3A410040, value); }

        internal override (string, uint)[] Fields => new[] { ("Full Name", 0x3001001Fu), ("Last Name", 0x3A11001Fu), ("First Name", 0x3A06001Fu),
            ("Company", 0x3A16001Fu), ("Job Title", 0x3A17001Fu), ("Business Address", N(0x801B, 0x1F)), ("Home Address", N(0x801A, 0x1F)),
            ("Business", 0x3A08001Fu), ("Home", 0x3A09001Fu), ("Mobile", 0x3A1C001Fu), ("E-mail", N(0x8083, 0x1F)), ("E-mail 2", N(0x8093, 0x1F)) };
    }

    public class RDODistListItem : RDOMail
    {
        internal RDODistListItem() { foreach (int lid in new[] { 0x8054, 0x8055 }) P[N(lid, 0x1102)] = new List<byte[]>(); }
        public string DLName { set { S(N(0x8053, 0x1F), value); S(0x3001001F, value); } }

        // A one-off member ("Name <address>" or an address), kept as its one-off entry id in both member lists.
        public void AddMember(string NameOrAddress)
        {
            bool ok = MailboxAddress.TryParse(NameOrAddress, out var a);
            string address = ok ? a.Address : NameOrAddress, name = ok && !string.IsNullOrEmpty(a.Name) ? a.Name : address;
            var id = new byte[4].Concat(new byte[] { 0x81, 0x2B, 0x1F, 0xA4, 0xBE, 0xA3, 0x10, 0x19, 0x9D, 0x6E, 0x00, 0xDD, 0x01, 0x0F, 0x54, 0x02, 0, 0, 0x01, 0x90 })
                .Concat(Encoding.Unicode.GetBytes(name + "\0SMTP\0" + address + "\0")).ToArray();
            foreach (int lid in new[] { 0x8054, 0x8055 }) ((List<byte[]>)P[N(lid, 0x1102)]).Add(id);
        }
    }

    public class RDOAppointmentItem : RDOMail
    {
        internal RDOAppointmentItem() { }
        void Times(int lid, int common, DateTime v)
        {
            S(N(lid, 0x40), v);
            S(N(common, 0x40), v);
            if (P.ContainsKey(N(0x820D, 0x40)) && P.ContainsKey(N(0x820E, 0x40)))
                S(N(0x8213, 3), (int)(G<DateTime>(N(0x820E, 0x40)) - G<DateTime>(N(0x820D, 0x40))).TotalMinutes);
        }
        public DateTime Start { set => Times(0x820D, 0x8516, value); }
        public DateTime End { set => Times(0x820E, 0x8517, value); }
        public string Location { set => S(N(0x8208, 0x1F), value); }
        public int BusyStatus { set => S(N(0x8205, 3), value); }
        public bool AllDayEvent { set => S(N(0x8215, 0x0B), value); }
        public string TimeZoneDescription { set => S(N(0x8234, 0x1F), value); }

        internal override (string, uint)[] Fields => new[] { ("Subject", 0x0037001Fu), ("Location", N(0x8208, 0x1F)), ("Start", N(0x820D, 0x40)), ("End", N(0x820E, 0x40)) };
    }

    public class RDOTaskItem : RDOMail
    {
        internal RDOTaskItem() { }
        public DateTime StartDate { set { S(N(0x8104, 0x40), value); S(N(0x8516, 0x40), value); } }
        public DateTime DueDate { set { S(N(0x8105, 0x40), value); S(N(0x8517, 0x40), value); } }
        public DateTime DateCompleted { set => S(N(0x810F, 0x40), value); }
        public int Status { set { S(N(0x8101, 3), value); S(N(0x811C, 0x0B), value == 2); } }
        public int PercentComplete { set => S(N(0x8102, 5), value / 100.0); }
        public string Owner { set => S(N(0x811F, 0x1F), value); }

        internal override (string, uint)[] Fields => new[] { ("Subject", 0x0037001Fu), ("Start Date", N(0x8104, 0x40)), ("Due Date", N(0x8105, 0x40)),
            ("Status", N(0x8101, 3)), ("Owner", N(0x811F, 0x1F)) };
    }

    public class RDOJournalItem : RDOMail
    {
        internal RDOJournalItem() { }
    }

    // [MS-OXMSG] files: a properties stream per object, one stream per variable-size value, recipient and
    // attachment storages, and the named-property map.
    static class Msg
    {
        static string Sub(uint tag) => "__substg1.0_" + tag.ToString("X8");

        static void Stream(Storage s, string name, byte[] b) { using (var st = s.CreateStream(name)) st.Write(b, 0, b.Length); }

        static byte[] All(Storage s, string name)
        {
            using (var st = s.OpenStream(name)) { var m = new MemoryStream(); st.CopyTo(m); return m.ToArray(); }
        }

        static void Props(Storage s, IDictionary<uint, object> p, byte[] head) => Stream(s, "__properties_version1.0", head.Concat(Ltp.Bytes(w =>
        {
            foreach (var kv in p.Where(x => (x.Key & 0x1000) == 0))
            {
                ushort t = (ushort)kv.Key;
                byte[] v = Ltp.Enc(t, kv.Value);
                w.Write(kv.Key);
                w.Write(6);
                if (Ltp.Size(t) > 0) { w.Write(v); w.Write(new byte[8 - v.Length]); continue; }
                w.Write(v.Length + (t == 0x1F ? 2 : 0));
                w.Write(0);
                Stream(s, Sub(kv.Key), v);
            }
        })).ToArray());

        internal static void Write(RDOMail m)
        {
            using (var root = RootStorage.Create(m.MsgPath, OpenMcdf.Version.V3, StorageModeFlags.None))
            {
                int r = m.Recips.Count, a = m.Attachments.List.Count;
                Props(root, m.Props(), Ltp.Bytes(w => { w.Write(0L); w.Write(r); w.Write(a); w.Write(r); w.Write(a); w.Write(0L); }));
                var n = root.CreateStorage("__nameid_version1.0");
                Stream(n, Sub(0x00020102), RDOMail.NameGuids);
                Stream(n, Sub(0x00030102), RDOMail.NameEntries);
                Stream(n, Sub(0x00040102), new byte[0]);
                for (int i = 0; i < r; i++) Props(root.CreateStorage("__recip_version1.0_#" + i.ToString("X8")), m.Recips[i], new byte[8]);
                for (int i = 0; i < a; i++) Props(root.CreateStorage("__attach_version1.0_#" + i.ToString("X8")), m.Attachments.List[i].P, new byte[8]);
            }
        }

        static Dictionary<uint, object> Props(Storage s, int head, Dictionary<int, int> names)
        {
            var r = new Dictionary<uint, object>();
            byte[] d = All(s, "__properties_version1.0");
            for (int o = head; o + 16 <= d.Length; o += 16)
            {
                uint tag = (uint)Ltp.Rd(d, o, 4);
                ushort t = (ushort)tag;
                int id = (int)(tag >> 16), sz = Ltp.Size(t);
                if ((t & 0x1000) != 0 || t == 0x0D || id >= 0x8000 && !names.TryGetValue(id, out id)) continue;
                byte[] v = sz > 0 ? d.Skip(o + 8).Take(sz).ToArray() : s.ContainsEntry(Sub(tag)) ? All(s, Sub(tag)) : null;
                if (v != null) r[(uint)id << 16 | t] = t == 0x1F ? Encoding.Unicode.GetString(v).TrimEnd('\0') : Ltp.Dec(t, v);
            }
            return r;
        }

        internal static RDOMail Read(string path)
        {
            using (var root = RootStorage.OpenRead(path, StorageModeFlags.None))
            {
                var names = new Dictionary<int, int>();
                if (root.TryOpenStorage("__nameid_version1.0", out var n))
                {
                    byte[] g = All(n, Sub(0x00020102)), e = All(n, Sub(0x00030102));
                    for (int o = 0; o + 8 <= e.Length; o += 8)
                    {
                        int lid = (int)Ltp.Rd(e, o, 4), kind = (int)Ltp.Rd(e, o + 4, 2), i = Array.IndexOf(RDOMail.Lids, lid);
                        if ((kind & 1) == 0 && kind >> 1 >= 3 && i >= 0 && new Guid(g.Skip((kind / 2 - 3) * 16).Take(16).ToArray()) == RDOMail.Sets[RDOMail.SetOf(lid)])
                            names[0x8000 + (int)Ltp.Rd(e, o + 6, 2)] = 0x8000 + i;
                    }
                }
                var p = Props(root, 32, names);
                var m = RDOMail.New(p.TryGetValue(0x001A001F, out var c) ? (string)c : null);
                foreach (var kv in p) m.P[kv.Key] = kv.Value;
                m.MsgPath = path;
                foreach (var e in root.EnumerateEntries().Select(x => x.Name).OrderBy(x => x))
                    if (e.StartsWith("__recip_version1.0_")) m.Recips.Add(Props(root.OpenStorage(e), 8, names));
                    else if (e.StartsWith("__attach_version1.0_")) m.Attachments.List.Add(new RDOAttachment(Props(root.OpenStorage(e), 8, names)));
                return m;
            }
        }
    }
}
