// Part of the ManagedEsent stand-in: an .edb opened read-only with Debian's libesedb (libesedb.so.1, LGPL). A table's
// rows are read once into memory (long, multi-valued and compressed values are fetched from libesedb when retrieved).
// The catalog MSysObjects gives the code pages of text columns and the key columns (KeyFldIDs) of each index; when
// libesedb does not list it as a table, its table, column and index rows are made from libesedb's metadata.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Microsoft.Isam.Esent.Interop
{
    internal class EseDb : IDisposable
    {
        internal static readonly Encoding Latin1 = Encoding.GetEncoding(28591);
        internal readonly Dictionary<string, EseTable> Tables = new Dictionary<string, EseTable>(StringComparer.OrdinalIgnoreCase);
        private IntPtr file;

        internal EseDb(string path)
        {
            string name = File.Exists(path) ? path : path.Replace('\\', Path.DirectorySeparatorChar);
            Native.Check(Native.libesedb_file_initialize(ref file, out IntPtr e), e);
            try
            {
                Native.Check(Native.libesedb_file_open(file, Encoding.UTF8.GetBytes(name + "\0"), 1, out e), e);
                Native.Check(Native.libesedb_file_get_number_of_tables(file, out int count, out e), e);
                for (int i = 0; i < count; i++)
                {
                    IntPtr handle = IntPtr.Zero;
                    Native.Check(Native.libesedb_file_get_table(file, i, ref handle, out e), e);
                    EseTable table = new EseTable(this, handle);
                    Tables[table.Name] = table;
                }
                ReadCatalog();
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        internal IEnumerable<string> TableNames()
        {
            if (file == IntPtr.Zero)
            {
                throw new EsentErrorException("Invalid database id");
            }
            return Tables.Keys;
        }

        internal EseTable Table(string name)
        {
            TableNames();
            return Tables.TryGetValue(name ?? "", out EseTable table) ? table : throw new EsentErrorException("No such table or object");
        }

        internal T WithRecord<T>(IntPtr table, int row, Func<IntPtr, T> read)
        {
            lock (this)
            {
                TableNames();
                IntPtr record = IntPtr.Zero;
                Native.Check(Native.libesedb_table_get_record(table, row, ref record, out IntPtr e), e);
                try
                {
                    return read(record);
                }
                finally
                {
                    Native.libesedb_record_free(ref record, out e);
                }
            }
        }

        private void ReadCatalog()
        {
            if (!Tables.TryGetValue("MSysObjects", out EseTable catalog))
            {
                Tables["MSysObjects"] = catalog = MakeCatalog();
            }
            Func<string, uint> column = n => catalog.Columns.FirstOrDefault(c => c.Name == n)?.Columnid.Value ?? 0;
            uint objidColumn = column("ObjidTable"), typeColumn = column("Type"), idColumn = column("Id"), nameColumn = column("Name");
            uint cpColumn = column("PagesOrLocale"), keysColumn = column("KeyFldIDs");
            var codepages = new Dictionary<Tuple<long, long>, int>();
            var indexes = new List<Tuple<long, byte[], byte[]>>();
            for (int row = 0; row < catalog.Load().Count; row++)
            {
                long objid = EseTable.Number(catalog.Value(row, objidColumn), true), type = EseTable.Number(catalog.Value(row, typeColumn), true);
                if (type == 2)
                {
                    codepages[Tuple.Create(objid, EseTable.Number(catalog.Value(row, idColumn), true))] = (int)EseTable.Number(catalog.Value(row, cpColumn), true);
                }
                else if (type == 3)
                {
                    indexes.Add(Tuple.Create(objid, catalog.Value(row, nameColumn), catalog.Value(row, keysColumn)));
                }
            }
            codepages.TryGetValue(Tuple.Create((long)catalog.Objid, (long)nameColumn), out int nameCodepage);
            foreach (EseTable table in Tables.Values)
            {
                long[] objids = table.Template != null && Tables.TryGetValue(table.Template, out EseTable template) ? new long[] { template.Objid, table.Objid } : new long[] { table.Objid };
                foreach (ColumnInfo info in table.Columns)
                {
                    foreach (long objid in objids.Where(o => codepages.ContainsKey(Tuple.Create(o, (long)info.Columnid.Value))))
                    {
                        info.Cp = (JET_CP)codepages[Tuple.Create(objid, (long)info.Columnid.Value)];
                    }
                }
                foreach (var index in indexes.Where(x => objids.Contains(x.Item1) && x.Item2 != null))
                {
                    table.Indexes[EseTable.Encoding(nameCodepage).GetString(index.Item2).TrimEnd('\0')] = KeyColumns(index.Item3, table);
                }
                foreach (string index in table.IndexNames.Where(n => !table.Indexes.ContainsKey(n)))
                {
                    table.Indexes[index] = new int[0];
                }
            }
        }

        // KeyFldIDs: a 16-bit column id a key column (negative: descending) or, in the newer format, 4 bytes a key column
        // (flags with 0x02 descending, a reserved 0, the 16-bit column id). Gives column ids, negative when descending.
        private static int[] KeyColumns(byte[] keys, EseTable table)
        {
            if (keys == null)
            {
                return new int[0];
            }
            Func<int, bool> known = id => table.Columns.Any(c => c.Columnid.Value == id);
            int[] old = Enumerable.Range(0, keys.Length / 2).Select(i => (int)BitConverter.ToInt16(keys, 2 * i)).ToArray();
            if (!old.All(k => k != 0 && known(Math.Abs(k))) && keys.Length % 4 == 0 && Enumerable.Range(0, keys.Length / 4).All(i => keys[4 * i] < 8 && keys[4 * i + 1] == 0 && known(BitConverter.ToUInt16(keys, 4 * i + 2))))
            {
                return Enumerable.Range(0, keys.Length / 4).Select(i => BitConverter.ToUInt16(keys, 4 * i + 2) * ((keys[4 * i] & 2) != 0 ? -1 : 1)).ToArray();
            }
            return old;
        }

        // The catalog rows ESE keeps (ObjidTable, Type 1 table / 2 column / 3 index, Id, ColtypOrPgnoFDP, PagesOrLocale,
        // Name, KeyFldIDs), made from what libesedb gives; code pages and key columns are not known here.
        private EseTable MakeCatalog()
        {
            EseTable catalog = new EseTable(this, "MSysObjects");
            string[] names = { "ObjidTable", "Type", "Id", "ColtypOrPgnoFDP", "PagesOrLocale", "Name", "KeyFldIDs" };
            uint[] ids = { 1, 2, 3, 4, 7, 128, 132 };
            int[] types = { 4, 3, 4, 4, 4, 10, 9 };
            catalog.Columns.AddRange(Enumerable.Range(0, names.Length).Select(i => new ColumnInfo(names[i], ids[i], types[i]) { Cp = (JET_CP)(types[i] == 10 ? 1252 : 0) }));
            Func<uint, short, uint, int, int, string, Dictionary<uint, object>> row = (objid, type, id, coltyp, cp, name) => new Dictionary<uint, object>
            {
                { 1, BitConverter.GetBytes(objid) }, { 2, BitConverter.GetBytes(type) }, { 3, BitConverter.GetBytes(id) },
                { 4, BitConverter.GetBytes(coltyp) }, { 7, BitConverter.GetBytes(cp) }, { 128, Latin1.GetBytes(name) },
            };
            var rows = new List<Tuple<uint, short, uint, Dictionary<uint, object>>>();
            foreach (EseTable table in Tables.Values)
            {
                rows.Add(Tuple.Create(table.Objid, (short)1, table.Objid, row(table.Objid, 1, table.Objid, 0, 0, table.Name)));
                rows.AddRange(table.Columns.Select(c => Tuple.Create(table.Objid, (short)2, c.Columnid.Value, row(table.Objid, 2, c.Columnid.Value, (int)c.Coltyp, (int)c.Coltyp == 10 || (int)c.Coltyp == 12 ? 1200 : 0, c.Name))));
                rows.AddRange(table.IndexNames.Select((n, i) => Tuple.Create(table.Objid, (short)3, (uint)i + 1, row(table.Objid, 3, (uint)i + 1, 0, 0, n))));
            }
            catalog.Rows = rows.OrderBy(r => r.Item1).ThenBy(r => r.Item2).ThenBy(r => r.Item3).Select(r => r.Item4).ToList();
            return catalog;
        }

        public void Dispose()
        {
            lock (this)
            {
                if (file == IntPtr.Zero)
                {
                    return;
                }
                foreach (IntPtr handle in Tables.Values.Select(t => t.Handle).Where(h => h != IntPtr.Zero))
                {
                    IntPtr table = handle;
                    Native.libesedb_table_free(ref table, out IntPtr e);
                }
                Native.libesedb_file_close(file, out IntPtr error);
                Native.libesedb_file_free(ref file, out error);
            }
        }
    }

    internal class EseTable
    {
        internal readonly EseDb Db;
        internal readonly IntPtr Handle;
        internal readonly string Name, Template;
        internal uint Objid;
        internal readonly List<ColumnInfo> Columns = new List<ColumnInfo>();
        internal readonly List<string> IndexNames = new List<string>();
        internal readonly Dictionary<string, int[]> Indexes = new Dictionary<string, int[]>(StringComparer.OrdinalIgnoreCase);
        internal List<Dictionary<uint, object>> Rows;
        private readonly Dictionary<string, int[]> orders = new Dictionary<string, int[]>(StringComparer.OrdinalIgnoreCase);

        internal EseTable(EseDb db, string name)
        {
            Db = db;
            Name = name;
        }

        internal EseTable(EseDb db, IntPtr handle) : this(db, Native.Name(handle, Native.libesedb_table_get_utf8_name_size, Native.libesedb_table_get_utf8_name))
        {
            Handle = handle;
            Template = Native.Name(handle, Native.libesedb_table_get_utf8_template_name_size, Native.libesedb_table_get_utf8_template_name);
            Native.Check(Native.libesedb_table_get_identifier(handle, out Objid, out IntPtr e), e);
            Native.Check(Native.libesedb_table_get_number_of_columns(handle, out int count, 0, out e), e);
            for (int i = 0; i < count; i++)
            {
                IntPtr column = IntPtr.Zero;
                Native.Check(Native.libesedb_table_get_column(handle, i, ref column, 0, out e), e);
                Native.Check(Native.libesedb_column_get_identifier(column, out uint id, out e), e);
                Native.Check(Native.libesedb_column_get_type(column, out uint type, out e), e);
                Columns.Add(new ColumnInfo(Native.Name(column, Native.libesedb_column_get_utf8_name_size, Native.libesedb_column_get_utf8_name), id, (int)type));
                Native.libesedb_column_free(ref column, out e);
            }
            Native.Check(Native.libesedb_table_get_number_of_indexes(handle, out count, out e), e);
            for (int i = 0; i < count; i++)
            {
                IntPtr index = IntPtr.Zero;
                Native.Check(Native.libesedb_table_get_index(handle, i, ref index, out e), e);
                IndexNames.Add(Native.Name(index, Native.libesedb_index_get_utf8_name_size, Native.libesedb_index_get_utf8_name));
                Native.libesedb_index_free(ref index, out e);
            }
        }

        internal List<Dictionary<uint, object>> Load()
        {
            lock (Db)
            {
                if (Rows == null)
                {
                    Native.Check(Native.libesedb_table_get_number_of_records(Handle, out int count, out IntPtr e), e);
                    Rows = Enumerable.Range(0, count).Select(i => Db.WithRecord(Handle, i, ReadValues)).ToList();
                }
                return Rows;
            }
        }

        // Values by column id: the data, or for long, multi-valued and compressed values the value's number in the record.
        private static Dictionary<uint, object> ReadValues(IntPtr record)
        {
            var values = new Dictionary<uint, object>();
            Native.Check(Native.libesedb_record_get_number_of_values(record, out int count, out IntPtr e), e);
            for (int i = 0; i < count; i++)
            {
                Native.Check(Native.libesedb_record_get_column_identifier(record, i, out uint id, out e), e);
                Native.Check(Native.libesedb_record_get_value(record, i, out IntPtr data, out IntPtr size, out byte flags, out e), e);
                if ((flags & 0x0E) != 0)
                {
                    values[id] = i;
                }
                else if ((long)size > 0)
                {
                    byte[] bytes = new byte[(long)size];
                    Marshal.Copy(data, bytes, 0, bytes.Length);
                    values[id] = bytes;
                }
            }
            return values;
        }

        internal byte[] Value(int row, uint id)
        {
            if (!Load()[row].TryGetValue(id, out object value))
            {
                return null;
            }
            return value as byte[] ?? Db.WithRecord(Handle, row, record => Special(record, (int)value, Columns.First(c => c.Columnid.Value == id)));
        }

        // A long value comes back whole, a multi-valued column gives its first value (as ESENT does), and compressed
        // text is decompressed by libesedb (as UTF-8) and given back in the column's code page.
        private static byte[] Special(IntPtr record, int entry, ColumnInfo column)
        {
            Native.Check(Native.libesedb_record_get_value(record, entry, out IntPtr data, out IntPtr size, out byte flags, out IntPtr e), e);
            byte[] bytes;
            IntPtr handle = IntPtr.Zero;
            if ((flags & 8) != 0)
            {
                Native.Check(Native.libesedb_record_get_multi_value(record, entry, ref handle, out e), e);
                Native.Check(Native.libesedb_multi_value_get_value_data_size(handle, 0, out size, out e), e);
                bytes = new byte[(long)size];
                Native.Check(Native.libesedb_multi_value_get_value_data(handle, 0, bytes, size, out e), e);
                Native.libesedb_multi_value_free(ref handle, out e);
            }
            else if ((flags & 4) != 0)
            {
                if (Native.Check(Native.libesedb_record_get_long_value(record, entry, ref handle, out e), e) != 1)
                {
                    return null;
                }
                Native.Check(Native.libesedb_long_value_get_data_size(handle, out ulong length, out e), e);
                bytes = new byte[length];
                Native.Check(Native.libesedb_long_value_get_data(handle, bytes, (IntPtr)bytes.Length, out e), e);
                Native.libesedb_long_value_free(ref handle, out e);
            }
            else if ((int)column.Coltyp == 10 || (int)column.Coltyp == 12)
            {
                Native.Check(Native.libesedb_record_get_value_utf8_string_size(record, entry, out size, out e), e);
                bytes = new byte[(long)size];
                Native.Check(Native.libesedb_record_get_value_utf8_string(record, entry, bytes, size, out e), e);
                bytes = Encoding((int)column.Cp).GetBytes(System.Text.Encoding.UTF8.GetString(bytes).TrimEnd('\0'));
            }
            else
            {
                bytes = new byte[(long)size];
                Marshal.Copy(data, bytes, 0, bytes.Length);
            }
            return bytes.Length == 0 ? null : bytes;
        }

        // The rows in the order of an index ("" or null: the primary one, libesedb's record order), sorted by its key
        // columns from the catalog; keys gives those columns (negative: descending).
        internal int[] Order(string index, out int[] keys)
        {
            keys = new int[0];
            if (!string.IsNullOrEmpty(index) && !Indexes.TryGetValue(index, out keys))
            {
                throw new EsentErrorException("No such index");
            }
            int[] keyColumns = keys;
            lock (orders)
            {
                if (!orders.TryGetValue(index ?? "", out int[] order))
                {
                    ColumnInfo[] columns = KeyInfo(keyColumns);
                    byte[][][] values = Enumerable.Range(0, Load().Count).Select(r => columns.Select(c => Value(r, c.Columnid.Value)).ToArray()).ToArray();
                    order = orders[index ?? ""] = Enumerable.Range(0, values.Length).OrderBy(r => r, Comparer<int>.Create((a, b) => Compare(values[a], values[b], keyColumns, columns))).ToArray();
                }
                return order;
            }
        }

        internal int CompareKey(int row, int[] keys, List<byte[]> key)
        {
            ColumnInfo[] columns = KeyInfo(keys.Take(key.Count).ToArray());
            return Compare(columns.Select(c => Value(row, c.Columnid.Value)).ToArray(), key.ToArray(), keys, columns);
        }

        private ColumnInfo[] KeyInfo(int[] keys) => keys.Select(k => Columns.First(c => c.Columnid.Value == Math.Abs(k))).ToArray();

        private static int Compare(byte[][] a, byte[][] b, int[] keys, ColumnInfo[] columns)
        {
            for (int i = 0; i < columns.Length; i++)
            {
                int result = Compare(a[i], b[i], columns[i]) * (keys[i] < 0 ? -1 : 1);
                if (result != 0)
                {
                    return result;
                }
            }
            return 0;
        }

        // ESE key order: null first, numbers by value, text without case, the rest byte by byte.
        private static int Compare(byte[] a, byte[] b, ColumnInfo column)
        {
            if (a == null || b == null)
            {
                return (a == null ? 0 : 1) - (b == null ? 0 : 1);
            }
            switch ((int)column.Coltyp)
            {
                case 1: case 2: case 14: case 17:
                    return Number(a, false).CompareTo(Number(b, false));
                case 3: case 4: case 5: case 15:
                    return Number(a, true).CompareTo(Number(b, true));
                case 6: case 7: case 8:
                    return Real(a).CompareTo(Real(b));
                case 10: case 12:
                    return string.Compare(Encoding((int)column.Cp).GetString(a), Encoding((int)column.Cp).GetString(b), StringComparison.OrdinalIgnoreCase);
            }
            for (int i = 0; i < a.Length && i < b.Length; i++)
            {
                if (a[i] != b[i])
                {
                    return a[i].CompareTo(b[i]);
                }
            }
            return a.Length.CompareTo(b.Length);
        }

        internal static long Number(byte[] data, bool signed)
        {
            int length = Math.Min(data?.Length ?? 0, 8);
            long value = 0;
            for (int i = length - 1; i >= 0; i--)
            {
                value = (value << 8) | data[i];
            }
            return signed && length > 0 && length < 8 && (value >> (8 * length - 1) & 1) != 0 ? value - (1L << (8 * length)) : value;
        }

        private static double Real(byte[] data) => data.Length >= 8 ? BitConverter.ToDouble(data, 0) : data.Length >= 4 ? BitConverter.ToSingle(data, 0) : 0;

        /// <summary>
        /// Every code page but 1200 is read as Latin-1 here. For code page 1252 text, bytes 0x80 to
        /// 0x9F therefore give control characters, not the Windows-1252 letters ESENT stores.
        /// </summary>
        internal static Encoding Encoding(int codepage) => codepage == 1200 ? System.Text.Encoding.Unicode : EseDb.Latin1;
    }

    internal static class Native
    {
        private const string Lib = "libesedb.so.1";

        internal delegate int SizeOf(IntPtr handle, out IntPtr size, out IntPtr error);

        internal delegate int TextOf(IntPtr handle, byte[] text, IntPtr size, out IntPtr error);

        // A UTF-8 name (table, column, index, template) or null when there is none.
        internal static string Name(IntPtr handle, SizeOf sizeOf, TextOf textOf)
        {
            if (Check(sizeOf(handle, out IntPtr size, out IntPtr e), e) != 1 || (long)size == 0)
            {
                return null;
            }
            byte[] text = new byte[(long)size];
            Check(textOf(handle, text, size, out e), e);
            return System.Text.Encoding.UTF8.GetString(text).TrimEnd('\0');
        }

        // libesedb answers 1 (done), 0 (nothing there) or -1 (failed, with an error to describe and free).
        internal static int Check(int result, IntPtr error)
        {
            if (result != -1)
            {
                return result;
            }
            byte[] text = new byte[1024];
            libesedb_error_sprint(error, text, (IntPtr)text.Length);
            libesedb_error_free(ref error);
            int length = Array.IndexOf(text, (byte)0);
            throw new EsentErrorException(System.Text.Encoding.UTF8.GetString(text, 0, length < 0 ? text.Length : length).Trim());
        }

        [DllImport(Lib)] internal static extern int libesedb_error_sprint(IntPtr error, byte[] text, IntPtr size);
        [DllImport(Lib)] internal static extern void libesedb_error_free(ref IntPtr error);
        [DllImport(Lib)] internal static extern int libesedb_file_initialize(ref IntPtr file, out IntPtr error);
        [DllImport(Lib)] internal static extern int libesedb_file_open(IntPtr file, byte[] filename, int accessFlags, out IntPtr error);
        [DllImport(Lib)] internal static extern int libesedb_file_close(IntPtr file, out IntPtr error);
        [DllImport(Lib)] internal static extern int libesedb_file_free(ref IntPtr file, out IntPtr error);
        [DllImport(Lib)] internal static extern int libesedb_file_get_number_of_tables(IntPtr file, out int count, out IntPtr error);
        [DllImport(Lib)] internal static extern int libesedb_file_get_table(IntPtr file, int entry, ref IntPtr table, out IntPtr error);
        [DllImport(Lib)] internal static extern int libesedb_table_free(ref IntPtr table, out IntPtr error);
        [DllImport(Lib)] internal static extern int libesedb_table_get_identifier(IntPtr table, out uint identifier, out IntPtr error);
        [DllImport(Lib)] internal static extern int libesedb_table_get_utf8_name_size(IntPtr table, out IntPtr size, out IntPtr error);
        [DllImport(Lib)] internal static extern int libesedb_table_get_utf8_name(IntPtr table, byte[] text, IntPtr size, out IntPtr error);
        [DllImport(Lib)] internal static extern int libesedb_table_get_utf8_template_name_size(IntPtr table, out IntPtr size, out IntPtr error);
        [DllImport(Lib)] internal static extern int libesedb_table_get_utf8_template_name(IntPtr table, byte[] text, IntPtr size, out IntPtr error);
        [DllImport(Lib)] internal static extern int libesedb_table_get_number_of_columns(IntPtr table, out int count, byte flags, out IntPtr error);
        [DllImport(Lib)] internal static extern int libesedb_table_get_column(IntPtr table, int entry, ref IntPtr column, byte flags, out IntPtr error);
        [DllImport(Lib)] internal static extern int libesedb_table_get_number_of_indexes(IntPtr table, out int count, out IntPtr error);
        [DllImport(Lib)] internal static extern int libesedb_table_get_index(IntPtr table, int entry, ref IntPtr index, out IntPtr error);
        [DllImport(Lib)] internal static extern int libesedb_table_get_number_of_records(IntPtr table, out int count, out IntPtr error);
        [DllImport(Lib)] internal static extern int libesedb_table_get_record(IntPtr table, int entry, ref IntPtr record, out IntPtr error);
        [DllImport(Lib)] internal static extern int libesedb_column_free(ref IntPtr column, out IntPtr error);
        [DllImport(Lib)] internal static extern int libesedb_column_get_identifier(IntPtr column, out uint identifier, out IntPtr error);
        [DllImport(Lib)] internal static extern int libesedb_column_get_type(IntPtr column, out uint type, out IntPtr error);
        [DllImport(Lib)] internal static extern int libesedb_column_get_utf8_name_size(IntPtr column, out IntPtr size, out IntPtr error);
        [DllImport(Lib)] internal static extern int libesedb_column_get_utf8_name(IntPtr column, byte[] text, IntPtr size, out IntPtr error);
        [DllImport(Lib)] internal static extern int libesedb_index_free(ref IntPtr index, out IntPtr error);
        [DllImport(Lib)] internal static extern int libesedb_index_get_utf8_name_size(IntPtr index, out IntPtr size, out IntPtr error);
        [DllImport(Lib)] internal static extern int libesedb_index_get_utf8_name(IntPtr index, byte[] text, IntPtr size, out IntPtr error);
        [DllImport(Lib)] internal static extern int libesedb_record_free(ref IntPtr record, out IntPtr error);
        [DllImport(Lib)] internal static extern int libesedb_record_get_number_of_values(IntPtr record, out int count, out IntPtr error);
        [DllImport(Lib)] internal static extern int libesedb_record_get_column_identifier(IntPtr record, int entry, out uint identifier, out IntPtr error);
        [DllImport(Lib)] internal static extern int libesedb_record_get_value(IntPtr record, int entry, out IntPtr data, out IntPtr size, out byte flags, out IntPtr error);
        [DllImport(Lib)] internal static extern int libesedb_record_get_value_utf8_string_size(IntPtr record, int entry, out IntPtr size, out IntPtr error);
        [DllImport(Lib)] internal static extern int libesedb_record_get_value_utf8_string(IntPtr record, int entry, byte[] text, IntPtr size, out IntPtr error);
        [DllImport(Lib)] internal static extern int libesedb_record_get_long_value(IntPtr record, int entry, ref IntPtr longValue, out IntPtr error);
        [DllImport(Lib)] internal static extern int libesedb_long_value_free(ref IntPtr longValue, out IntPtr error);
        [DllImport(Lib)] internal static extern int libesedb_long_value_get_data_size(IntPtr longValue, out ulong size, out IntPtr error);
        [DllImport(Lib)] internal static extern int libesedb_long_value_get_data(IntPtr longValue, byte[] data, IntPtr size, out IntPtr error);
        [DllImport(Lib)] internal static extern int libesedb_record_get_multi_value(IntPtr record, int entry, ref IntPtr multiValue, out IntPtr error);
        [DllImport(Lib)] internal static extern int libesedb_multi_value_free(ref IntPtr multiValue, out IntPtr error);
        [DllImport(Lib)] internal static extern int libesedb_multi_value_get_value_data_size(IntPtr multiValue, int entry, out IntPtr size, out IntPtr error);
        [DllImport(Lib)] internal static extern int libesedb_multi_value_get_value_data(IntPtr multiValue, int entry, byte[] data, IntPtr size, out IntPtr error);
    }
}
