// Part of the Outlook Redemption stand-in: writes (and reopens) Unicode PST files as [MS-PST] lays them out,
// the node and block B-trees, data blocks, XBLOCKs and subnode blocks (NDB) and the heap-on-node, B-tree-on-heap,
// property and table contexts (LTP), enough for libpff (pffinfo, pffexport) and this program's own reader.
// Message nodes are written once at the end of the file; folder nodes and the B-tree pages are rewritten where their
// bytes changed, in turn into one of two places, and the header comes last: every Save leaves a complete file and a
// process killed during a Save leaves the file as the Save before made it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Redemption
{
    // A node: its data blocks (8176 bytes at most each) and its subnodes.
    internal sealed class PstNode
    {
        internal uint Nid;
        internal List<byte[]> Data = new List<byte[]>();
        internal readonly List<PstNode> Subs = new List<PstNode>();

        // A value too large for the heap goes into a subnode of its own; the NID is returned.
        internal uint Sub(List<byte[]> data, uint nid = 0)
        {
            Subs.Add(new PstNode { Nid = nid != 0 ? nid : (uint)(Subs.Count + 2) << 5 | 0x1F, Data = data });
            return Subs[Subs.Count - 1].Nid;
        }

        internal static List<byte[]> Split(byte[] v, int n = 8176)
        {
            var r = new List<byte[]>();
            for (int i = 0; i < v.Length; i += n)
            {
                r.Add(new byte[Math.Min(n, v.Length - i)]);
                Buffer.BlockCopy(v, i, r[r.Count - 1], 0, r[r.Count - 1].Length);
            }
            return r;
        }
    }

    internal static class Ltp
    {
        internal static void Pk(byte[] b, int o, ulong v, int n) { for (int i = 0; i < n; i++) b[o + i] = (byte)(v >> 8 * i); }
        internal static ulong Rd(byte[] b, int o, int n) { ulong v = 0; for (int i = n - 1; i >= 0; i--) v = v << 8 | b[o + i]; return v; }
        internal static byte[] Bytes(Action<BinaryWriter> f) { var m = new MemoryStream(); f(new BinaryWriter(m)); return m.ToArray(); }

        // Size of a fixed-size property type (0: variable size, kept in the heap or a subnode).
        internal static int Size(ushort t) => t == 0x0B ? 1 : t == 0x02 ? 2 : t == 0x03 || t == 0x04 || t == 0x0A ? 4
            : t == 0x05 || t == 0x06 || t == 0x07 || t == 0x14 || t == 0x40 ? 8 : 0;

        internal static byte[] Enc(ushort t, object v) =>
            t == 0x1F ? Encoding.Unicode.GetBytes((string)v) : t == 0x40 ? BitConverter.GetBytes(((DateTime)v).ToFileTimeUtc())
            : t == 0x0B ? new[] { (byte)((bool)v ? 1 : 0) } : t == 0x02 ? BitConverter.GetBytes(Convert.ToInt16(v))
            : t == 0x03 ? BitConverter.GetBytes(Convert.ToInt32(v)) : t == 0x05 ? BitConverter.GetBytes(Convert.ToDouble(v))
            : t == 0x14 ? BitConverter.GetBytes(Convert.ToInt64(v)) : t == 0x1102 && v is IList<byte[]> mv ? Bytes(w =>
            {
                w.Write(mv.Count);
                for (int i = 0, o = 4 + 4 * mv.Count; i < mv.Count; o += mv[i++].Length) w.Write(o);
                foreach (var x in mv) w.Write(x);
            }) : (byte[])v;

        internal static object Dec(ushort t, byte[] b) =>
            t == 0x1F ? Encoding.Unicode.GetString(b) : t == 0x40 ? DateTime.FromFileTimeUtc((long)Rd(b, 0, 8)) : t == 0x0B ? b[0] != 0
            : t == 0x02 ? (short)Rd(b, 0, 2) : t == 0x03 ? (int)Rd(b, 0, 4) : t == 0x05 ? BitConverter.ToDouble(b, 0)
            : t == 0x14 ? (long)Rd(b, 0, 8) : (object)b;

        // Heap-on-node: allocations packed into blocks, each block ending with its page map.
        sealed class Heap
        {
            readonly List<List<byte[]>> blocks = new List<List<byte[]>>();
            readonly List<int> used = new List<int>();
            readonly byte sig;
            internal Heap(byte clientSig) { sig = clientSig; NewBlock(); }
            static int Hdr(int i) => i == 0 ? 12 : i >= 8 && (i - 8) % 128 == 0 ? 66 : 2;
            void NewBlock() { blocks.Add(new List<byte[]>()); used.Add(Hdr(blocks.Count - 1)); }

            internal uint Alloc(byte[] v)
            {
                int b = blocks.Count - 1;
                if (((used[b] + v.Length + 1) & ~1) + 4 + (blocks[b].Count + 2) * 2 > 8176) { NewBlock(); b++; }
                blocks[b].Add(v);
                used[b] += v.Length;
                return (uint)(b << 16 | blocks[b].Count << 5);
            }

            internal List<byte[]> Build(uint userRoot) => blocks.Select((al, b) =>
            {
                var offs = new List<int> { Hdr(b) };
                foreach (var a in al) offs.Add(offs[offs.Count - 1] + a.Length);
                int pm = (offs[offs.Count - 1] + 1) & ~1;
                var d = new byte[pm + 4 + offs.Count * 2];
                for (int i = 0; i < al.Count; i++) Buffer.BlockCopy(al[i], 0, d, offs[i], al[i].Length);
                Pk(d, 0, (ulong)pm, 2);
                Pk(d, pm, (ulong)al.Count, 2);
                for (int i = 0; i < offs.Count; i++) Pk(d, pm + 4 + 2 * i, (ulong)offs[i], 2);
                // The fill levels that [MS-PST] keeps in bytes 8 to 11 of this header are left 0
                // and are not computed from the blocks; the bitmap headers of blocks 8, 136 and so
                // on likewise get only their page-map offset.
                if (b == 0) { d[2] = 0xEC; d[3] = sig; Pk(d, 4, userRoot, 4); }
                return d;
            }).ToList();
        }

        static byte[] Bth(int key, int ent, uint root, int levels) => new byte[] { 0xB5, (byte)key, (byte)ent, (byte)levels,
            (byte)root, (byte)(root >> 8), (byte)(root >> 16), (byte)(root >> 24) };

        static uint Ref(Heap h, PstNode n, byte[] v) => v.Length == 0 ? 0 : v.Length <= 3580 ? h.Alloc(v) : n.Sub(PstNode.Split(v));

        // Property context: a BTH of (id, type, value or HNID) records, sorted by property id.
        internal static PstNode PC(uint nid, IDictionary<uint, object> props)
        {
            var n = new PstNode { Nid = nid };
            var h = new Heap(0xBC);
            var recs = Bytes(w =>
            {
                foreach (var p in props.OrderBy(p => p.Key >> 16))
                {
                    ushort t = (ushort)p.Key;
                    byte[] v = Enc(t, p.Value);
                    w.Write(p.Key >> 16 | (uint)t << 16);
                    w.Write(Size(t) > 0 && Size(t) <= 4 ? (uint)Rd(v, 0, v.Length) : Ref(h, n, v));
                }
            });
            n.Data = h.Build(h.Alloc(Bth(2, 6, recs.Length > 0 ? h.Alloc(recs) : 0, 0)));
            return n;
        }

        // Table context: tags[0] and tags[1] are PidTagLtpRowId and PidTagLtpRowVer; each row is its id and values.
        internal static PstNode TC(uint nid, uint[] tags, IList<KeyValuePair<uint, IDictionary<uint, object>>> rows)
        {
            var n = new PstNode { Nid = nid };
            var h = new Heap(0x7C);
            int c = tags.Length, pos = 8;
            var ib = new int[c];
            var rgib = new int[4];
            ib[1] = 4;
            int[] sizes = { 8, 4, 2, 1 };
            for (int g = 0; g < 4; g++)
            {
                for (int i = 2; i < c; i++) if ((Size((ushort)tags[i]) == 0 ? 4 : Size((ushort)tags[i])) == sizes[g]) { ib[i] = pos; pos += sizes[g]; }
                if (g > 0) rgib[g - 1] = pos;
            }
            int rowSize = rgib[3] = pos + (c + 7) / 8;
            var info = new byte[22 + 8 * c];
            uint hInfo = h.Alloc(info);
            var bth = new byte[8];
            uint hBth = h.Alloc(bth);
            var m = new byte[rows.Count * rowSize];
            var leaves = new List<KeyValuePair<uint, uint>>();
            for (int r = 0; r < rows.Count; r++)
            {
                int at = r * rowSize;
                for (int i = 0; i < c; i++)
                {
                    ushort t = (ushort)tags[i];
                    object v = i < 2 ? rows[r].Key : rows[r].Value.TryGetValue(tags[i], out var o) ? o : null;
                    if (v == null) continue;
                    byte[] e = v as byte[] ?? Enc(t, v);
                    int sz = Size(t);
                    Pk(m, at + ib[i], sz > 0 ? Rd(e, 0, sz) : Ref(h, n, e), sz > 0 ? sz : 4);
                    m[at + pos + i / 8] |= (byte)(0x80 >> i % 8);
                }
                if (r % 447 == 446 || r == rows.Count - 1)
                {
                    var keys = new byte[(r % 447 + 1) * 8];
                    for (int k = 0; k < keys.Length / 8; k++) { Pk(keys, 8 * k, rows[r - r % 447 + k].Key, 4); Pk(keys, 8 * k + 4, (ulong)(r - r % 447 + k), 4); }
                    leaves.Add(new KeyValuePair<uint, uint>(rows[r - r % 447].Key, h.Alloc(keys)));
                }
            }
            uint root = leaves.Count == 0 ? 0 : leaves.Count == 1 ? leaves[0].Value
                : h.Alloc(Bytes(w => { foreach (var l in leaves) { w.Write(l.Key); w.Write(l.Value); } }));
            Buffer.BlockCopy(Bth(4, 4, root, leaves.Count > 1 ? 1 : 0), 0, bth, 0, 8);
            int perBlock = 8176 / rowSize * rowSize;
            uint rowsRef = m.Length == 0 ? 0 : m.Length <= 3580 ? h.Alloc(m) : n.Sub(PstNode.Split(m, perBlock), 0x3F);
            info[0] = 0x7C;
            info[1] = (byte)c;
            for (int i = 0; i < 4; i++) Pk(info, 2 + 2 * i, (ulong)rgib[i], 2);
            Pk(info, 10, hBth, 4);
            Pk(info, 14, rowsRef, 4);
            var cols = Enumerable.Range(0, c).OrderBy(i => tags[i]).ToList();
            for (int k = 0; k < c; k++)
            {
                int i = cols[k], sz = Size((ushort)tags[i]);
                Pk(info, 22 + 8 * k, tags[i], 4);
                Pk(info, 26 + 8 * k, (ulong)ib[i], 2);
                info[28 + 8 * k] = (byte)(sz == 0 ? 4 : sz);
                info[29 + 8 * k] = (byte)i;
            }
            n.Data = h.Build(hInfo);
            return n;
        }
    }

    // The NDB layer: blocks, nodes, the two B-trees, allocation maps and the header.
    internal sealed class PstFile
    {
        const long AMap0 = 0x4400, ARange = 0x3E000;
        static readonly uint[] Crcs = Enumerable.Range(0, 256).Select(i =>
        { uint c = (uint)i; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ c >> 1 : c >> 1; return c; }).ToArray();

        readonly string path;
        FileStream fs;
        long eof = AMap0 + 0x400, mapped = AMap0;
        ulong nextB = 4, nextP = 4;
        uint nextNid = 0x400, unique;
        readonly SortedDictionary<ulong, KeyValuePair<long, int>> bbt = new SortedDictionary<ulong, KeyValuePair<long, int>>();
        internal readonly SortedDictionary<uint, Tuple<ulong, ulong, uint>> Nbt = new SortedDictionary<uint, Tuple<ulong, ulong, uint>>();
        readonly Dictionary<string, Slot> slots = new Dictionary<string, Slot>();

        // A rewritable block or page has two places used in turn, so that what the header on disk refers to is
        // never overwritten before the new header is written; unchanged bytes are not written again.
        sealed class Slot
        {
            internal ulong Bid;
            internal long[] Ib = { -1, -1 };
            internal int Cur = -1;
            internal byte[] Last;
        }

        PstFile(string p) { path = p; }

        internal static uint Crc(byte[] b, int o, int n) { uint c = 0; for (int i = o; i < o + n; i++) c = Crcs[(c ^ b[i]) & 0xFF] ^ c >> 8; return c; }
        static ushort Sig(long ib, ulong bid) { ulong x = (ulong)ib ^ bid; return (ushort)(x >> 16 ^ x); }

        // The file is open only while a batch of writes or reads runs, so nothing holds it between calls.
        internal void Batch(Action a)
        {
            using (fs = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete)) a();
            fs = null;
        }

        internal static PstFile Create(string path)
        {
            var f = new PstFile(path);
            f.Batch(() => f.fs.SetLength(0));
            return f;
        }

        internal uint NewNid(uint type) => nextNid++ << 5 | type;

        // Space at the end of the file, past the allocation map pages that start each 253952-byte range.
        long Alloc(int size, int align)
        {
            for (;;)
            {
                long p = (eof + align - 1) / align * align, a = AMap0 + (p - AMap0) / ARange * ARange;
                long res = a + ((a - AMap0) / ARange % 8 == 0 ? 0x400 : 0x200);
                if (p < res) eof = res;
                else if (p + size > a + ARange) eof = a + ARange;
                else { eof = p + size; return p; }
            }
        }

        // The place to write b to, or -1 when its first n bytes are those last written for the slot.
        long Place(Slot s, byte[] b, int n, int size, int align)
        {
            int i = 0;
            while (s.Cur >= 0 && s.Last.Length == b.Length && i < n && s.Last[i] == b[i]) i++;
            if (s.Cur >= 0 && i == n) return -1;
            s.Cur = s.Cur < 0 ? 0 : 1 - s.Cur;
            if (s.Ib[s.Cur] < 0) s.Ib[s.Cur] = Alloc(size, align);
            s.Last = b;
            return s.Ib[s.Cur];
        }

        void Write(long ib, byte[] b)
        {
            fs.Position = ib;
            fs.Write(b, 0, b.Length);
        }

        // A block; a key names a rewritable block (of a folder node) that keeps its id.
        ulong Put(byte[] d, bool internalBlock, string key)
        {
            var b = new byte[(d.Length + 79) / 64 * 64];
            Buffer.BlockCopy(d, 0, b, 0, d.Length);
            if (key == null || !slots.TryGetValue(key, out var s))
            {
                s = new Slot { Bid = nextB | (internalBlock ? 2UL : 0) };
                nextB += 4;
                if (key != null) slots[key] = s;
            }
            long ib = key == null ? Alloc(b.Length, 64) : Place(s, b, b.Length - 16, 8192, 64);
            bbt[s.Bid] = new KeyValuePair<long, int>(ib < 0 ? s.Ib[s.Cur] : ib, d.Length);
            if (ib < 0) return s.Bid;
            int t = b.Length - 16;
            Pk(b, t, (ulong)d.Length, 2);
            Pk(b, t + 2, Sig(ib, s.Bid), 2);
            Pk(b, t + 4, Crc(d, 0, d.Length), 4);
            Pk(b, t + 8, s.Bid, 8);
            Write(ib, b);
            return s.Bid;
        }

        static void Pk(byte[] b, int o, ulong v, int n) => Ltp.Pk(b, o, v, n);
        static ulong Rd(byte[] b, int o, int n) => Ltp.Rd(b, o, n);
        static string K(string key, string s) => key == null ? null : key + s;

        static byte[] X(int level, IList<ulong> bids, long total) =>
            Ltp.Bytes(w => { w.Write((byte)1); w.Write((byte)level); w.Write((ushort)bids.Count); w.Write((uint)total); foreach (var b in bids) w.Write(b); });

        ulong Data(List<byte[]> blocks, string key)
        {
            var bids = blocks.Select((b, i) => Put(b, false, K(key, "." + i))).ToList();
            if (bids.Count == 1) return bids[0];
            if (bids.Count <= 1021) return Put(X(1, bids, blocks.Sum(b => (long)b.Length)), true, K(key, ".x"));
            var xs = new List<ulong>();
            for (int i = 0; i < bids.Count; i += 1021)
                xs.Add(Put(X(1, bids.Skip(i).Take(1021).ToList(), blocks.Skip(i).Take(1021).Sum(b => (long)b.Length)), true, K(key, ".x" + i)));
            return Put(X(2, xs, blocks.Sum(b => (long)b.Length)), true, K(key, ".xx"));
        }

        // Writes a node and its subnodes (SLBLOCKs, under an SIBLOCK past 340 entries); returns (bidData, bidSub).
        Tuple<ulong, ulong> Node(PstNode n, string key)
        {
            ulong d = Data(n.Data, key), s = 0;
            if (n.Subs.Count > 0)
            {
                var e = n.Subs.OrderBy(x => x.Nid).Select(x => Tuple.Create(x.Nid, Node(x, K(key, "/" + x.Nid)))).ToList();
                var sl = new List<KeyValuePair<uint, ulong>>();
                for (int i = 0; i < e.Count; i += 340)
                    sl.Add(new KeyValuePair<uint, ulong>(e[i].Item1, Put(Ltp.Bytes(w =>
                    {
                        var part = e.Skip(i).Take(340).ToList();
                        w.Write((ushort)2); w.Write((ushort)part.Count); w.Write(0);
                        foreach (var x in part) { w.Write((ulong)x.Item1); w.Write(x.Item2.Item1); w.Write(x.Item2.Item2); }
                    }), true, K(key, ".s" + i))));
                s = sl.Count == 1 ? sl[0].Value : Put(Ltp.Bytes(w =>
                {
                    w.Write((ushort)(2 | 1 << 8)); w.Write((ushort)sl.Count); w.Write(0);
                    foreach (var x in sl) { w.Write((ulong)x.Key); w.Write(x.Value); }
                }), true, K(key, ".si"));
            }
            return Tuple.Create(d, s);
        }

        // Mutable nodes (folders and their tables) keep their slots; message nodes are written once.
        internal void Set(PstNode n, uint parent, bool mutable)
        {
            var r = Node(n, mutable ? "N" + n.Nid : null);
            Nbt[n.Nid] = Tuple.Create(r.Item1, r.Item2, parent);
        }

        // One B-tree (0x81 node, 0x80 block) from its sorted leaf entries; returns the root page's (bid, ib).
        KeyValuePair<ulong, long> Tree(byte type, int count, int size, Func<int, ulong> keyOf, Action<byte[], int, int> leaf)
        {
            var keys = Enumerable.Range(0, count).Select(keyOf).ToList();
            List<KeyValuePair<ulong, long>> pages = null;
            for (int level = 0; ; level++)
            {
                int max = 488 / (level == 0 ? size : 24), n = level == 0 ? count : pages.Count;
                var up = new List<KeyValuePair<ulong, long>>();
                var upKeys = new List<ulong>();
                for (int p = 0; p * max < n || p == 0; p++)
                {
                    string key = "T" + type + "." + level + "." + p;
                    if (!slots.TryGetValue(key, out var s)) { slots[key] = s = new Slot { Bid = nextP }; nextP += 4; }
                    var b = new byte[512];
                    int c = Math.Min(max, n - p * max);
                    for (int j = 0; j < c; j++)
                    {
                        int i = p * max + j;
                        if (level == 0) leaf(b, j * size, i);
                        else { Pk(b, j * 24, keys[i], 8); Pk(b, j * 24 + 8, pages[i].Key, 8); Pk(b, j * 24 + 16, (ulong)pages[i].Value, 8); }
                    }
                    b[488] = (byte)c; b[489] = (byte)max; b[490] = (byte)(level == 0 ? size : 24); b[491] = (byte)level;
                    b[496] = b[497] = type;
                    long ib = Place(s, b, 498, 512, 512);
                    if (ib >= 0)
                    {
                        Pk(b, 498, Sig(ib, s.Bid), 2);
                        Pk(b, 500, Crc(b, 0, 496), 4);
                        Pk(b, 504, s.Bid, 8);
                        Write(ib, b);
                    }
                    up.Add(new KeyValuePair<ulong, long>(s.Bid, s.Ib[s.Cur]));
                    upKeys.Add(c > 0 ? keys[p * max] : 0);
                }
                if (up.Count == 1) return up[0];
                pages = up;
                keys = upKeys;
            }
        }

        // Writes both B-trees, the allocation maps past the last mapped range, and the header.
        internal void Flush()
        {
            var nb = Nbt.ToArray();
            var bb = bbt.ToArray();
            var nr = Tree(0x81, nb.Length, 32, i => nb[i].Key, (b, o, i) =>
            {
                Pk(b, o, nb[i].Key, 4); Pk(b, o + 8, nb[i].Value.Item1, 8); Pk(b, o + 16, nb[i].Value.Item2, 8); Pk(b, o + 24, nb[i].Value.Item3, 4);
            });
            var br = Tree(0x80, bb.Length, 24, i => bb[i].Key, (b, o, i) =>
            {
                Pk(b, o, bb[i].Key, 8); Pk(b, o + 8, (ulong)bb[i].Value.Key, 8); Pk(b, o + 16, (ulong)bb[i].Value.Value, 2); Pk(b, o + 18, 1, 2);
            });
            long a;
            for (a = mapped - (mapped - AMap0) % ARange; a < eof; a += ARange)
            {
                var m = new byte[512];
                // Every 64-byte unit below eof is marked allocated, alignment gaps included, while
                // [MS-PST] sets a bit only for units in use, so this map never shows free space
                // below the end of the file.
                for (int u = 0; u < 496 * 8 && a + 64L * u < eof; u++) m[u / 8] |= (byte)(0x80 >> u % 8);
                m[496] = m[497] = 0x84;
                Pk(m, 500, Crc(m, 0, 496), 4);
                Pk(m, 504, (ulong)a, 8);
                Write(a, m);
                if ((a - AMap0) / ARange % 8 == 0)
                {
                    var pm = Enumerable.Repeat((byte)0xFF, 512).ToArray();
                    pm[496] = pm[497] = 0x83;
                    Pk(pm, 498, 0, 2);
                    Pk(pm, 500, Crc(pm, 0, 496), 4);
                    Pk(pm, 504, (ulong)a + 0x200, 8);
                    Write(a + 0x200, pm);
                }
            }
            mapped = eof;
            var h = new byte[564];
            Encoding.ASCII.GetBytes("!BDN").CopyTo(h, 0);
            h[8] = 0x53; h[9] = 0x4D; h[10] = 23; h[12] = 19; h[14] = h[15] = 1;
            Pk(h, 32, nextP, 8);
            Pk(h, 40, ++unique, 4);
            for (uint t = 0; t < 32; t++) Pk(h, 44 + 4 * (int)t, nextNid << 5 | t, 4);
            Pk(h, 184, (ulong)eof, 8);
            Pk(h, 192, (ulong)(a - ARange), 8);
            Pk(h, 200, (ulong)(a - eof) / 64 * 64, 8);
            Pk(h, 216, nr.Key, 8); Pk(h, 224, (ulong)nr.Value, 8);
            Pk(h, 232, br.Key, 8); Pk(h, 240, (ulong)br.Value, 8);
            h[248] = 2;
            for (int i = 256; i < 512; i++) h[i] = 0xFF;
            // The byte after this sentinel, bCryptMethod, stays 0 (NDB_CRYPT_NONE), so data blocks
            // are stored unencoded; [MS-PST] also defines permutation and cyclic encodings, which
            // this writer never applies.
            h[512] = 0x80;
            Pk(h, 516, nextB, 8);
            Pk(h, 4, Crc(h, 8, 471), 4);
            Pk(h, 524, Crc(h, 8, 516), 4);
            Write(0, h);
            fs.SetLength(eof);
            fs.Flush();
        }

        // Reopens a file this stand-in wrote: the header's counters and both B-trees.
        internal static PstFile Open(string path)
        {
            var f = new PstFile(path);
            f.Batch(() =>
            {
                var h = f.Read(0, 564);
                if (Encoding.ASCII.GetString(h, 0, 4) != "!BDN" || h[10] < 23) throw new IOException("Not a Unicode PST file: " + path);
                f.nextP = Rd(h, 32, 8); f.unique = (uint)Rd(h, 40, 4); f.nextNid = (uint)Rd(h, 44, 4) >> 5;
                f.mapped = f.eof = (long)Rd(h, 184, 8); f.nextB = Rd(h, 516, 8);
                f.ReadTree((long)Rd(h, 224, 8), (b, o) => f.Nbt[(uint)Rd(b, o, 4)] = Tuple.Create(Rd(b, o + 8, 8), Rd(b, o + 16, 8), (uint)Rd(b, o + 24, 4)));
                f.ReadTree((long)Rd(h, 240, 8), (b, o) => f.bbt[Rd(b, o, 8)] = new KeyValuePair<long, int>((long)Rd(b, o + 8, 8), (int)Rd(b, o + 16, 2)));
            });
            return f;
        }

        byte[] Read(long ib, int n) { var b = new byte[n]; fs.Position = ib; fs.Read(b, 0, n); return b; }

        void ReadTree(long ib, Action<byte[], int> leaf)
        {
            var p = Read(ib, 512);
            for (int i = 0; i < p[488]; i++)
                if (p[491] == 0) leaf(p, i * p[490]); else ReadTree((long)Rd(p, i * 24 + 16, 8), leaf);
        }

        List<byte[]> Blocks(ulong bid)
        {
            var e = bbt[bid & ~1UL];
            var b = Read(e.Key, e.Value);
            if ((bid & 2) == 0 || b[0] != 1) return new List<byte[]> { b };
            return Enumerable.Range(0, (int)Rd(b, 2, 2)).SelectMany(i => Blocks(Rd(b, 8 + 8 * i, 8))).ToList();
        }

        // The properties of a node's property context (values kept in subnodes are left out).
        internal Dictionary<uint, object> ReadPC(uint nid)
        {
            var r = new Dictionary<uint, object>();
            Batch(() =>
            {
                var bl = Blocks(Nbt[nid].Item1);
                Func<uint, byte[]> hn = hid =>
                {
                    var b = bl[(int)(hid >> 16)];
                    int pm = (int)Rd(b, 0, 2), i = (int)(hid >> 5 & 0x7FF), s = (int)Rd(b, pm + 2 + 2 * i, 2);
                    return b.Skip(s).Take((int)Rd(b, pm + 4 + 2 * i, 2) - s).ToArray();
                };
                var recs = hn((uint)Rd(hn((uint)Rd(bl[0], 4, 4)), 4, 4));
                for (int o = 0; o + 8 <= recs.Length; o += 8)
                {
                    ushort t = (ushort)Rd(recs, o + 2, 2);
                    uint v = (uint)Rd(recs, o + 4, 4);
                    int sz = Ltp.Size(t);
                    byte[] raw = sz > 0 && sz <= 4 ? BitConverter.GetBytes(v) : v == 0 ? new byte[0] : (v & 0x1F) != 0 ? null : hn(v);
                    if (raw != null) r[(uint)Rd(recs, o, 2) << 16 | t] = Ltp.Dec(t, raw);
                }
            });
            return r;
        }
    }
}
