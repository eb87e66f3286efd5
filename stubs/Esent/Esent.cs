// Stand-in for ManagedEsent (Microsoft.Isam.Esent.Interop, Esent.Interop.dll): only the members ObleZo calls.
// Instead of Windows' esent.dll it reads the .edb read-only through Debian's libesedb (see EseFile.cs): a Table is
// a cursor over the table's rows in the order of its primary or current index; MakeKey/JetSeek search that order.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Microsoft.Isam.Esent.Interop
{
    public struct JET_INSTANCE { internal Instance Instance; }

    public struct JET_SESID { internal Instance Instance; }

    public struct JET_DBID { internal EseDb Db; }

    public struct JET_TABLEID { internal Table Table; }

    public struct JET_COLUMNID { internal uint Value; }

    /// <summary>
    /// Binary (9) and LongBinary (11) are absent here, unlike the real enum, so a column of either
    /// type gets an unnamed number as its Coltyp.
    /// </summary>
    public enum JET_coltyp { Bit = 1, UnsignedByte = 2, Short = 3, Long = 4, Currency = 5, IEEESingle = 6, IEEEDouble = 7, DateTime = 8, Text = 10, LongText = 12 }

    public enum JET_CP { Unicode = 1200 }

    public enum AttachDatabaseGrbit { ReadOnly = 1 }

    public enum OpenDatabaseGrbit { None = 0, ReadOnly = 1 }

    public enum CloseDatabaseGrbit { None = 0 }

    public enum OpenTableGrbit { ReadOnly = 4 }

    public enum SetTableSequentialGrbit { None = 0 }

    public enum ResetTableSequentialGrbit { None = 0 }

    public enum MakeKeyGrbit { NewKey = 1 }

    public enum SeekGrbit { SeekEQ = 1, SeekGE = 8 }

    public class EsentErrorException : Exception
    {
        public EsentErrorException(string message) : base(message) { }
    }

    public static class SystemParameters
    {
        /// <summary>
        /// Here the value is only stored, while in ManagedEsent setting it sets the engine's global
        /// database page size.
        /// </summary>
        public static int DatabasePageSize { get; set; }
    }

    public class InstanceParameters
    {
        public bool Recovery { get; set; }
        public string LogFileDirectory { get; set; }
        public string TempDirectory { get; set; }
        public bool EnableIndexChecking { get; set; }
    }

    public class Instance : IDisposable
    {
        internal readonly Dictionary<string, EseDb> Databases = new Dictionary<string, EseDb>();

        /// <summary>
        /// The name is ignored and Init does nothing, where ManagedEsent creates and initializes an
        /// engine instance; the Parameters are stored but change nothing.
        /// </summary>
        public Instance(string name) { }

        public InstanceParameters Parameters { get; } = new InstanceParameters();

        public void Init() { }

        public void Dispose() => Api.JetTerm(this);

        public static implicit operator JET_INSTANCE(Instance instance) => new JET_INSTANCE { Instance = instance };
    }

    public class Session : IDisposable
    {
        private readonly Instance instance;

        public Session(Instance instance) { this.instance = instance; }

        public JET_SESID JetSesid => new JET_SESID { Instance = instance };

        /// <summary>
        /// Ends nothing, unlike ManagedEsent, whose Dispose ends the engine session.
        /// </summary>
        public void Dispose() { }

        public static implicit operator JET_SESID(Session session) => session.JetSesid;
    }

    public class ColumnInfo
    {
        internal ColumnInfo(string name, uint columnid, int coltyp)
        {
            Name = name;
            Columnid = new JET_COLUMNID { Value = columnid };
            Coltyp = (JET_coltyp)coltyp;
        }

        public string Name { get; }
        public JET_COLUMNID Columnid { get; }
        public JET_coltyp Coltyp { get; }
        public JET_CP Cp { get; internal set; }
    }

    public class Table : IDisposable
    {
        internal readonly EseTable Def;
        internal int[] Order;
        internal int[] KeyColumns;
        internal List<byte[]> Key;
        internal int Pos = -1;

        /// <summary>
        /// The grbit is ignored, since nothing here can write, while ManagedEsent opens the table
        /// as the flags ask.
        /// </summary>
        public Table(JET_SESID sesid, JET_DBID dbid, string name, OpenTableGrbit grbit)
        {
            Def = dbid.Db.Table(name);
            Order = Def.Order(null, out KeyColumns);
        }

        internal int Row => Pos >= 0 && Pos < Order.Length ? Order[Pos] : throw new EsentErrorException("Currency not on a record");

        public void Dispose() { }

        public static implicit operator JET_TABLEID(Table table) => new JET_TABLEID { Table = table };
    }

    public static class Api
    {
        public static void JetAttachDatabase(JET_SESID sesid, string database, AttachDatabaseGrbit grbit)
        {
            if (!sesid.Instance.Databases.ContainsKey(database))
            {
                sesid.Instance.Databases[database] = new EseDb(database);
            }
        }

        public static void JetOpenDatabase(JET_SESID sesid, string database, string connect, out JET_DBID dbid, OpenDatabaseGrbit grbit)
        {
            dbid = new JET_DBID { Db = sesid.Instance.Databases.TryGetValue(database, out EseDb db) ? db : throw new EsentErrorException("No such database") };
        }

        /// <summary>
        /// Closes nothing; the database stays open until JetTerm, unlike ESENT, which closes it
        /// here.
        /// </summary>
        public static void JetCloseDatabase(JET_SESID sesid, JET_DBID dbid, CloseDatabaseGrbit grbit) { }

        public static void JetTerm(JET_INSTANCE instance)
        {
            foreach (EseDb db in instance.Instance.Databases.Values)
            {
                db.Dispose();
            }
            instance.Instance.Databases.Clear();
        }

        // Like ESENT's table list: user tables only (no MSys* system tables), in name order.
        public static IEnumerable<string> GetTableNames(JET_SESID sesid, JET_DBID dbid) =>
            dbid.Db.TableNames().Where(n => !n.StartsWith("MSys", StringComparison.OrdinalIgnoreCase)).OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToList();

        public static IEnumerable<ColumnInfo> GetTableColumns(JET_SESID sesid, JET_DBID dbid, string tablename) => dbid.Db.Table(tablename).Columns;

        public static void JetSetTableSequential(JET_SESID sesid, JET_TABLEID tableid, SetTableSequentialGrbit grbit) { }

        public static void JetResetTableSequential(JET_SESID sesid, JET_TABLEID tableid, ResetTableSequentialGrbit grbit) { }

        public static void MoveBeforeFirst(JET_SESID sesid, JET_TABLEID tableid) => tableid.Table.Pos = -1;

        public static bool TryMoveNext(JET_SESID sesid, JET_TABLEID tableid)
        {
            Table table = tableid.Table;
            table.Pos = Math.Min(table.Pos + 1, table.Order.Length);
            return table.Pos < table.Order.Length;
        }

        // Selects the index (null or "" is the primary one) and moves to its first record.
        public static void JetSetCurrentIndex(JET_SESID sesid, JET_TABLEID tableid, string index)
        {
            Table table = tableid.Table;
            table.Order = table.Def.Order(index, out table.KeyColumns);
            table.Key = null;
            table.Pos = 0;
        }

        public static void MakeKey(JET_SESID sesid, JET_TABLEID tableid, byte[] data, MakeKeyGrbit grbit)
        {
            Table table = tableid.Table;
            if (table.Key == null || (grbit & MakeKeyGrbit.NewKey) != 0)
            {
                table.Key = new List<byte[]>();
            }
            table.Key.Add(data);
        }

        public static void MakeKey(JET_SESID sesid, JET_TABLEID tableid, int data, MakeKeyGrbit grbit) => MakeKey(sesid, tableid, BitConverter.GetBytes(data), grbit);

        public static void MakeKey(JET_SESID sesid, JET_TABLEID tableid, string data, Encoding encoding, MakeKeyGrbit grbit) => MakeKey(sesid, tableid, encoding.GetBytes(data), grbit);

        // SeekGE: the first record whose key (its leading columns as far as the key goes) is >= the key; SeekEQ: equal.
        public static void JetSeek(JET_SESID sesid, JET_TABLEID tableid, SeekGrbit grbit)
        {
            Table table = tableid.Table;
            if (table.Key == null)
            {
                throw new EsentErrorException("No call to JetMakeKey");
            }
            int lo = 0, hi = table.Order.Length;
            while (lo < hi)
            {
                int mid = (lo + hi) / 2;
                if (table.Def.CompareKey(table.Order[mid], table.KeyColumns, table.Key) < 0) lo = mid + 1; else hi = mid;
            }
            if (table.KeyColumns.Length == 0 || lo == table.Order.Length || (grbit == SeekGrbit.SeekEQ && table.Def.CompareKey(table.Order[lo], table.KeyColumns, table.Key) != 0))
            {
                // Throws the base EsentErrorException, where ManagedEsent throws its subclass
                // EsentRecordNotFoundException, so a catch of that subclass misses it here.
                throw new EsentErrorException("The key was not found");
            }
            table.Pos = lo;
        }

        public static byte[] RetrieveColumn(JET_SESID sesid, JET_TABLEID tableid, JET_COLUMNID columnid) => (byte[])tableid.Table.Def.Value(tableid.Table.Row, columnid.Value)?.Clone();

        public static string RetrieveColumnAsString(JET_SESID sesid, JET_TABLEID tableid, JET_COLUMNID columnid, Encoding encoding)
        {
            byte[] data = RetrieveColumn(sesid, tableid, columnid);
            return data == null ? null : encoding.GetString(data);
        }

        public static bool? RetrieveColumnAsBoolean(JET_SESID sesid, JET_TABLEID tableid, JET_COLUMNID columnid) => As(tableid, columnid, 1, d => d[0] != 0);

        public static byte? RetrieveColumnAsByte(JET_SESID sesid, JET_TABLEID tableid, JET_COLUMNID columnid) => As(tableid, columnid, 1, d => d[0]);

        public static short? RetrieveColumnAsInt16(JET_SESID sesid, JET_TABLEID tableid, JET_COLUMNID columnid) => As(tableid, columnid, 2, d => BitConverter.ToInt16(d, 0));

        public static ushort? RetrieveColumnAsUInt16(JET_SESID sesid, JET_TABLEID tableid, JET_COLUMNID columnid) => As(tableid, columnid, 2, d => BitConverter.ToUInt16(d, 0));

        public static int? RetrieveColumnAsInt32(JET_SESID sesid, JET_TABLEID tableid, JET_COLUMNID columnid) => As(tableid, columnid, 4, d => BitConverter.ToInt32(d, 0));

        public static uint? RetrieveColumnAsUInt32(JET_SESID sesid, JET_TABLEID tableid, JET_COLUMNID columnid) => As(tableid, columnid, 4, d => BitConverter.ToUInt32(d, 0));

        public static long? RetrieveColumnAsInt64(JET_SESID sesid, JET_TABLEID tableid, JET_COLUMNID columnid) => As(tableid, columnid, 8, d => BitConverter.ToInt64(d, 0));

        public static float? RetrieveColumnAsFloat(JET_SESID sesid, JET_TABLEID tableid, JET_COLUMNID columnid) => As(tableid, columnid, 4, d => BitConverter.ToSingle(d, 0));

        public static double? RetrieveColumnAsDouble(JET_SESID sesid, JET_TABLEID tableid, JET_COLUMNID columnid) => As(tableid, columnid, 8, d => BitConverter.ToDouble(d, 0));

        public static Guid? RetrieveColumnAsGuid(JET_SESID sesid, JET_TABLEID tableid, JET_COLUMNID columnid) => As(tableid, columnid, 16, d => new Guid(d.Take(16).ToArray()));

        // DateTime columns hold OLE automation dates; out-of-range values give DateTime.MinValue, as in ManagedEsent.
        public static DateTime? RetrieveColumnAsDateTime(JET_SESID sesid, JET_TABLEID tableid, JET_COLUMNID columnid) => As(tableid, columnid, 8, d => ToDateTime(BitConverter.ToDouble(d, 0)));

        private static DateTime ToDateTime(double value)
        {
            try
            {
                return DateTime.FromOADate(value);
            }
            catch (ArgumentException)
            {
                return DateTime.MinValue;
            }
        }

        private static T? As<T>(JET_TABLEID tableid, JET_COLUMNID columnid, int size, Func<byte[], T> convert) where T : struct
        {
            byte[] data = RetrieveColumn(default(JET_SESID), tableid, columnid);
            if (data == null)
            {
                return null;
            }
            if (data.Length < size)
            {
                Array.Resize(ref data, size);
            }
            return convert(data);
        }
    }
}

namespace Microsoft.Isam.Esent.Interop.Vista
{
    public static class VistaColtyp
    {
        public const JET_coltyp UnsignedLong = (JET_coltyp)14;
        public const JET_coltyp LongLong = (JET_coltyp)15;
        public const JET_coltyp GUID = (JET_coltyp)16;
        public const JET_coltyp UnsignedShort = (JET_coltyp)17;
    }
}
