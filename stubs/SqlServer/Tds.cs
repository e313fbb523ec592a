// Stand-in for Microsoft SQL Server, used because SQL Server can't be had on this machine.
// The TDS side (MS-TDS): packets, the request parts that SqlClient sends, and the response tokens.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
    static class Tok
    {
        public const byte ColMetadata = 0x81, Row = 0xD1, Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF,
            Error = 0xAA, Info = 0xAB, LoginAck = 0xAD, EnvChange = 0xE3, ReturnStatus = 0x79;
        public const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttn = 0x20;
        public const ushort CmdSelect = 0xC1, CmdInsert = 0xC3, CmdDelete = 0xC4, CmdUpdate = 0xC5;
        // Latin1_General_CI_AS style collation bytes: LCID 0x0409, CI/AI flags, sort id 52
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    }

    /// <summary>Little-endian reader over one request message.</summary>
    class TdsReader
    {
        readonly byte[] b; public int Pos;
        public TdsReader(byte[] data, int pos = 0) { b = data; Pos = pos; }
        public bool More { get { return Pos < b.Length; } }
        public int Left { get { return b.Length - Pos; } }
        public byte Byte() { return b[Pos++]; }
        public ushort UShort() { var v = (ushort)(b[Pos] | b[Pos + 1] << 8); Pos += 2; return v; }
        public int Int() { var v = BitConverter.ToInt32(b, Pos); Pos += 4; return v; }
        public uint UInt() { var v = BitConverter.ToUInt32(b, Pos); Pos += 4; return v; }
        public long Long() { var v = BitConverter.ToInt64(b, Pos); Pos += 8; return v; }
        public ulong ULong() { var v = BitConverter.ToUInt64(b, Pos); Pos += 8; return v; }
        public byte[] Bytes(int n) { var r = new byte[n]; Array.Copy(b, Pos, r, 0, n); Pos += n; return r; }
        public string Unicode(int chars) { var s = Encoding.Unicode.GetString(b, Pos, chars * 2); Pos += chars * 2; return s; }
        public string BVarChar() { return Unicode(Byte()); }
        public string USVarChar() { return Unicode(UShort()); }
        public byte PeekByte() { return b[Pos]; }

        public byte[] Plp()
        {
            ulong total = ULong();
            if (total == 0xFFFFFFFFFFFFFFFFUL) return null;
            var ms = new MemoryStream();
            while (true)
            {
                uint n = UInt();
                if (n == 0) break;
                ms.Write(b, Pos, (int)n); Pos += (int)n;
            }
            return ms.ToArray();
        }
    }

    /// <summary>Builds a response token stream.</summary>
    class TdsWriter
    {
        public readonly MemoryStream Ms = new MemoryStream();
        public void Byte(byte v) { Ms.WriteByte(v); }
        public void UShort(int v) { Ms.WriteByte((byte)v); Ms.WriteByte((byte)(v >> 8)); }
        public void Int(int v) { Bytes(BitConverter.GetBytes(v)); }
        public void UInt(uint v) { Bytes(BitConverter.GetBytes(v)); }
        public void Long(long v) { Bytes(BitConverter.GetBytes(v)); }
        public void Bytes(byte[] v) { Ms.Write(v, 0, v.Length); }
        public void BVarChar(string s) { s = s ?? ""; if (s.Length > 255) s = s.Substring(0, 255); Byte((byte)s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
        public void USVarChar(string s) { s = s ?? ""; if (s.Length > 65535) s = s.Substring(0, 65535); UShort(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

        // a token with a USHORT length prefix
        public void Sized(byte token, Action<TdsWriter> body)
        {
            var t = new TdsWriter(); body(t);
            Byte(token); UShort((int)t.Ms.Length); Bytes(t.Ms.ToArray());
        }

        public void EnvChange(byte type, string nv, string ov)
        {
            Sized(Tok.EnvChange, t => { t.Byte(type); t.BVarChar(nv); t.BVarChar(ov); });
        }

        public void Done(byte token, ushort status, ushort cmd, long count)
        {
            Byte(token); UShort(status); UShort(cmd); Long(count);
        }

        public void Error(int number, string msg, byte cls = 16, int line = 1)
        {
            Sized(Tok.Error, t =>
            {
                t.Int(number); t.Byte(1); t.Byte(cls); t.USVarChar(msg); t.BVarChar("SqlServerStandIn"); t.BVarChar(""); t.Int(line);
            });
        }

        public void Info(string msg)
        {
            Sized(Tok.Info, t => { t.Int(0); t.Byte(1); t.Byte(0); t.USVarChar(msg); t.BVarChar("SqlServerStandIn"); t.BVarChar(""); t.Int(1); });
        }

        // ---- result sets
        public void ColMetadata(IList<string> names, IList<SqlType> types)
        {
            Byte(Tok.ColMetadata);
            UShort(names.Count);
            for (int i = 0; i < names.Count; i++)
            {
                Int(0);          // user type
                UShort(0x0001 | 0x0008); // nullable, updatable unknown
                var t = types[i];
                switch (t.K)
                {
                    case Kind.TinyInt: Byte(0x26); Byte(1); break;
                    case Kind.SmallInt: Byte(0x26); Byte(2); break;
                    case Kind.Int: Byte(0x26); Byte(4); break;
                    case Kind.BigInt: Byte(0x26); Byte(8); break;
                    case Kind.Bit: Byte(0x68); Byte(1); break;
                    case Kind.Real: Byte(0x6D); Byte(4); break;
                    case Kind.Float: Byte(0x6D); Byte(8); break;
                    case Kind.Decimal: Byte(0x6A); Byte(17); Byte(t.P == 0 ? (byte)18 : t.P); Byte(t.S); break;
                    case Kind.DateTime: Byte(0x6F); Byte(8); break;
                    case Kind.Binary: Byte(0xA5); UShort(t.Max ? 0xFFFF : 8000); break;
                    default: Byte(0xE7); UShort(t.Max ? 0xFFFF : 8000); Bytes(Tok.Collation); break;
                }
                BVarChar(names[i]);
            }
        }

        /// <summary>One ROW; values already converted to the column's .NET type (or null).</summary>
        public void Row(object[] vals, IList<SqlType> types)
        {
            Byte(Tok.Row);
            for (int i = 0; i < vals.Length; i++)
            {
                var t = types[i]; var v = vals[i];
                switch (t.K)
                {
                    case Kind.TinyInt: if (v == null) Byte(0); else { Byte(1); Byte(Convert.ToByte(v)); } break;
                    case Kind.SmallInt: if (v == null) Byte(0); else { Byte(2); UShort((ushort)Convert.ToInt16(v)); } break;
                    case Kind.Int: if (v == null) Byte(0); else { Byte(4); Int(Convert.ToInt32(v)); } break;
                    case Kind.BigInt: if (v == null) Byte(0); else { Byte(8); Long(Convert.ToInt64(v)); } break;
                    case Kind.Bit: if (v == null) Byte(0); else { Byte(1); Byte((bool)v ? (byte)1 : (byte)0); } break;
                    case Kind.Real: if (v == null) Byte(0); else { Byte(4); Bytes(BitConverter.GetBytes(Convert.ToSingle(v))); } break;
                    case Kind.Float: if (v == null) Byte(0); else { Byte(8); Bytes(BitConverter.GetBytes(Convert.ToDouble(v))); } break;
                    case Kind.Decimal: if (v == null) Byte(0); else WriteDecimal((decimal)v, t.S); break;
                    case Kind.DateTime: if (v == null) Byte(0); else WriteDateTime((DateTime)v); break;
                    case Kind.Binary:
                        {
                            var bytes = (byte[])v;
                            if (t.Max) Plp(bytes);
                            else if (bytes == null) UShort(0xFFFF);
                            else { UShort(bytes.Length); Bytes(bytes); }
                            break;
                        }
                    default:
                        {
                            var bytes = v == null ? null : Encoding.Unicode.GetBytes((string)v);
                            if (t.Max) Plp(bytes);
                            else if (bytes == null) UShort(0xFFFF);
                            else { UShort(bytes.Length); Bytes(bytes); }
                            break;
                        }
                }
            }
        }

        void Plp(byte[] bytes)
        {
            if (bytes == null) { Long(-1); return; }
            Long(bytes.Length);
            if (bytes.Length > 0) { Int(bytes.Length); Bytes(bytes); }
            Int(0);
        }

        void WriteDecimal(decimal m, byte scale)
        {
            decimal scaled = decimal.Truncate(Math.Round(m, scale, MidpointRounding.AwayFromZero) * Pow10(scale));
            Byte(17);
            Byte(scaled < 0 ? (byte)0 : (byte)1);
            int[] bits = decimal.GetBits(Math.Abs(scaled));
            Int(bits[0]); Int(bits[1]); Int(bits[2]); Int(0);
        }

        static decimal Pow10(int n) { decimal r = 1; for (int i = 0; i < n; i++) r *= 10; return r; }

        void WriteDateTime(DateTime d)
        {
            if (d < new DateTime(1753, 1, 1)) d = new DateTime(1753, 1, 1);
            int days = (int)(d.Date - Dates.Base1900).TotalDays;
            long ticks = (long)Math.Round(d.TimeOfDay.Ticks / 10000.0 * 0.3);
            if (ticks >= 25920000L) { days++; ticks = 0; }
            Byte(8); Int(days); UInt((uint)ticks);
        }
    }

    /// <summary>Reads the typed values of RPC parameters (TYPE_INFO + value).</summary>
    static class TdsParams
    {
        public static object ReadValue(TdsReader r, out SqlType type)
        {
            byte t = r.Byte();
            type = SqlType.Text;
            switch (t)
            {
                case 0x1F: type = SqlType.Text; return null;                       // NULLTYPE
                case 0x30: type = new SqlType(Kind.TinyInt); return (long)r.Byte();
                case 0x32: type = SqlType.Bit; return r.Byte() != 0;
                case 0x34: type = new SqlType(Kind.SmallInt); return (long)(short)r.UShort();
                case 0x38: type = SqlType.Int; return (long)r.Int();
                case 0x7F: type = SqlType.BigInt; return r.Long();
                case 0x3B: type = SqlType.Real; return (double)BitConverter.ToSingle(r.Bytes(4), 0);
                case 0x3E: type = SqlType.Float; return BitConverter.ToDouble(r.Bytes(8), 0);
                case 0x3D: type = SqlType.DateTime; return ReadDateTime(r, 8);
                case 0x3A: type = SqlType.DateTime; return ReadDateTime(r, 4);
                case 0x3C: type = new SqlType(Kind.Decimal) { P = 19, S = 4 }; return ReadMoney(r, 8);
                case 0x7A: type = new SqlType(Kind.Decimal) { P = 10, S = 4 }; return ReadMoney(r, 4);
                case 0x26: // INTN
                    {
                        r.Byte(); int n = r.Byte();
                        type = n == 8 ? SqlType.BigInt : SqlType.Int;
                        switch (n) { case 0: return null; case 1: return (long)r.Byte(); case 2: return (long)(short)r.UShort(); case 4: return (long)r.Int(); default: return r.Long(); }
                    }
                case 0x68: { r.Byte(); int n = r.Byte(); type = SqlType.Bit; if (n == 0) return null; return r.Byte() != 0; }
                case 0x6D:
                    {
                        int max = r.Byte(); int n = r.Byte(); type = max == 4 ? SqlType.Real : SqlType.Float;
                        if (n == 0) return null;
                        if (n == 4) return (double)BitConverter.ToSingle(r.Bytes(4), 0);
                        return BitConverter.ToDouble(r.Bytes(8), 0);
                    }
                case 0x6E: { r.Byte(); int n = r.Byte(); type = new SqlType(Kind.Decimal) { P = 19, S = 4 }; if (n == 0) return null; return ReadMoney(r, n); }
                case 0x6F: { r.Byte(); int n = r.Byte(); type = SqlType.DateTime; if (n == 0) return null; return ReadDateTime(r, n); }
                case 0x6A: case 0x6C: case 0x37: case 0x3F:
                    {
                        r.Byte(); byte p = r.Byte(), s = r.Byte();
                        type = new SqlType(Kind.Decimal) { P = p, S = s, Name = "decimal(" + p + "," + s + ")" };
                        int n = r.Byte(); if (n == 0) return null;
                        byte sign = r.Byte();
                        var mag = r.Bytes(n - 1);
                        var ints = new int[4];
                        for (int i = 0; i < mag.Length && i < 16; i++) ints[i / 4] |= mag[i] << (8 * (i % 4));
                        decimal m = new decimal(ints[0], ints[1], ints[2], sign == 0, 0);
                        for (int i = 0; i < s; i++) m /= 10;
                        return m;
                    }
                case 0x24: { r.Byte(); int n = r.Byte(); type = SqlType.Text; if (n == 0) return null; return new Guid(r.Bytes(16)).ToString(); }
                case 0x28: { int n = r.Byte(); type = SqlType.DateTime; if (n == 0) return null; return new DateTime(1, 1, 1).AddDays(Read3(r)); }
                case 0x29: { byte sc = r.Byte(); int n = r.Byte(); type = SqlType.Text; if (n == 0) return null; return TimeSpan.FromTicks(ReadTime(r, n, sc)).ToString(); }
                case 0x2A: case 0x2B:
                    {
                        byte sc = r.Byte(); int n = r.Byte(); type = SqlType.DateTime; if (n == 0) return null;
                        int tlen = n - 3 - (t == 0x2B ? 2 : 0);
                        long ticks = ReadTime(r, tlen, sc);
                        int days = Read3(r);
                        if (t == 0x2B) r.UShort();
                        return new DateTime(1, 1, 1).AddDays(days).AddTicks(ticks);
                    }
                case 0xE7: case 0xEF: case 0xA7: case 0xAF: // (N)VARCHAR/(N)CHAR
                    {
                        int max = r.UShort(); r.Bytes(5);
                        type = SqlType.Text;
                        bool uni = t == 0xE7 || t == 0xEF;
                        byte[] data;
                        if (max == 0xFFFF) data = r.Plp();
                        else { int n = r.UShort(); if (n == 0xFFFF) return null; data = r.Bytes(n); }
                        if (data == null) return null;
                        return uni ? Encoding.Unicode.GetString(data) : Encoding.GetEncoding(1252).GetString(data);
                    }
                case 0xA5: case 0xAD:
                    {
                        int max = r.UShort(); type = SqlType.Binary;
                        if (max == 0xFFFF) return r.Plp();
                        int n = r.UShort(); if (n == 0xFFFF) return null; return r.Bytes(n);
                    }
                case 0x63: case 0x23: case 0x22: // NTEXT / TEXT / IMAGE
                    {
                        r.Int(); if (t != 0x22) r.Bytes(5);
                        type = t == 0x22 ? SqlType.Binary : SqlType.Text;
                        int n = r.Int(); if (n == -1) return null;
                        var data = r.Bytes(n);
                        if (t == 0x22) return data;
                        return t == 0x63 ? Encoding.Unicode.GetString(data) : Encoding.GetEncoding(1252).GetString(data);
                    }
                default:
                    throw new NotSupportedException("parameter type 0x" + t.ToString("X2") + " is not supported by the stand-in");
            }
        }

        static int Read3(TdsReader r) { return r.Byte() | r.Byte() << 8 | r.Byte() << 16; }

        static long ReadTime(TdsReader r, int n, byte scale)
        {
            long v = 0;
            for (int i = 0; i < n; i++) v |= (long)r.Byte() << (8 * i);
            for (int i = scale; i < 7; i++) v *= 10;
            return v;
        }

        static DateTime ReadDateTime(TdsReader r, int n)
        {
            if (n == 4) { int days = r.UShort(); int mins = r.UShort(); return Dates.Base1900.AddDays(days).AddMinutes(mins); }
            int d = r.Int(); uint ticks = r.UInt();
            return Dates.Base1900.AddDays(d).AddTicks((long)Math.Round(ticks * (10000000.0 / 300.0)));
        }

        static decimal ReadMoney(TdsReader r, int n)
        {
            long v;
            if (n == 4) v = r.Int();
            else { long hi = r.Int(); uint lo = r.UInt(); v = (hi << 32) | lo; }
            return v / 10000m;
        }
    }
}
