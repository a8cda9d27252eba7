// Stand-in for SQL Server, for this project's tests and runs: a small TDS 7.4 server
// on 127.0.0.1 that Mono's System.Data.SqlClient can talk to; the SQL runs on SQLite (see Db.cs).
// Usage: mono SqlServer.exe <port> <schema.sql> [data.sql ...]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

static class Program
{
    static void Main(string[] args)
    {
        int port = int.Parse(args[0]);
        try { Db.Init(port, args.Skip(1)); }
        catch (Exception e) { Console.Error.WriteLine("SqlServer stand-in: " + e.Message); Environment.Exit(1); }
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine("SqlServer stand-in listening on 127.0.0.1:" + port);
        for (int spid = 51; ; spid++)
        {
            var client = listener.AcceptTcpClient();
            var s = new Session(client, spid);
            new Thread(s.Run) { IsBackground = true }.Start();
        }
    }
}

// One TDS connection: reads client messages, answers with token streams.
class Session
{
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS
    static readonly Encoding Ansi = Encoding.GetEncoding(1252);
    readonly TcpClient tcp;
    readonly int spid;
    Stream net;
    Db db;
    int packetSize = 4096;
    long tranSeq;
    byte[] tranId;
    byte packetId;
    readonly MemoryStream o = new MemoryStream();
    readonly BinaryWriter w;
    byte[] m; // current message
    int p;    // read position in m

    public Session(TcpClient c, int id) { tcp = c; spid = id; w = new BinaryWriter(o); }

    public void Run()
    {
        try
        {
            tcp.NoDelay = true;
            net = tcp.GetStream();
            db = new Db();
            while (true)
            {
                int type, status = Receive(out type);
                if (status < 0) break;
                // A connection reset here only rolls back an open transaction, unlike SQL Server,
                // which also restores the session's SET options and drops its temporary objects.
                if ((status & 0x08) != 0) EndTran(10, db.Rollback, false); // RESETCONNECTION
                try { Handle(type); }
                catch (Exception e) { o.SetLength(0); Error(e.Message); Done(type == 3 ? 0xFE : 0xFD, 2, 0, 0); }
                Send();
            }
        }
        catch (IOException) { }
        catch (Exception e) { Console.Error.WriteLine("SqlServer stand-in: " + e); }
        finally { db?.Dispose(); tcp.Close(); }
    }

    // Reads one message (all its packets); returns the first packet's status, or -1 at end of stream.
    int Receive(out int type)
    {
        var buf = new MemoryStream();
        var h = new byte[8];
        int status = -1;
        type = 0;
        do
        {
            if (!Fill(h)) return -1;
            if (status < 0) { type = h[0]; status = h[1]; }
            var body = new byte[((h[2] << 8) | h[3]) - 8];
            if (!Fill(body)) return -1;
            buf.Write(body, 0, body.Length);
        } while ((h[1] & 1) == 0);
        m = buf.ToArray();
        p = 0;
        return status;
    }

    bool Fill(byte[] b)
    {
        for (int n = 0, r; n < b.Length; n += r)
            if ((r = net.Read(b, n, b.Length - n)) <= 0) return false;
        return true;
    }

    void Send()
    {
        var data = o.ToArray();
        o.SetLength(0);
        int max = packetSize - 8, at = 0;
        do
        {
            int n = Math.Min(max, data.Length - at);
            bool last = at + n == data.Length;
            var pk = new byte[n + 8];
            new byte[] { 4, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), (byte)(spid >> 8), (byte)spid, packetId++, 0 }.CopyTo(pk, 0);
            Array.Copy(data, at, pk, 8, n);
            net.Write(pk, 0, pk.Length);
            at += n;
        } while (at < data.Length);
    }

    void Handle(int type)
    {
        switch (type)
        {
            case 18: PreLogin(); break;
            case 16: Login(); break;
            case 1: p = I32(); Results(db.Batch(Encoding.Unicode.GetString(m, p, m.Length - p), new List<Prm>()), false); break;
            case 3: Rpc(); break;
            case 14: Tran(); break;
            case 6: Done(0xFD, 0x20, 0, 0); break; // attention: everything already answered
            default: throw new Exception("TDS message type " + type + " is not supported");
        }
    }

    void PreLogin()
    {
        // VERSION 13.0.2000, ENCRYPTION = not supported, INSTOPT = 0, MARS = off
        w.Write(new byte[] { 0, 0, 21, 0, 6, 1, 0, 27, 0, 1, 2, 0, 28, 0, 1, 4, 0, 29, 0, 1, 0xFF,
            13, 0, 0x07, 0xD0, 0, 0, 2, 0, 0 });
    }

    /// <summary>
    /// Any login name, password and database name are accepted, whereas SQL Server checks the
    /// credentials and refuses a database that does not exist.
    /// </summary>
    void Login()
    {
        packetSize = Math.Max(512, Math.Min(32767, BitConverter.ToInt32(m, 8)));
        string dbName = Encoding.Unicode.GetString(m, U16(68), U16(70) * 2);
        Env(1, BStr(dbName == "" ? "master" : dbName), BStr("master"));
        Env(7, BBin(Collation), new byte[1]);
        Env(4, BStr(packetSize.ToString()), BStr("4096"));
        Tok(0xAD, () =>
        {
            w.Write((byte)1);
            w.Write(new byte[] { 0x74, 0, 0, 4 });
            B("Microsoft SQL Server");
            w.Write(new byte[] { 13, 0, 0x07, 0xD0 });
        });
        Done(0xFD, 0, 0, 0);
    }

    void Tran()
    {
        p = I32();
        int req = U16(p);
        // The isolation level sent with a begin is not read, a save (9) makes no savepoint, and a
        // rollback always ends the whole transaction whatever savepoint it names; SQL Server
        // honours all three.
        if (req == 5) { db.Begin(); tranId = BitConverter.GetBytes(++tranSeq); Env(8, BBin(tranId), new byte[1]); }
        else if (req == 7) EndTran(9, db.Commit, true);
        else if (req == 8) EndTran(10, db.Rollback, true);
        else if (req != 9) throw new Exception("Transaction request " + req + " is not supported");
        Done(0xFD, 0, 0, 0);
    }

    void EndTran(byte env, Action end, bool tell)
    {
        end();
        if (tell) Env(env, new byte[1], tranId == null ? new byte[1] : BBin(tranId));
        tranId = null;
    }

    void Rpc()
    {
        p = I32();
        int n = U16(p); p += 2;
        string name;
        // Only procedure id 10 (sp_executesql) is mapped, and other ids, such as those of
        // sp_prepare and sp_execute, fail later as unknown procedures, whereas SQL Server runs
        // them.
        if (n == 0xFFFF) { int id = U16(p); p += 2; name = id == 10 ? "sp_executesql" : "proc #" + id; }
        else { name = Encoding.Unicode.GetString(m, p, n * 2); p += n * 2; }
        p += 2; // option flags
        var args = new List<Prm>();
        while (p < m.Length)
        {
            int len = m[p++];
            var a = new Prm { N = Encoding.Unicode.GetString(m, p, len * 2).TrimStart('@') };
            p += len * 2;
            bool byDefault = (m[p++] & 2) != 0;
            a.V = Value(out a.S);
            // Output parameters are read as inputs, and nothing is sent back for them, nor a
            // RETURNSTATUS token, whereas SQL Server sends both after an RPC.
            if (!byDefault) args.Add(a);
        }
        Results(db.Call(name, args), true);
    }

    // Reads a parameter's TYPE_INFO and value; s tells whether it is a string type.
    object Value(out bool s)
    {
        int t = m[p++];
        s = t == 0xE7 || t == 0xA7 || t == 0xEF || t == 0xAF;
        if (t == 0x26 || t == 0x68 || t == 0x6D || t == 0x6F)
        {
            p++;
            int n = m[p++];
            p += n;
            if (n == 0) return null;
            if (t == 0x68) return m[p - 1] != 0;
            if (t == 0x6D) return n == 4 ? BitConverter.ToSingle(m, p - 4) : BitConverter.ToDouble(m, p - 8);
            if (t == 0x6F && n == 4) return new DateTime(1900, 1, 1).AddDays(U16(p - 4)).AddMinutes(U16(p - 2));
            if (t == 0x6F) return new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(m, p - 8)).AddMilliseconds(BitConverter.ToUInt32(m, p - 4) / 0.3);
            return n == 1 ? m[p - 1] : n == 2 ? BitConverter.ToInt16(m, p - 2) : n == 4 ? BitConverter.ToInt32(m, p - 4) : BitConverter.ToInt64(m, p - 8);
        }
        if (!s && t != 0xA5 && t != 0xAD) throw new Exception("Parameter type 0x" + t.ToString("X2") + " is not supported");
        int max = U16(p); p += 2;
        if (s) p += 5; // collation
        byte[] v;
        if (max == 0xFFFF) // PLP
        {
            if (BitConverter.ToUInt64(m, p) == ulong.MaxValue) { p += 8; return null; }
            var b = new MemoryStream();
            for (p += 8; ;)
            {
                int c = I32();
                if (c == 0) break;
                b.Write(m, p, c); p += c;
            }
            v = b.ToArray();
        }
        else
        {
            int n = U16(p); p += 2;
            if (n == 0xFFFF) return null;
            v = new byte[n];
            Array.Copy(m, p, v, 0, n); p += n;
        }
        if (!s) return v;
        return (t == 0xE7 || t == 0xEF ? Encoding.Unicode : Ansi).GetString(v);
    }

    void Results(List<Result> rs, bool rpc)
    {
        int count = -1;
        foreach (var r in rs)
        {
            if (r.Names == null) { count = r.Count; continue; }
            ColMetadata(r);
            foreach (var row in r.Rows) Row(r.Types, row);
            Done(rpc ? 0xFF : 0xFD, 0x11, 0xC1, r.Rows.Count);
        }
        if (count >= 0) Done(rpc ? 0xFF : 0xFD, (ushort)(rpc ? 0x11 : 0x10), 0xC3, count);
        if (rpc || count < 0) Done(rpc ? 0xFE : 0xFD, 0, 0, 0);
    }

    void ColMetadata(Result r)
    {
        w.Write((byte)0x81);
        w.Write((ushort)r.Names.Length);
        // Every string column is described as nvarchar(max) and every binary one as
        // varbinary(max), all of them nullable, whatever their declared type, unlike SQL Server,
        // which reports the declared type.
        for (int i = 0; i < r.Names.Length; i++)
        {
            w.Write(0u);            // user type
            w.Write((ushort)1);     // nullable
            switch (r.Types[i])
            {
                case 'i': w.Write(new byte[] { 0x26, 4 }); break;
                case 'l': w.Write(new byte[] { 0x26, 8 }); break;
                case 'b': w.Write(new byte[] { 0x68, 1 }); break;
                case 'f': w.Write(new byte[] { 0x6D, 8 }); break;
                case 'd': w.Write(new byte[] { 0x6F, 8 }); break;
                case 's': w.Write(new byte[] { 0xE7, 0xFF, 0xFF }); w.Write(Collation); break; // nvarchar(max)
                default: w.Write(new byte[] { 0xA5, 0xFF, 0xFF }); break;                         // varbinary(max)
            }
            B(r.Names[i].Length > 128 ? r.Names[i].Substring(0, 128) : r.Names[i]);
        }
    }

    void Row(char[] types, object[] row)
    {
        w.Write((byte)0xD1);
        for (int i = 0; i < types.Length; i++)
        {
            object v = row[i];
            char t = types[i];
            if (v is DBNull) { if (t == 's' || t == 'x') w.Write(ulong.MaxValue); else w.Write((byte)0); continue; }
            switch (t)
            {
                case 'i': w.Write((byte)4); w.Write(Convert.ToInt32(v)); break;
                case 'l': w.Write((byte)8); w.Write(Convert.ToInt64(v)); break;
                case 'b': w.Write((byte)1); w.Write((byte)(v is string b ? (bool.Parse(b) ? 1 : 0) : Convert.ToDouble(v) != 0 ? 1 : 0)); break;
                case 'f': w.Write((byte)8); w.Write(Convert.ToDouble(v)); break;
                case 'd':
                    var d = Convert.ToDateTime(v, System.Globalization.CultureInfo.InvariantCulture);
                    int days = (d.Date - new DateTime(1900, 1, 1)).Days, ticks = (int)Math.Round(d.TimeOfDay.TotalMilliseconds * 0.3);
                    if (ticks >= 25920000) { days++; ticks = 0; }
                    w.Write((byte)8); w.Write(days); w.Write(ticks);
                    break;
                default:
                    var bytes = v as byte[] ?? Encoding.Unicode.GetBytes(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture));
                    w.Write((ulong)bytes.Length);
                    if (bytes.Length > 0) { w.Write(bytes.Length); w.Write(bytes); }
                    w.Write(0);
                    break;
            }
        }
    }

    void Error(string msg)
    {
        Console.Error.WriteLine("SqlServer stand-in: error: " + msg);
        Tok(0xAA, () =>
        {
            // Every error goes out as number 50000, state 1, class 16, whatever failed, whereas
            // SQL Server sends the error's own number and severity.
            w.Write(50000); w.Write((byte)1); w.Write((byte)16);
            w.Write((ushort)msg.Length); w.Write(Encoding.Unicode.GetBytes(msg));
            B("SqlServer"); B(""); w.Write(1);
        });
    }

    void Done(int token, ushort status, ushort cmd, long count)
    {
        w.Write((byte)token); w.Write(status); w.Write(cmd); w.Write(count);
    }

    void Env(byte type, byte[] nv, byte[] ov) => Tok(0xE3, () => { w.Write(type); w.Write(nv); w.Write(ov); });

    void Tok(byte token, Action body)
    {
        w.Write(token);
        long at = o.Position;
        w.Write((ushort)0);
        body();
        long end = o.Position;
        o.Position = at;
        w.Write((ushort)(end - at - 2));
        o.Position = end;
    }

    void B(string s) { w.Write((byte)s.Length); w.Write(Encoding.Unicode.GetBytes(s)); }
    static byte[] BStr(string s) => BBin(Encoding.Unicode.GetBytes(s), s.Length);
    static byte[] BBin(byte[] b) => BBin(b, b.Length);
    static byte[] BBin(byte[] b, int len) => new[] { (byte)len }.Concat(b).ToArray();
    int U16(int at) => BitConverter.ToUInt16(m, at);
    int I32() { p += 4; return BitConverter.ToInt32(m, p - 4); }
}
