// Stand-in for Microsoft SQL Server: a small TDS 7.4 server that the program's SqlClient code talks
// to, handing the SQL to SQLite (see SqlEngine.cs). It answers PRELOGIN ("encryption not supported"),
// checks LOGIN7 against the one login given on the command line, runs SQL batches and RPC calls of
// sp_executesql, and returns results as COLMETADATA/ROW/DONE tokens, errors as ERROR tokens.
// Usage: mono SqlServer.exe <port> <dataFolder> <uid> <pwd>
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.Error.WriteLine("usage: SqlServer.exe <port> <dataFolder> <uid> <pwd>");
                return 2;
            }
            var catalog = new Catalog(Path.GetFullPath(args[1]));
            var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.Error.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + args[0]);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                var session = new TdsSession(client, catalog, args[2], args[3]);
                new Thread(session.Run) { IsBackground = true }.Start();
            }
        }
    }

    /// <summary>One client connection: reads TDS messages and answers them.</summary>
    public class TdsSession
    {
        private const byte Tabular = 0x04;
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        private readonly TcpClient client;
        private readonly Stream net;
        private readonly Catalog catalog;
        private readonly string uid, pwd;
        private int packetSize = 4096;
        private SqlEngine engine;

        public TdsSession(TcpClient client, Catalog catalog, string uid, string pwd)
        {
            this.client = client;
            net = client.GetStream();
            this.catalog = catalog;
            this.uid = uid;
            this.pwd = pwd;
        }

        public void Run()
        {
            try
            {
                byte type;
                byte[] msg;
                while ((msg = ReadMessage(out type)) != null)
                {
                    switch (type)
                    {
                        case 0x12: SendPreLogin(); break;
                        case 0x10: if (!Login(msg)) return; break;
                        case 0x01: RunBatch(msg); break;
                        case 0x03: RunRpc(msg); break;
                        case 0x06: Send(Done(0xFD, 0x0020, 0, 0)); break;
                        default: Send(Done(0xFD, 0, 0, 0)); break;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("[SqlServer] session ended: " + ex.Message);
            }
            finally
            {
                if (engine != null) engine.Dispose();
                client.Close();
            }
        }

        // ---- framing

        private byte[] ReadMessage(out byte type)
        {
            type = 0;
            var body = new MemoryStream();
            byte[] header = new byte[8];
            while (true)
            {
                if (!ReadFully(header, 8)) return null;
                type = header[0];
                int length = (header[2] << 8) | header[3];
                byte[] data = new byte[length - 8];
                if (!ReadFully(data, data.Length)) return null;
                body.Write(data, 0, data.Length);
                if ((header[1] & 0x01) != 0) return body.ToArray();
            }
        }

        private bool ReadFully(byte[] buf, int count)
        {
            int read = 0;
            while (read < count)
            {
                int n = net.Read(buf, read, count - read);
                if (n <= 0) return false;
                read += n;
            }
            return true;
        }

        private void Send(byte[] payload)
        {
            int max = packetSize - 8, offset = 0;
            byte id = 1;
            do
            {
                int n = Math.Min(max, payload.Length - offset);
                byte[] packet = new byte[n + 8];
                packet[0] = Tabular;
                packet[1] = (byte)(offset + n >= payload.Length ? 1 : 0);
                packet[2] = (byte)((n + 8) >> 8);
                packet[3] = (byte)(n + 8);
                packet[6] = id++;
                Buffer.BlockCopy(payload, offset, packet, 8, n);
                net.Write(packet, 0, packet.Length);
                offset += n;
            } while (offset < payload.Length);
            net.Flush();
        }

        // ---- login

        private void SendPreLogin()
        {
            // VERSION 15.0, ENCRYPTION = not supported, INSTOPT, THREADID (empty), MARS off.
            var w = new TdsWriter();
            byte[][] options = { new byte[] { 15, 0, 0x11, 0x94, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                w.Byte((byte)i).UShortBE(offset).UShortBE(options[i].Length);
                offset += options[i].Length;
            }
            w.Byte(0xFF);
            foreach (byte[] o in options) w.Bytes(o);
            Send(w.ToArray());
        }

        private static string LoginString(byte[] msg, int at, bool password = false)
        {
            int offset = BitConverter.ToUInt16(msg, at), chars = BitConverter.ToUInt16(msg, at + 2);
            byte[] raw = new byte[chars * 2];
            Buffer.BlockCopy(msg, offset, raw, 0, raw.Length);
            if (password)
                for (int i = 0; i < raw.Length; i++)
                {
                    int b = raw[i] ^ 0xA5;
                    raw[i] = (byte)(((b & 0x0F) << 4) | (b >> 4));
                }
            return Encoding.Unicode.GetString(raw);
        }

        private bool Login(byte[] msg)
        {
            int requested = BitConverter.ToInt32(msg, 8);
            string user = LoginString(msg, 40), password = LoginString(msg, 44, true), database = LoginString(msg, 68);
            if (database == "") database = "master";
            var w = new TdsWriter();
            if (user != uid || password != pwd)
            {
                w.Bytes(Error(18456, 14, "Login failed for user '" + user + "'."));
                w.Bytes(Done(0xFD, 0x0002, 0, 0));
                Send(w.ToArray());
                return false;
            }
            try
            {
                // A database named in the login that is not yet in the catalog is created here,
                // whereas SQL Server refuses such a login with error 4060.
                engine = new SqlEngine(catalog, catalog.OpenOrCreate(database));
            }
            catch (Exception ex)
            {
                w.Bytes(Error(4060, 11, "Cannot open database \"" + database + "\" requested by the login. " + ex.Message));
                w.Bytes(Done(0xFD, 0x0002, 0, 0));
                Send(w.ToArray());
                return false;
            }
            if (requested >= 512 && requested <= 32767) packetSize = requested;
            w.Bytes(EnvChange(1, database, "master"));
            var coll = new TdsWriter().Byte(0xE3);
            coll.UShort(1 + 1 + Collation.Length + 1).Byte(7).Byte((byte)Collation.Length).Bytes(Collation).Byte(0);
            w.Bytes(coll.ToArray());
            // The login always reports TDS 7.4 and server version 15.0, whatever version the
            // client asked for.
            var ack = new TdsWriter().Byte(1).Bytes(new byte[] { 0x74, 0, 0, 4 }).BVarChar("Microsoft SQL Server").Bytes(new byte[] { 15, 0, 0x11, 0x94 });
            byte[] ackBody = ack.ToArray();
            w.Byte(0xAD).UShort(ackBody.Length).Bytes(ackBody);
            w.Bytes(EnvChange(4, packetSize.ToString(), packetSize.ToString()));
            w.Bytes(Done(0xFD, 0, 0, 0));
            Send(w.ToArray());
            return true;
        }

        // ---- requests

        private static int SkipAllHeaders(byte[] msg)
        {
            return BitConverter.ToInt32(msg, 0);
        }

        private void RunBatch(byte[] msg)
        {
            int start = SkipAllHeaders(msg);
            string sql = Encoding.Unicode.GetString(msg, start, msg.Length - start);
            Send(Execute(sql, new Dictionary<string, object>(), false));
        }

        private void RunRpc(byte[] msg)
        {
            var r = new TdsReader(msg, SkipAllHeaders(msg));
            int nameLength = r.UShort();
            string proc = nameLength == 0xFFFF ? "#" + r.UShort() : r.UnicodeChars(nameLength);
            r.UShort(); // option flags
            var values = new List<object>();
            var named = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            while (!r.AtEnd)
            {
                string name = r.UnicodeChars(r.Byte());
                r.Byte(); // status flags
                object value = r.TypedValue();
                values.Add(value);
                if (name != "") named[name] = value;
            }
            // Only sp_executesql, by name or as procedure id 10, is run; any other stored
            // procedure gets error 2812, where SQL Server would run it if it exists.
            if ((proc != "#10" && !proc.EndsWith("sp_executesql", StringComparison.OrdinalIgnoreCase)) || values.Count < 1)
            {
                var w = new TdsWriter().Bytes(Error(2812, 16, "Could not find stored procedure '" + proc + "'."));
                Send(w.Bytes(Done(0xFE, 0x0002, 0, 0)).ToArray());
                return;
            }
            Send(Execute(Convert.ToString(values[0]), named, true));
        }

        /// <summary>Runs every statement of the text and returns the whole answer.</summary>
        private byte[] Execute(string sql, Dictionary<string, object> parameters, bool inProc)
        {
            var w = new TdsWriter();
            byte doneToken = inProc ? (byte)0xFF : (byte)0xFD;
            bool failed = false;
            List<string> statements = SqlEngine.SplitStatements(sql);
            for (int i = 0; i < statements.Count; i++)
            {
                ushort more = (ushort)(!inProc && i < statements.Count - 1 ? 0x0001 : 0);
                try
                {
                    StatementResult result = engine.Run(statements[i], parameters);
                    if (result.Columns != null)
                    {
                        WriteRows(w, result);
                        w.Bytes(Done(doneToken, (ushort)(more | 0x0010), 0xC1, result.Rows.Count));
                    }
                    else if (result.RowsAffected >= 0)
                        w.Bytes(Done(doneToken, (ushort)(more | 0x0010), 0xC3, result.RowsAffected));
                    else
                        w.Bytes(Done(doneToken, more, 0, 0));
                }
                catch (Exception ex)
                {
                    failed = true;
                    // Every failure is reported as error 50000, severity 16, so clients cannot
                    // tell failures apart by number as they can with SQL Server.
                    w.Bytes(Error(50000, 16, ex.Message));
                    w.Bytes(Done(doneToken, (ushort)(more | 0x0002), 0, 0));
                    if (!inProc) break;
                }
            }
            if (statements.Count == 0 && !inProc) w.Bytes(Done(0xFD, 0, 0, 0));
            if (inProc)
            {
                w.Byte(0x79).Int(failed ? 1 : 0);
                w.Bytes(Done(0xFE, (ushort)(failed ? 0x0002 : 0), 0, 0));
            }
            return w.ToArray();
        }

        private void WriteRows(TdsWriter w, StatementResult result)
        {
            int n = result.Columns.Count;
            w.Byte(0x81).UShort(n);
            for (int c = 0; c < n; c++)
            {
                w.Int(0).UShort(0x0001);
                switch (result.Kinds[c])
                {
                    case ValueKind.Int: w.Byte(0x26).Byte(4); break;
                    case ValueKind.Long: w.Byte(0x26).Byte(8); break;
                    case ValueKind.Float: w.Byte(0x6D).Byte(8); break;
                    case ValueKind.Bit: w.Byte(0x68).Byte(1); break;
                    case ValueKind.DateTime: w.Byte(0x6F).Byte(8); break;
                    // Text columns, and columns of mixed kinds, are all described as
                    // nvarchar(max), whatever type SQL Server would report for them.
                    default: w.Byte(0xE7).UShort(0xFFFF).Bytes(Collation); break;
                }
                w.BVarChar(result.Columns[c]);
            }
            foreach (object[] row in result.Rows)
            {
                w.Byte(0xD1);
                for (int c = 0; c < n; c++)
                {
                    object v = row[c];
                    switch (result.Kinds[c])
                    {
                        case ValueKind.Int: if (v == null) w.Byte(0); else w.Byte(4).Int(Convert.ToInt32(v)); break;
                        case ValueKind.Long: if (v == null) w.Byte(0); else w.Byte(8).Bytes(BitConverter.GetBytes(Convert.ToInt64(v))); break;
                        case ValueKind.Float: if (v == null) w.Byte(0); else w.Byte(8).Bytes(BitConverter.GetBytes(Convert.ToDouble(v))); break;
                        case ValueKind.Bit: if (v == null) w.Byte(0); else w.Byte(1).Byte((byte)(Convert.ToBoolean(v) ? 1 : 0)); break;
                        case ValueKind.DateTime:
                            if (v == null) { w.Byte(0); break; }
                            DateTime d = (DateTime)v;
                            w.Byte(8).Int((d.Date - new DateTime(1900, 1, 1)).Days).Int((int)Math.Round(d.TimeOfDay.TotalMilliseconds * 0.3));
                            break;
                        default:
                            if (v == null) { w.Bytes(BitConverter.GetBytes(ulong.MaxValue)); break; }
                            byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(v));
                            w.Bytes(BitConverter.GetBytes((ulong)text.Length));
                            if (text.Length > 0) w.Int(text.Length).Bytes(text);
                            w.Int(0);
                            break;
                    }
                }
            }
        }

        // ---- tokens

        private static byte[] Done(byte token, ushort status, ushort curCmd, long count)
        {
            return new TdsWriter().Byte(token).UShort(status).UShort(curCmd).Bytes(BitConverter.GetBytes(count)).ToArray();
        }

        private static byte[] EnvChange(byte type, string newValue, string oldValue)
        {
            byte[] body = new TdsWriter().Byte(type).BVarChar(newValue).BVarChar(oldValue).ToArray();
            return new TdsWriter().Byte(0xE3).UShort(body.Length).Bytes(body).ToArray();
        }

        private static byte[] Error(int number, byte severity, string message)
        {
            var body = new TdsWriter().Int(number).Byte(1).Byte(severity);
            byte[] text = Encoding.Unicode.GetBytes(message);
            body.UShort(message.Length).Bytes(text).BVarChar("SqlServer").BVarChar("").Int(1);
            byte[] b = body.ToArray();
            return new TdsWriter().Byte(0xAA).UShort(b.Length).Bytes(b).ToArray();
        }
    }

    public class TdsWriter
    {
        private readonly MemoryStream ms = new MemoryStream();
        public TdsWriter Byte(byte b) { ms.WriteByte(b); return this; }
        public TdsWriter Bytes(byte[] b) { ms.Write(b, 0, b.Length); return this; }
        public TdsWriter UShort(int v) { return Bytes(BitConverter.GetBytes((ushort)v)); }
        public TdsWriter UShortBE(int v) { return Byte((byte)(v >> 8)).Byte((byte)v); }
        public TdsWriter Int(int v) { return Bytes(BitConverter.GetBytes(v)); }
        public TdsWriter BVarChar(string s) { return Byte((byte)s.Length).Bytes(Encoding.Unicode.GetBytes(s)); }
        public byte[] ToArray() { return ms.ToArray(); }
    }

    /// <summary>Reads RPC parameter values by their TYPE_INFO.</summary>
    public class TdsReader
    {
        private readonly byte[] buf;
        private int pos;

        public TdsReader(byte[] buf, int pos) { this.buf = buf; this.pos = pos; }
        public bool AtEnd { get { return pos >= buf.Length; } }
        public byte Byte() { return buf[pos++]; }
        public int UShort() { int v = BitConverter.ToUInt16(buf, pos); pos += 2; return v; }
        public int Int() { int v = BitConverter.ToInt32(buf, pos); pos += 4; return v; }
        public byte[] Take(int n) { byte[] b = new byte[n]; Buffer.BlockCopy(buf, pos, b, 0, n); pos += n; return b; }
        public string UnicodeChars(int chars) { string s = Encoding.Unicode.GetString(buf, pos, chars * 2); pos += chars * 2; return s; }

        private byte[] Plp()
        {
            ulong total = BitConverter.ToUInt64(buf, pos);
            pos += 8;
            if (total == ulong.MaxValue) return null;
            var ms = new MemoryStream();
            int chunk;
            while ((chunk = Int()) != 0) ms.Write(Take(chunk), 0, chunk);
            return ms.ToArray();
        }

        public object TypedValue()
        {
            byte type = Byte();
            switch (type)
            {
                case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD:
                {
                    int max = UShort();
                    bool text = type != 0xA5 && type != 0xAD, unicode = type == 0xE7 || type == 0xEF;
                    if (text) Take(5);
                    byte[] data;
                    if (max == 0xFFFF) data = Plp();
                    else { int len = UShort(); data = len == 0xFFFF ? null : Take(len); }
                    if (data == null) return null;
                    if (!text) return data;
                    return unicode ? Encoding.Unicode.GetString(data) : Encoding.Default.GetString(data);
                }
                case 0x63: case 0x23: case 0x22:
                {
                    Int();
                    if (type != 0x22) Take(5);
                    int len = Int();
                    if (len == -1) return null;
                    byte[] data = Take(len);
                    if (type == 0x22) return data;
                    return type == 0x63 ? Encoding.Unicode.GetString(data) : Encoding.Default.GetString(data);
                }
                case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x6E: case 0x24:
                {
                    Byte();
                    int len = Byte();
                    if (len == 0) return null;
                    byte[] d = Take(len);
                    switch (type)
                    {
                        case 0x26: return len == 8 ? BitConverter.ToInt64(d, 0) : len == 4 ? BitConverter.ToInt32(d, 0) : len == 2 ? (long)BitConverter.ToInt16(d, 0) : (long)d[0];
                        case 0x68: return d[0] != 0;
                        case 0x6D: return len == 8 ? BitConverter.ToDouble(d, 0) : BitConverter.ToSingle(d, 0);
                        case 0x6F:
                            if (len == 4) return new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(d, 0)).AddMinutes(BitConverter.ToUInt16(d, 2));
                            return new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(d, 0)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(d, 4) / 0.3));
                        case 0x6E:
                            long money = len == 8 ? ((long)BitConverter.ToInt32(d, 0) << 32) | BitConverter.ToUInt32(d, 4) : BitConverter.ToInt32(d, 0);
                            return money / 10000m;
                        default: return new Guid(d);
                    }
                }
                case 0x6A: case 0x6C:
                {
                    Byte();
                    Byte();
                    int scale = Byte();
                    int len = Byte();
                    if (len == 0) return null;
                    byte[] d = Take(len);
                    decimal v = 0;
                    for (int i = len - 1; i >= 1; i--) v = v * 256 + d[i];
                    for (int i = 0; i < scale; i++) v /= 10;
                    return d[0] == 1 ? v : -v;
                }
                case 0x1F: return null;
                // Other parameter types, such as date, time or xml, end the whole session because
                // this exception reaches Run; SQL Server accepts them.
                default: throw new NotSupportedException("parameter type 0x" + type.ToString("X2"));
            }
        }
    }
}
