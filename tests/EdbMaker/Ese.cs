// Test helper: a small writer of ESE (Extensible Storage Engine) database files, the format of Exchange .edb.
// It writes only what a reader (Debian's libesedb, and through it the ESENT stand-in) needs: the file header and
// its shadow copy, the catalog (MSysObjects at page 4 and its copy MSysObjectsShadow at page 24, describing
// themselves and every table, column and index) and one B-tree (leaves under branch pages) per table with its
// records. Every value stays inside its record (no long-value tree: Debian's libesedb 20181229 cannot look up
// long values by key), so a record must fit in a page. Each index gets an empty index tree.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace ObleZo.Tests.EdbMaker
{
    /// <summary>
    /// The numeric value of each type is written into the catalog as the column type of a column
    /// row, and the type also chooses how Value encodes a value.
    /// </summary>
    public enum ColType : byte
    {
        Bit = 1, UnsignedByte = 2, Short = 3, Long = 4, Currency = 5, IEEESingle = 6, IEEEDouble = 7, DateTime = 8,
        Binary = 9, Text = 10, LongBinary = 11, LongText = 12, UnsignedLong = 14, LongLong = 15, Guid = 16, UnsignedShort = 17
    }

    /// <summary>
    /// Id and Tagged are set by AssignIds when the table is written. Codepage is set by
    /// EseTable.Col and may later be overwritten.
    /// </summary>
    public class EseColumn
    {
        public string Name;
        public ColType Type;
        public int Id;
        public int Codepage;

        // In a table that is not AllTagged, fixed-size types are fixed columns (ids 1..127), Text and Binary
        // variable columns (128..255), LongText and LongBinary tagged columns (256..).
        public int FixedSize
        {
            get
            {
                // The default of 8 bytes covers Currency, IEEEDouble, DateTime and LongLong. The
                // four variable or long types have no fixed size and return 0.
                switch (Type)
                {
                    case ColType.Bit: case ColType.UnsignedByte: return 1;
                    case ColType.Short: case ColType.UnsignedShort: return 2;
                    case ColType.Long: case ColType.UnsignedLong: case ColType.IEEESingle: return 4;
                    case ColType.Guid: return 16;
                    case ColType.Binary: case ColType.Text: case ColType.LongBinary: case ColType.LongText: return 0;
                    default: return 8;
                }
            }
        }
        public bool Tagged;
        /// <summary>
        /// Exactly one of IsVariable, IsTagged and IsFixed holds for any column. LongText and
        /// LongBinary are tagged even when Tagged is false.
        /// </summary>
        public bool IsVariable { get { return !Tagged && (Type == ColType.Binary || Type == ColType.Text); } }
        public bool IsTagged { get { return Tagged || Type == ColType.LongBinary || Type == ColType.LongText; } }
        public bool IsFixed { get { return !IsVariable && !IsTagged; } }
    }

    public class EseIndex
    {
        public string Name;
        public string[] KeyColumns;
    }

    public class EseTable
    {
        public string Name;
        public List<EseColumn> Columns = new List<EseColumn>();
        public List<EseIndex> Indexes = new List<EseIndex>();
        /// <summary>
        /// Row builds case-insensitive dictionaries. Record looks values up by column name, so
        /// entries whose names match no column are ignored.
        /// </summary>
        public List<Dictionary<string, object>> Rows = new List<Dictionary<string, object>>();
        // Exchange keeps item properties in tagged columns: every column is tagged, ordered by name, so the
        // column ids, the catalog and a listing by name all give the same order (the readers rely on it).
        public bool AllTagged = true;

        public EseTable(string name) { Name = name; }

        public EseTable Col(string name, ColType type)
        {
            // Text types default to codepage 1200, which Value encodes as UTF-16. Column ids are
            // only assigned later, by AssignIds.
            Columns.Add(new EseColumn { Name = name, Type = type, Codepage = (type == ColType.Text || type == ColType.LongText) ? 1200 : 0 });
            return this;
        }

        public EseTable Index(string name, params string[] keyColumns)
        {
            // Key column names are resolved case-insensitively in AddCatalogRows. A name that
            // matches no column makes First throw there.
            Indexes.Add(new EseIndex { Name = name, KeyColumns = keyColumns });
            return this;
        }

        // Adds a record from name/value pairs; a null value leaves the column empty.
        public EseTable Row(params object[] nameValues)
        {
            var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            // A trailing name without a value is skipped. A repeated name keeps its last non-null
            // value.
            for (int i = 0; i + 1 < nameValues.Length; i += 2)
            {
                if (nameValues[i + 1] != null) row[(string)nameValues[i]] = nameValues[i + 1];
            }
            Rows.Add(row);
            return this;
        }
    }

    public static class EseWriter
    {
        /// <summary>
        /// The signature is written into the file header and also seeds every checksum computed by
        /// Xor.
        /// </summary>
        const uint Signature = 0x89abcdef;
        const int FormatVersion = 0x620, FormatRevision = 0x11;
        /// <summary>
        /// Page flags are stored as a 32-bit value at page offset 36.
        /// </summary>
        const int FlagRoot = 1, FlagLeaf = 2, FlagParent = 4, FlagIndex = 0x40;
        /// <summary>
        /// The catalog and its shadow use fixed root pages and objids. State therefore starts free
        /// pages at 25 and new objids at 4.
        /// </summary>
        const int CatalogPage = 4, CatalogObjid = 2, ShadowPage = 24, ShadowObjid = 3;

        /// <summary>
        /// A table row's Key is its big-endian row number. Catalog entries get their keys only
        /// after all catalog rows are collected.
        /// </summary>
        class Entry { public byte[] Key, Data; }

        class State
        {
            public int PageSize;
            /// <summary>
            /// Pages of 16 KiB and larger use the 80-byte header. That size also adds a byte before
            /// each tagged value and a second copy of the page number.
            /// </summary>
            public int HeaderSize { get { return PageSize >= 16384 ? 80 : 40; } }
            /// <summary>
            /// Pages are held by page number. Any number missing below the highest one is written
            /// as a zeroed page.
            /// </summary>
            public Dictionary<int, byte[]> Pages = new Dictionary<int, byte[]>();
            public int NextPage = ShadowPage + 1;
            public int NextObjid = ShadowObjid + 1;
        }

        // Writes the tables into a new ESE database file at sPath (8 KiB pages unless given).
        public static void Write(string sPath, IEnumerable<EseTable> tables, int nPageSize = 8192)
        {
            // Catalog rows are gathered in order: MSysObjects, then its shadow, then each table.
            // Each table's tree is built before its catalog rows so that its root page number is
            // known.
            var st = new State { PageSize = nPageSize };
            var catalog = CatalogTable();
            var catRows = new List<Entry>();
            // MSysObjects describes itself, so its rows use its own schema and its own objid and
            // root page.
            AddCatalogRows(st, catalog, catRows, catalog, CatalogObjid, CatalogPage);
            var shadow = CatalogTable();
            shadow.Name = "MSysObjectsShadow";
            AddCatalogRows(st, catalog, catRows, shadow, ShadowObjid, ShadowPage);
            foreach (var t in tables)
            {
                // The table takes its objid before AddCatalogRows hands out later ones to its
                // indexes. For example, the first table gets 4 and its first index gets 5.
                int objid = st.NextObjid++;
                AssignIds(t);
                var rows = t.Rows.Select((r, i) => new Entry { Key = BE(i + 1), Data = Record(st, t, r) }).ToList();
                // A fixedRoot of 0 lets BuildTree take pages from NextPage.
                AddCatalogRows(st, catalog, catRows, t, objid, BuildTree(st, rows, objid, 0, 0));
            }
            // Catalog keys number the rows 1..n in the order they were added, which is also the
            // order they were supplied to BuildTree.
            for (int i = 0; i < catRows.Count; i++) catRows[i].Key = BE(i + 1);
            // Both catalog trees are built from the same entries. If they need more than one page,
            // the extra leaves go after all table pages while the roots stay at pages 4 and 24.
            BuildTree(st, catRows, CatalogObjid, 0, CatalogPage);
            BuildTree(st, catRows, ShadowObjid, 0, ShadowPage);
            // Page 1 gets an empty root leaf page under objid 1.
            BuildTree(st, new List<Entry>(), 1, 0, 1);

            using (var fs = new FileStream(sPath, FileMode.Create, FileAccess.Write))
            {
                // FileHeader must run after every tree is built, because it stores NextObjid. The
                // header is written twice, so page 1 begins at offset 2 × PageSize.
                byte[] header = FileHeader(st);
                fs.Write(header, 0, header.Length);
                fs.Write(header, 0, header.Length);
                int last = st.Pages.Keys.Max();
                for (int p = 1; p <= last; p++)
                {
                    byte[] page;
                    if (!st.Pages.TryGetValue(p, out page)) page = new byte[st.PageSize];
                    fs.Write(page, 0, page.Length);
                }
            }
        }

        static void AssignIds(EseTable t)
        {
            int f = 1, v = 128, g = 256;
            // This reorders the caller's Columns list in place. Ids, catalog rows and the order of
            // tagged values all follow this name order.
            if (t.AllTagged) t.Columns = t.Columns.OrderBy(c => c.Name, StringComparer.OrdinalIgnoreCase).ToList();
            foreach (var c in t.Columns)
            {
                // Tagged is reset on every call, so a table that is not AllTagged keeps only its
                // long types as tagged.
                c.Tagged = t.AllTagged;
                // In MSysObjects, for example, the eleven fixed columns get ids 1..11 in
                // declaration order, and Name, Stats, TemplateTable, DefaultValue and KeyFldIDs
                // get ids 128..132.
                c.Id = c.IsTagged ? g++ : c.IsVariable ? v++ : f++;
            }
        }

        // MSysObjects, the catalog, as it describes itself.
        static EseTable CatalogTable()
        {
            // Declaration order decides the fixed ids and the record offsets written into the
            // catalog, so columns must not be reordered.
            var t = new EseTable("MSysObjects") { AllTagged = false }
                .Col("ObjidTable", ColType.Long).Col("Type", ColType.Short).Col("Id", ColType.Long)
                .Col("ColtypOrPgnoFDP", ColType.Long).Col("SpaceUsage", ColType.Long).Col("Flags", ColType.Long)
                .Col("PagesOrLocale", ColType.Long).Col("RootFlag", ColType.Bit).Col("RecordOffset", ColType.Short)
                .Col("LCMapFlags", ColType.Long).Col("KeyMost", ColType.UnsignedShort)
                .Col("Name", ColType.Text).Col("Stats", ColType.Binary).Col("TemplateTable", ColType.Text)
                .Col("DefaultValue", ColType.Binary).Col("KeyFldIDs", ColType.Binary);
            // With a codepage other than 1200, Value encodes these two names with Encoding.ASCII.
            t.Columns.First(c => c.Name == "Name").Codepage = 1252;
            t.Columns.First(c => c.Name == "TemplateTable").Codepage = 1252;
            AssignIds(t);
            return t;
        }

        // Catalog rows of a table: the table, its columns and its indexes (each with an empty tree). KeyFldIDs
        // holds one little-endian 16-bit column id per key column.
        static void AddCatalogRows(State st, EseTable cat, List<Entry> rows, EseTable t, int objid, int root)
        {
            // This is the Type 1 row of the table: its Id is the objid, ColtypOrPgnoFDP holds the
            // root page, and RootFlag is set.
            rows.Add(CatRow(st, cat, objid, 1, objid, root, 80, 0, 1, true, 0, null, null, t.Name));
            // Fixed values start after the 4-byte record header that Record writes. In
            // MSysObjects, ObjidTable lands at 4, Type at 8 and Id at 10.
            int offset = 4;
            foreach (var c in t.Columns)
            {
                // The size is the fixed size for fixed columns, 255 for variable columns and 0 for
                // tagged columns.
                int size = c.FixedSize > 0 ? c.FixedSize : c.IsVariable ? 255 : 0;
                int flags = c.IsFixed ? 1 : c.IsTagged ? 2 : 0;
                // Column rows have Type 2, carry the column type in ColtypOrPgnoFDP and the
                // codepage in PagesOrLocale. Only fixed columns get a RecordOffset.
                rows.Add(CatRow(st, cat, objid, 2, c.Id, (int)c.Type, size, flags, c.Codepage, null, c.IsFixed ? offset : 0, null, null, c.Name));
                if (c.IsFixed) offset += c.FixedSize;
            }
            foreach (var ix in t.Indexes)
            {
                int ixObjid = st.NextObjid++;
                // Each index gets its own objid and an empty root leaf page flagged as an index,
                // at a newly allocated page.
                int ixRoot = BuildTree(st, new List<Entry>(), ixObjid, FlagIndex, 0);
                // For example, key columns with ids 256 and 258 give the bytes 00 01 02 01.
                var keys = ix.KeyColumns.SelectMany(k => BitConverter.GetBytes((short)t.Columns.First(c => string.Equals(c.Name, k, StringComparison.OrdinalIgnoreCase)).Id)).ToArray();
                rows.Add(CatRow(st, cat, objid, 3, ixObjid, ixRoot, 80, 0, 1033, null, null, 255, keys, ix.Name));
            }
        }

        /// <summary>
        /// A null rootFlag, recordOffset, keyMost or keyFldIds leaves that column absent from the
        /// record.
        /// </summary>
        static Entry CatRow(State st, EseTable cat, int objid, short type, int id, int coltypOrPgno, int space, int flags, int pagesOrLocale, bool? rootFlag, int? recordOffset, int? keyMost, byte[] keyFldIds, string name)
        {
            var r = new Dictionary<string, object>
            {
                { "ObjidTable", objid }, { "Type", type }, { "Id", id }, { "ColtypOrPgnoFDP", coltypOrPgno }, { "SpaceUsage", space },
                { "Flags", flags }, { "PagesOrLocale", pagesOrLocale }, { "LCMapFlags", 0 }, { "Name", name }
            };
            if (rootFlag != null) r["RootFlag"] = rootFlag.Value;
            if (recordOffset != null) r["RecordOffset"] = (short)recordOffset.Value;
            if (keyMost != null) r["KeyMost"] = (ushort)keyMost.Value;
            if (keyFldIds != null) r["KeyFldIDs"] = keyFldIds;
            // Key stays null here; Write numbers the catalog rows afterwards.
            return new Entry { Data = Record(st, cat, r) };
        }

        // A record: header (last fixed id, last variable id, offset of the variable part), the fixed values
        // and their null bitmap, the variable value end offsets and values, then the tagged values.
        static byte[] Record(State st, EseTable t, Dictionary<string, object> row)
        {
            var vals = new Dictionary<int, byte[]>();
            foreach (var c in t.Columns)
            {
                object o;
                if (row.TryGetValue(c.Name, out o) && o != null) vals[c.Id] = Value(c, o);
            }
            var fixedCols = t.Columns.Where(c => c.IsFixed).ToList();
            var varCols = t.Columns.Where(c => c.IsVariable).ToList();
            // lastFixed is the highest fixed id that has a value, or 0 if none does. Fixed columns
            // above it are left out of the record entirely.
            int lastFixed = fixedCols.Where(c => vals.ContainsKey(c.Id)).Select(c => c.Id).DefaultIfEmpty(0).Max();
            // When no variable column has a value, lastVar is 127. Because variable ids start at
            // 128, no variable offsets are then written.
            int lastVar = varCols.Where(c => vals.ContainsKey(c.Id)).Select(c => c.Id).DefaultIfEmpty(127).Max();
            var ms = new MemoryStream();
            var fixedPart = new MemoryStream();
            // The null bitmap has one bit per fixed id up to lastFixed; a lastFixed of 11, for
            // example, needs 2 bytes.
            var nulls = new byte[(lastFixed + 7) / 8];
            foreach (var c in fixedCols.Where(c => c.Id <= lastFixed))
            {
                byte[] b;
                // A missing fixed value is written as zeros and its bit is set: id k uses byte
                // (k−1)/8, bit (k−1)%8, so id 9 sets bit 0 of byte 1.
                if (!vals.TryGetValue(c.Id, out b)) { b = new byte[c.FixedSize]; nulls[(c.Id - 1) / 8] |= (byte)(1 << ((c.Id - 1) % 8)); }
                fixedPart.Write(b, 0, c.FixedSize);
            }
            fixedPart.Write(nulls, 0, nulls.Length);
            ms.WriteByte((byte)lastFixed);
            ms.WriteByte((byte)lastVar);
            // The variable part starts after the 4-byte header, the fixed values and the bitmap.
            ms.Write(BitConverter.GetBytes((ushort)(4 + fixedPart.Length)), 0, 2);
            fixedPart.WriteTo(ms);
            var varData = new MemoryStream();
            foreach (var c in varCols.Where(c => c.Id <= lastVar))
            {
                byte[] b;
                bool isNull = !vals.TryGetValue(c.Id, out b);
                if (!isNull) varData.Write(b, 0, b.Length);
                // Each variable column stores the cumulative end offset of its value, with 0x8000
                // set when null. Values of 10 bytes, null and 4 bytes give 10, 0x800A and 14.
                ms.Write(BitConverter.GetBytes((ushort)((int)varData.Length | (isNull ? 0x8000 : 0))), 0, 2);
            }
            varData.WriteTo(ms);
            // Tagged values follow Columns order, which is ascending id because AssignIds numbers
            // them in that order.
            var tagged = t.Columns.Where(c => c.IsTagged && vals.ContainsKey(c.Id)).ToList();
            var tagData = new MemoryStream();
            var tagDir = new MemoryStream();
            foreach (var c in tagged)
            {
                byte[] b = vals[c.Id];
                // Offsets count from the start of the tagged directory, which uses 4 bytes per
                // entry. Values of 6 and 3 bytes get offsets 8 and 14, or 8 and 15 when each value
                // is preceded by the extra byte.
                int off = 4 * tagged.Count + (int)tagData.Length;
                if (st.HeaderSize > 40) tagData.WriteByte(0);
                tagDir.Write(BitConverter.GetBytes((ushort)c.Id), 0, 2);
                tagDir.Write(BitConverter.GetBytes((ushort)off), 0, 2);
                tagData.Write(b, 0, b.Length);
            }
            tagDir.WriteTo(ms);
            tagData.WriteTo(ms);
            return ms.ToArray();
        }

        static byte[] Value(EseColumn c, object o)
        {
            // A byte array is stored as given whatever the column type.
            if (o is byte[]) return (byte[])o;
            switch (c.Type)
            {
                case ColType.Text: case ColType.LongText:
                    // Text with codepage 1200 becomes UTF-16 little-endian. Any other codepage
                    // uses ASCII, which turns characters outside it into '?'.
                    return (c.Codepage == 1200 ? Encoding.Unicode : Encoding.ASCII).GetBytes(Convert.ToString(o));
                case ColType.Binary: case ColType.LongBinary:
                    return Encoding.UTF8.GetBytes(Convert.ToString(o));
                // Bit stores true as 0xff and false as 0.
                case ColType.Bit: return new[] { Convert.ToBoolean(o) ? (byte)0xff : (byte)0 };
                case ColType.UnsignedByte: return new[] { Convert.ToByte(o) };
                case ColType.Short: return BitConverter.GetBytes(Convert.ToInt16(o));
                case ColType.UnsignedShort: return BitConverter.GetBytes(Convert.ToUInt16(o));
                case ColType.Long: return BitConverter.GetBytes(Convert.ToInt32(o));
                case ColType.UnsignedLong: return BitConverter.GetBytes(Convert.ToUInt32(o));
                case ColType.IEEESingle: return BitConverter.GetBytes(Convert.ToSingle(o));
                case ColType.IEEEDouble: return BitConverter.GetBytes(Convert.ToDouble(o));
                // A DateTime is stored as its OLE automation date in an 8-byte double; any other
                // value is converted to double.
                case ColType.DateTime: return BitConverter.GetBytes(o is DateTime ? ((DateTime)o).ToOADate() : Convert.ToDouble(o));
                case ColType.Guid: return ((Guid)o).ToByteArray();
                // Currency and LongLong end here as 8-byte Int64 values, for example FILETIME
                // numbers.
                default: return BitConverter.GetBytes(Convert.ToInt64(o));
            }
        }

        // Builds a B-tree over the entries (already in key order): leaf pages, then levels of branch pages
        // (entry key = last key of the child, data = child page number) up to one root page.
        static int BuildTree(State st, List<Entry> entries, int objid, int extraFlags, int fixedRoot)
        {
            // This is the room left for entries after the header, the tag of value 0 and the
            // 16-byte root value. With 8 KiB pages it is 8192 − 40 − 4 − 16 = 8132 bytes.
            int space = st.PageSize - st.HeaderSize - 4 - 16;
            if (entries.Any(e => EntrySize(e) > space)) throw new InvalidOperationException("A record does not fit in a page; keep the sample values smaller.");
            // This branch also covers an empty list, which gives a single empty root leaf page.
            if (entries.Sum(e => EntrySize(e)) <= space)
            {
                return WritePage(st, fixedRoot != 0 ? fixedRoot : st.NextPage++, objid, FlagRoot | FlagLeaf | extraFlags, entries, true, 0, 0);
            }
            int flags = FlagLeaf | extraFlags;
            while (true)
            {
                var groups = new List<List<Entry>>();
                var cur = new List<Entry>();
                int used = 0;
                foreach (var e in entries)
                {
                    // Entries are packed greedily. A group is closed only when it already holds an
                    // entry, so every group gets at least one.
                    if (cur.Count > 0 && used + EntrySize(e) > space) { groups.Add(cur); cur = new List<Entry>(); used = 0; }
                    cur.Add(e);
                    used += EntrySize(e);
                }
                groups.Add(cur);
                // At leaf level the sum check above guarantees at least two groups, so only a
                // branch level can end the loop.
                if (groups.Count == 1 && (flags & FlagLeaf) == 0)
                {
                    return WritePage(st, fixedRoot != 0 ? fixedRoot : st.NextPage++, objid, FlagRoot | FlagParent | extraFlags, entries, true, 0, 0);
                }
                // The pages of one level are consecutive, and prev/next link each page to its
                // neighbours on that level.
                int first = st.NextPage;
                st.NextPage += groups.Count;
                var parents = new List<Entry>();
                for (int i = 0; i < groups.Count; i++)
                {
                    int pg = first + i;
                    WritePage(st, pg, objid, flags, groups[i], false, i > 0 ? pg - 1 : 0, i < groups.Count - 1 ? pg + 1 : 0);
                    // A branch entry's data is the child page number as 4 little-endian bytes.
                    parents.Add(new Entry { Key = groups[i].Last().Key, Data = BitConverter.GetBytes(pg) });
                }
                entries = parents;
                flags = FlagParent | extraFlags;
            }
        }

        /// <summary>
        /// The size counts the 2-byte key length, the key, the data and the 4-byte tag.
        /// </summary>
        static int EntrySize(Entry e) { return 2 + e.Key.Length + e.Data.Length + 4; }

        // A page: 40-byte header, the values from offset 40, the tags (size, offset) backwards from the end.
        // Tag 0 is the root page header on a root page and the (empty) common key elsewhere.
        static int WritePage(State st, int pgno, int objid, int flags, List<Entry> entries, bool root, int prev, int next)
        {
            byte[] p = new byte[st.PageSize];
            var values = new List<byte[]>();
            // On a root page, value 0 holds four 32-bit integers (1, 0, 0, 0), 16 bytes in all. On
            // other pages value 0 is empty.
            values.Add(root ? BitConverter.GetBytes(1).Concat(BitConverter.GetBytes(0)).Concat(BitConverter.GetBytes(0)).Concat(BitConverter.GetBytes(0)).ToArray() : new byte[0]);
            foreach (var e in entries)
            {
                values.Add(BitConverter.GetBytes((ushort)e.Key.Length).Concat(e.Key).Concat(e.Data).ToArray());
            }
            int off = 0;
            for (int i = 0; i < values.Count; i++)
            {
                // Values are placed back to back after the header. Tag i sits at PageSize − 4(i+1)
                // and holds the value's size and its offset from the header's end.
                Buffer.BlockCopy(values[i], 0, p, st.HeaderSize + off, values[i].Length);
                int tag = st.PageSize - 4 * (i + 1);
                Put16(p, tag, values[i].Length);
                Put16(p, tag + 2, off);
                off += values[i].Length;
            }
            Put32(p, 4, pgno);
            Put32(p, 8, 1);
            Put32(p, 16, prev);
            Put32(p, 20, next);
            Put32(p, 24, objid);
            // Free space is the page minus its header, its values and its tags.
            Put16(p, 28, st.PageSize - st.HeaderSize - off - 4 * values.Count);
            Put16(p, 32, off);
            Put16(p, 34, values.Count);
            Put32(p, 36, flags);
            if (st.HeaderSize > 40) Put32(p, 64, pgno);
            // The checksum is computed last, over every 32-bit word from offset 4 to the page end,
            // so any field written after it would be left out.
            Put32(p, 0, (int)Xor(p, 4, st.PageSize));
            // Writing the same page number again replaces the earlier page.
            st.Pages[pgno] = p;
            return pgno;
        }

        static byte[] FileHeader(State st)
        {
            byte[] h = new byte[st.PageSize];
            Put32(h, 4, unchecked((int)Signature));
            Put32(h, 8, FormatVersion);
            Put32(h, 12, 0);
            Put32(h, 16, 1);
            Put32(h, 24, 0x4f626c65);
            Put32(h, 52, 3);
            // Objid allocation has finished by this point, so the next free objid is final.
            Put32(h, 212, st.NextObjid);
            Put32(h, 216, 6);
            Put32(h, 220, 1);
            Put32(h, 224, 7600);
            Put32(h, 232, FormatRevision);
            Put32(h, 236, st.PageSize);
            // The header uses the same checksum as the pages.
            Put32(h, 0, (int)Xor(h, 4, st.PageSize));
            return h;
        }

        static uint Xor(byte[] b, int from, int to)
        {
            uint x = Signature;
            // Stepping by 4 words needs (to − from) to be a multiple of 4, which holds for offset
            // 4 and a page size.
            for (int i = from; i < to; i += 4) x ^= BitConverter.ToUInt32(b, i);
            return x;
        }

        /// <summary>
        /// Big-endian order makes bytewise key order match numeric order; for example, 258 gives 00
        /// 00 01 02.
        /// </summary>
        static byte[] BE(int v) { return new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v }; }
        static void Put16(byte[] b, int at, int v) { b[at] = (byte)v; b[at + 1] = (byte)(v >> 8); }
        /// <summary>
        /// The bytes are stored in BitConverter's machine order, like the other BitConverter values
        /// in this writer.
        /// </summary>
        static void Put32(byte[] b, int at, int v) { Buffer.BlockCopy(BitConverter.GetBytes(v), 0, b, at, 4); }
    }
}
