// Stand-in for Microsoft SQL Server, used because SQL Server can't be had on this machine.
// Entry point, TCP listener and one TDS session per client connection.
//   mono SqlServerStandIn.exe <port> <database file> <schema file>
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: SqlServerStandIn.exe <port> <database file> [<schema file>]");
                return 2;
            }
            int port = int.Parse(args[0]);
            try
            {
                Database.Open(args[1], args.Length > 2 ? args[2] : null);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("cannot open the database: " + ex);
                return 1;
            }
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("listening on 127.0.0.1:" + port);
            Console.Out.Flush();
            while (true)
            {
                TcpClient c;
                try { c = listener.AcceptTcpClient(); }
                catch (Exception ex) { Console.Error.WriteLine("accept: " + ex.Message); continue; }
                var s = new Session(c);
                var t = new Thread(s.Run) { IsBackground = true };
                t.Start();
            }
        }
    }

    class Session
    {
        static int nextSpid = 51;
        readonly TcpClient client;
        readonly NetworkStream ns;
        readonly int spid;
        int packetSize = 4096;
        byte packetId;
        readonly Engine engine = new Engine();

        public Session(TcpClient c)
        {
            client = c; c.NoDelay = true; ns = c.GetStream();
            spid = Interlocked.Increment(ref nextSpid);
        }

        public void Run()
        {
            try
            {
                while (true)
                {
                    byte type;
                    var msg = ReadMessage(out type);
                    if (msg == null) break;
                    Handle(type, msg);
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            catch (Exception ex) { Console.Error.WriteLine("session " + spid + ": " + ex); }
            finally
            {
                try { client.Close(); } catch { }
            }
        }

        bool ReadFull(byte[] buf, int n)
        {
            int got = 0;
            while (got < n)
            {
                int k = ns.Read(buf, got, n - got);
                if (k <= 0) return false;
                got += k;
            }
            return true;
        }

        byte[] ReadMessage(out byte type)
        {
            type = 0;
            var ms = new MemoryStream();
            var h = new byte[8];
            while (true)
            {
                if (!ReadFull(h, 8)) return null;
                type = h[0];
                int status = h[1];
                int len = h[2] << 8 | h[3];
                if (len < 8) return null;
                var body = new byte[len - 8];
                if (!ReadFull(body, body.Length)) return null;
                ms.Write(body, 0, body.Length);
                if ((status & 0x01) != 0) break;
            }
            return ms.ToArray();
        }

        void Send(byte type, byte[] data)
        {
            int max = packetSize - 8;
            int off = 0;
            do
            {
                int n = Math.Min(max, data.Length - off);
                bool last = off + n >= data.Length;
                var p = new byte[n + 8];
                p[0] = type; p[1] = (byte)(last ? 1 : 0);
                p[2] = (byte)((n + 8) >> 8); p[3] = (byte)(n + 8);
                p[4] = (byte)(spid >> 8); p[5] = (byte)spid;
                p[6] = ++packetId; p[7] = 0;
                Array.Copy(data, off, p, 8, n);
                ns.Write(p, 0, p.Length);
                off += n;
            } while (off < data.Length);
            ns.Flush();
        }

        /// <summary>
        /// An attention is answered with DONE_ATTN at once, because each request has already
        /// finished before the next message is read; nothing is cancelled, unlike SQL Server, which
        /// stops the running batch.
        /// </summary>
        void Handle(byte type, byte[] msg)
        {
            switch (type)
            {
                case 0x12: PreLogin(); break;
                case 0x10: Login(msg); break;
                case 0x01: Batch(msg); break;
                case 0x03: Rpc(msg); break;
                case 0x06:
                    {
                        var w = new TdsWriter(); w.Done(Tok.Done, Tok.DoneAttn, 0, 0); Send(4, w.Ms.ToArray()); break;
                    }
                default:
                    {
                        var w = new TdsWriter(); w.Error(50000, "The stand-in does not support TDS message type " + type);
                        w.Done(Tok.Done, Tok.DoneError, 0, 0); Send(4, w.Ms.ToArray()); break;
                    }
            }
        }

        void PreLogin()
        {
            // options: VERSION, ENCRYPTION (NOT_SUP: no TLS), INSTOPT, MARS
            var opts = new List<KeyValuePair<byte, byte[]>>
            {
                new KeyValuePair<byte, byte[]>(0, new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }),
                new KeyValuePair<byte, byte[]>(1, new byte[] { 2 }),
                new KeyValuePair<byte, byte[]>(2, new byte[] { 0 }),
                new KeyValuePair<byte, byte[]>(4, new byte[] { 0 }),
            };
            var w = new TdsWriter();
            int off = opts.Count * 5 + 1;
            foreach (var o in opts)
            {
                w.Byte(o.Key); w.Byte((byte)(off >> 8)); w.Byte((byte)off); w.Byte((byte)(o.Value.Length >> 8)); w.Byte((byte)o.Value.Length);
                off += o.Value.Length;
            }
            w.Byte(0xFF);
            foreach (var o in opts) w.Bytes(o.Value);
            Send(4, w.Ms.ToArray());
        }

        /// <summary>
        /// Any login is accepted here: the user name and password in the LOGIN7 message are not
        /// read or checked, unlike SQL Server. The database name asked for is only echoed back in
        /// the ENVCHANGE, and every session uses the one database file.
        /// </summary>
        void Login(byte[] msg)
        {
            int requested = BitConverter.ToInt32(msg, 8);
            string db = "HROK";
            try
            {
                int dbOff = BitConverter.ToUInt16(msg, 68), dbLen = BitConverter.ToUInt16(msg, 70);
                if (dbLen > 0) db = Encoding.Unicode.GetString(msg, dbOff, dbLen * 2);
            }
            catch { }
            int newSize = requested >= 512 && requested <= 32767 ? requested : 4096;
            var w = new TdsWriter();
            w.EnvChange(1, db, "master");
            w.Sized(Tok.EnvChange, t => { t.Byte(7); t.Byte(5); t.Bytes(Tok.Collation); t.Byte(0); });
            w.EnvChange(2, "us_english", "");
            w.Sized(Tok.LoginAck, t =>
            {
                t.Byte(1);
                t.Byte(0x74); t.Byte(0x00); t.Byte(0x00); t.Byte(0x04); // TDS 7.4
                t.BVarChar("Microsoft SQL Server");
                t.Byte(15); t.Byte(0); t.Byte(0x07); t.Byte(0xD0);
            });
            w.EnvChange(4, newSize.ToString(), packetSize.ToString());
            w.Done(Tok.Done, 0, 0, 0);
            Send(4, w.Ms.ToArray());
            packetSize = newSize;
        }

        /// <summary>
        /// The ALL_HEADERS block, such as a transaction descriptor, is skipped unread, so its
        /// contents have no effect here.
        /// </summary>
        static int SkipAllHeaders(byte[] msg)
        {
            if (msg.Length >= 4)
            {
                int total = BitConverter.ToInt32(msg, 0);
                if (total >= 4 && total <= msg.Length && total < 1024) return total;
            }
            return 0;
        }

        void Batch(byte[] msg)
        {
            int off = SkipAllHeaders(msg);
            string sql = Encoding.Unicode.GetString(msg, off, msg.Length - off);
            var w = new TdsWriter();
            engine.Run(sql, null, w, false);
            Send(4, w.Ms.ToArray());
        }

        void Rpc(byte[] msg)
        {
            var w = new TdsWriter();
            var r = new TdsReader(msg, SkipAllHeaders(msg));
            try
            {
                while (r.More)
                {
                    int nameLen = r.UShort();
                    string proc;
                    if (nameLen == 0xFFFF)
                    {
                        int id = r.UShort();
                        proc = id == 10 ? "sp_executesql" : "#" + id;
                    }
                    else proc = r.Unicode(nameLen);
                    r.UShort(); // option flags
                    var ps = new List<Param>();
                    while (r.More)
                    {
                        byte b = r.PeekByte();
                        if (b == 0x80 || b == 0xFF || b == 0xFE) break;
                        string pname = r.BVarChar();
                        r.Byte(); // status flags
                        SqlType pt;
                        object v = TdsParams.ReadValue(r, out pt);
                        ps.Add(new Param { Name = pname, Value = v, Type = pt });
                    }
                    RunRpc(proc, ps, w);
                    if (r.More) r.Byte(); // batch separator
                }
            }
            catch (Exception ex)
            {
                w.Error(50000, "stand-in could not read the RPC request: " + ex.Message);
                w.Done(Tok.DoneProc, Tok.DoneError, 0, 0);
            }
            Send(4, w.Ms.ToArray());
        }

        void RunRpc(string proc, List<Param> ps, TdsWriter w)
        {
            // Only sp_executesql is run here, while SQL Server accepts an RPC for any procedure.
            // Another name throws, and Rpc turns that into error 50000 that ends the rest of the
            // request.
            if (proc != "sp_executesql") throw new NotSupportedException("RPC " + proc + " (the stand-in runs sp_executesql only)");
            string stmt = ps.Count > 0 ? Convert.ToString(ps[0].Value) : "";
            var named = new Dictionary<string, Param>(StringComparer.OrdinalIgnoreCase);
            // The parameter declaration string at index 1 is skipped, so each value keeps the type
            // read from its TDS header rather than the declared type.
            for (int i = 2; i < ps.Count; i++) named[ps[i].Name] = ps[i];
            engine.Run(stmt ?? "", named, w, true);
        }
    }

    class Param
    {
        public string Name;
        public object Value;
        public SqlType Type;
    }
}
