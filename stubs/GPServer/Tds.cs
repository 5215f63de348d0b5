// Stand-in for GP's SQL Server: a TDS (SQL Server wire protocol) front end on PostgreSQL.
// It is not part of the plug-in. This file encodes TDS tokens and decodes RPC parameter values.
using System.Data;
using System.Globalization;
using System.Numerics;
using System.Text;
using NpgsqlTypes;

namespace GPServer;

// Little-endian output buffer.
sealed class TdsBuf
{
    public readonly MemoryStream S = new();

    public void U8(int v) => S.WriteByte((byte)v);
    public void U16(int v) => Bytes(BitConverter.GetBytes((ushort)v));
    public void U32(uint v) => Bytes(BitConverter.GetBytes(v));
    public void I32(int v) => Bytes(BitConverter.GetBytes(v));
    public void U64(ulong v) => Bytes(BitConverter.GetBytes(v));
    public void Bytes(byte[] b) => S.Write(b);
    public void BVar(string s) { U8(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
    public void UsVar(string s) { U16(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

    // A token with a 2-byte length in front of its body.
    public void Token(byte token, Action<TdsBuf> body)
    {
        var b = new TdsBuf();
        body(b);
        U8(token);
        U16((int)b.S.Length);
        b.S.WriteTo(S);
    }
}

// Little-endian input reader over one whole message.
sealed class Rd(byte[] b)
{
    public int P;

    public int U8() => b[P++];
    public int U16() { P += 2; return BitConverter.ToUInt16(b, P - 2); }
    public uint U32() { P += 4; return BitConverter.ToUInt32(b, P - 4); }
    public ulong U64() { P += 8; return BitConverter.ToUInt64(b, P - 8); }
    public byte[] Bytes(int n) { P += n; return b[(P - n)..P]; }
    public string Str(int chars) => Encoding.Unicode.GetString(Bytes(chars * 2));
}

static class Tds
{
    // SQL_Latin1_General_CP1_CI_AS
    public static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34];
    static readonly DateTime Base = new(1900, 1, 1), MinDateTime = new(1753, 1, 1);

    public static TdsBuf Done(TdsBuf w, byte token, int status, int cmd, long rows)
    {
        w.U8(token);
        w.U16(status);
        w.U16(cmd);
        w.U64((ulong)rows);
        return w;
    }

    public static TdsBuf Error(TdsBuf w, int number, string message, string proc)
    {
        if (message.Length > 4000) message = message[..4000];
        if (proc.Length > 128) proc = proc[..128];
        w.Token(0xAA, b => { b.I32(number); b.U8(1); b.U8(16); b.UsVar(message); b.BVar("GPSERVER"); b.BVar(proc); b.I32(1); });
        return w;
    }

    public static void EnvChange(TdsBuf w, byte type, string value, string old) =>
        w.Token(0xE3, b => { b.U8(type); b.BVar(value); b.BVar(old); });

    public static void WriteResultSet(TdsBuf w, ResultSet rs)
    {
        w.U8(0x81); // COLMETADATA
        w.U16(rs.Cols.Count);
        foreach (Col c in rs.Cols)
        {
            w.U32(0); // user type
            // Every column is declared nullable, and each kind not listed below goes out as
            // nvarchar(max). Clients therefore see neither the real nullability nor the real types
            // and lengths that SQL Server would report.
            w.U16(1); // flags: nullable
            switch (c.Kind)
            {
                case SqlDbType.Int: w.U8(0x26); w.U8(4); break;
                case SqlDbType.SmallInt: w.U8(0x26); w.U8(2); break;
                case SqlDbType.BigInt: w.U8(0x26); w.U8(8); break;
                case SqlDbType.Bit: w.U8(0x68); w.U8(1); break;
                case SqlDbType.Decimal: w.U8(0x6A); w.U8(17); w.U8(38); w.U8(c.Scale); break;
                case SqlDbType.DateTime: w.U8(0x6F); w.U8(8); break;
                default: w.U8(0xE7); w.U16(0xFFFF); w.Bytes(Collation); break; // nvarchar(max)
            }
            w.BVar(c.Name.Length > 128 ? c.Name[..128] : c.Name);
        }
        foreach (object[] row in rs.Rows)
        {
            w.U8(0xD1); // ROW
            for (int i = 0; i < row.Length; i++) WriteValue(w, rs.Cols[i], row[i]);
        }
    }

    static void WriteValue(TdsBuf w, Col c, object v)
    {
        if (v == null)
        {
            if (c.Kind == SqlDbType.NVarChar) w.U64(ulong.MaxValue);
            else w.U8(0);
            return;
        }
        switch (c.Kind)
        {
            case SqlDbType.Int: w.U8(4); w.I32((int)v); break;
            case SqlDbType.SmallInt: w.U8(2); w.U16((short)v); break;
            case SqlDbType.BigInt: w.U8(8); w.U64((ulong)(long)v); break;
            case SqlDbType.Bit: w.U8(1); w.U8((bool)v ? 1 : 0); break;
            case SqlDbType.Decimal:
                decimal d = (decimal)v;
                var digits = BigInteger.Parse(Math.Abs(d).ToString("F" + c.Scale, CultureInfo.InvariantCulture).Replace(".", ""));
                byte[] mag = new byte[16];
                digits.ToByteArray(isUnsigned: true).CopyTo(mag, 0);
                w.U8(17);
                w.U8(d < 0 ? 0 : 1);
                w.Bytes(mag);
                break;
            case SqlDbType.DateTime:
                var dt = (DateTime)v < MinDateTime ? MinDateTime : (DateTime)v;
                int days = (dt.Date - Base).Days;
                uint ticks = (uint)(dt.TimeOfDay.Ticks / 10000.0 * 0.3 + 0.5); // 1/300 s
                if (ticks >= 25920000) { days++; ticks = 0; }
                w.U8(8);
                w.I32(days);
                w.U32(ticks);
                break;
            default:
                byte[] s = Encoding.Unicode.GetBytes((string)v);
                w.U64((ulong)s.Length); // PLP: total length, one chunk, terminator
                if (s.Length > 0) { w.U32((uint)s.Length); w.Bytes(s); }
                w.U32(0);
                break;
        }
    }

    // One RPC parameter value (TYPE_INFO then the value), typed for Npgsql. NULLs go untyped
    // so that PostgreSQL takes the function's own parameter type.
    public static Arg ReadValue(Rd r)
    {
        int type = r.U8();
        int n;
        switch (type)
        {
            case 0x26: // INTN
                r.U8();
                return r.U8() switch
                {
                    0 => default,
                    1 => new((short)r.U8(), NpgsqlDbType.Smallint),
                    2 => new((short)r.U16(), NpgsqlDbType.Smallint),
                    4 => new((int)r.U32(), NpgsqlDbType.Integer),
                    _ => new((long)r.U64(), NpgsqlDbType.Bigint),
                };
            case 0x6A or 0x6C: // DECIMALN, NUMERICN
                r.U8();
                r.U8();
                int scale = r.U8();
                n = r.U8();
                if (n == 0) return default;
                bool negative = r.U8() == 0;
                string digits = new BigInteger(r.Bytes(n - 1), isUnsigned: true).ToString().PadLeft(scale + 1, '0');
                if (scale > 0) digits = digits.Insert(digits.Length - scale, ".");
                return new(decimal.Parse((negative ? "-" : "") + digits, CultureInfo.InvariantCulture), NpgsqlDbType.Numeric);
            case 0xE7 or 0xEF or 0xA7 or 0xAF: // NVARCHAR, NCHAR, VARCHAR, CHAR
                int max = r.U16();
                r.Bytes(5);
                byte[] raw;
                if (max == 0xFFFF)
                {
                    if (r.U64() == ulong.MaxValue) return default;
                    var ms = new MemoryStream();
                    for (uint chunk; (chunk = r.U32()) != 0; ) ms.Write(r.Bytes((int)chunk));
                    raw = ms.ToArray();
                }
                else
                {
                    n = r.U16();
                    if (n == 0xFFFF) return default;
                    raw = r.Bytes(n);
                }
                bool unicode = type is 0xE7 or 0xEF;
                // Non-Unicode strings are decoded as Latin-1 whatever collation came with them,
                // where SQL Server uses the collation's code page.
                return new(unicode ? Encoding.Unicode.GetString(raw) : Encoding.Latin1.GetString(raw), NpgsqlDbType.Text);
            default:
                // Types such as bit, datetime, float or varbinary are rejected here, although SQL
                // Server accepts them as RPC parameters.
                throw new NotSupportedException($"Parameter type 0x{type:X2} is not supported by the GP server stand-in.");
        }
    }
}
