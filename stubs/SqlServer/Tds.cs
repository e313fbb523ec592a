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
            Error = 0xAA, LoginAck = 0xAD, EnvChange = 0xE3, ReturnStatus = 0x79;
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
        public byte Byte() { return b[Pos++]; }
        public ushort UShort() { var v = (ushort)(b[Pos] | b[Pos + 1] << 8); Pos += 2; return v; }
        public int Int() { var v = BitConverter.ToInt32(b, Pos); Pos += 4; return v; }
        public uint UInt() { var v = BitConverter.ToUInt32(b, Pos); Pos += 4; return v; }
        public long Long() { var v = BitConverter.ToInt64(b, Pos); Pos += 8; return v; }
        public ulong ULong() { var v = BitConverter.ToUInt64(b, Pos); Pos += 8; return v; }
        public byte[] Bytes(int n) { var r = new byte[n]; Array.Copy(b, Pos, r, 0, n); Pos += n; return r; }
        public string Unicode(int chars) { var s = Encoding.Unicode.GetString(b, Pos, chars * 2); Pos += chars * 2; return s; }
        public string BVarChar() { return Unicode(Byte()); }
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
                // The state byte is always 1, the server name is fixed and the procedure name is
                // empty. SQL Server reports the error's own state, its instance name and the
                // procedure that raised it.
                t.Int(number); t.Byte(1); t.Byte(cls); t.USVarChar(msg); t.BVarChar("SqlServerStandIn"); t.BVarChar(""); t.Int(line);
            });
        }

        // ---- result sets
        public void ColMetadata(IList<string> names, IList<SqlType> types)
        {
            Byte(Tok.ColMetadata);
            UShort(names.Count);
            for (int i = 0; i < names.Count; i++)
            {
                Int(0);          // user type
                // Every column is flagged nullable with user type 0, whereas SQL Server sets the
                // nullable flag from each column's definition.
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
                    // DECIMALN is always declared 17 bytes long, with precision 18 when none is
                    // known. SQL Server sizes it from the precision: 5, 9, 13 or 17 bytes.
                    case Kind.Decimal: Byte(0x6A); Byte(17); Byte(t.P == 0 ? (byte)18 : t.P); Byte(t.S); break;
                    case Kind.DateTime: Byte(0x6F); Byte(8); break;
                    // Binary columns are always announced as 8000 bytes or max, not with their
                    // declared length as SQL Server does.
                    case Kind.Binary: Byte(0xA5); UShort(t.Max ? 0xFFFF : 8000); break;
                    // Any other kind becomes NVARCHAR with one fixed collation, whereas SQL Server
                    // sends the column's real type and its own collation.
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
            // Earlier dates are clamped to 1753-01-01 here; SQL Server's datetime has no values
            // before that day, so it never sends such a date.
            if (d < new DateTime(1753, 1, 1)) d = new DateTime(1753, 1, 1);
            int days = (int)(d.Date - Dates.Base1900).TotalDays;
            long ticks = (long)Math.Round(d.TimeOfDay.Ticks / 10000.0 * 0.3);
            if (ticks >= 25920000L) { days++; ticks = 0; }
            Byte(8); Int(days); UInt((uint)ticks);
        }
    }

    /// <summary>Reads the typed values of RPC parameters (TYPE_INFO + value), in the types SqlClient sends for the
    /// values the code passes: INTN, BITN, FLTN, DATETIMN, DECIMALN/NUMERICN, NVARCHAR.</summary>
    static class TdsParams
    {
        public static object ReadValue(TdsReader r, out SqlType type)
        {
            byte t = r.Byte();
            switch (t)
            {
                case 0x26: // INTN
                    {
                        r.Byte(); int n = r.Byte();
                        // One- and two-byte INTN values are typed as int here, where SQL Server
                        // treats them as tinyint and smallint.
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
                case 0x6F:
                    {
                        r.Byte(); int n = r.Byte(); type = SqlType.DateTime; if (n == 0) return null;
                        if (n == 4) { int days = r.UShort(); int mins = r.UShort(); return Dates.Base1900.AddDays(days).AddMinutes(mins); }
                        int d = r.Int(); uint ticks = r.UInt();
                        return Dates.Base1900.AddDays(d).AddTicks((long)Math.Round(ticks * (10000000.0 / 300.0)));
                    }
                case 0x6A: case 0x6C:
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
                case 0xE7: // NVARCHAR
                    {
                        int max = r.UShort(); r.Bytes(5);
                        type = SqlType.Text;
                        byte[] data;
                        if (max == 0xFFFF) data = r.Plp();
                        else { int n = r.UShort(); if (n == 0xFFFF) return null; data = r.Bytes(n); }
                        return data == null ? null : Encoding.Unicode.GetString(data);
                    }
                default:
                    // Only the types listed above are read, and any other parameter type throws
                    // here, whereas SQL Server accepts every RPC parameter type.
                    throw new NotSupportedException("parameter type 0x" + t.ToString("X2") + " is not supported by the stand-in");
            }
        }
    }
}
