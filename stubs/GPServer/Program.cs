// Stand-in for GP's SQL Server: a TDS (SQL Server wire protocol) front end on PostgreSQL.
// It is not part of the plug-in; it only lets the plug-in run against a local database.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;

namespace GPServer;

static class Program
{
    static async Task Main(string[] args)
    {
        int port = 14330;
        string pg = Environment.GetEnvironmentVariable("GPSERVER_PG") ?? "Host=127.0.0.1;Port=5432;Username=postgres;Password=gp";
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--port") port = int.Parse(args[++i]);
            else if (args[i] == "--pg") pg = args[++i];
        }
        // Accepts connections only on the loopback address, by default on port 14330, not on port
        // 1433 as a default SQL Server instance does.
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Log($"GPServer listening on 127.0.0.1:{port}");
        while (true)
        {
            TcpClient client = await listener.AcceptTcpClientAsync();
            _ = Task.Run(() => new TdsConnection(client, pg).RunAsync());
        }
    }

    public static void Log(string line) => Console.Error.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {line}");
}

// One TDS request stream: the whole connection without MARS, or one SMP session with it.
sealed class Session
{
    public ushort Id;
    public bool Mars;
    public uint Seq, Received;
    public readonly MemoryStream Msg = new();
}

sealed class TdsConnection
{
    const byte SmpSyn = 1, SmpFin = 4, SmpData = 8;
    static readonly Regex ProcNameOk = new("^[A-Za-z_][A-Za-z0-9_]*$");

    readonly TcpClient tcp;
    readonly NetworkStream net;
    readonly string pgBase;
    readonly Dictionary<ushort, Session> sessions = new();
    readonly Session plain = new();
    Backend db;
    string database = "";
    int packetSize = 4096;
    byte packetId;

    public TdsConnection(TcpClient client, string pg)
    {
        tcp = client;
        tcp.NoDelay = true;
        net = client.GetStream();
        pgBase = pg;
    }

    public async Task RunAsync()
    {
        try
        {
            var h = new byte[16];
            while (true)
            {
                await net.ReadExactlyAsync(h, 0, 1);
                if (h[0] == 0x53)
                {
                    // SMP (MARS) header: SMID, flags, session id, length, sequence number, window.
                    await net.ReadExactlyAsync(h, 1, 15);
                    ushort sid = BitConverter.ToUInt16(h, 2);
                    var data = new byte[BitConverter.ToUInt32(h, 4) - 16];
                    await net.ReadExactlyAsync(data);
                    if ((h[1] & SmpSyn) != 0) sessions[sid] = new Session { Id = sid, Mars = true };
                    else if ((h[1] & SmpFin) != 0) sessions.Remove(sid);
                    else if ((h[1] & SmpData) != 0)
                    {
                        if (!sessions.TryGetValue(sid, out Session s)) sessions[sid] = s = new Session { Id = sid, Mars = true };
                        s.Received++;
                        for (int p = 0; p + 8 <= data.Length; )
                        {
                            int n = data[p + 2] << 8 | data[p + 3];
                            await OnPacketAsync(s, data[p], data[p + 1], data.AsMemory(p + 8, n - 8));
                            p += n;
                        }
                    }
                }
                else
                {
                    await net.ReadExactlyAsync(h, 1, 7);
                    var body = new byte[(h[2] << 8 | h[3]) - 8];
                    await net.ReadExactlyAsync(body);
                    await OnPacketAsync(plain, h[0], h[1], body);
                }
            }
        }
        catch (Exception e) when (e is IOException or SocketException or EndOfStreamException or ObjectDisposedException)
        {
        }
        catch (Exception e)
        {
            Program.Log("connection dropped: " + e);
        }
        finally
        {
            db?.Dispose();
            tcp.Dispose();
        }
    }

    async Task OnPacketAsync(Session s, byte type, byte status, ReadOnlyMemory<byte> body)
    {
        s.Msg.Write(body.Span);
        if ((status & 1) == 0)
        {
            // More packets of this message to come: widen the client's send window.
            if (s.Mars) await WriteAsync(SmpHeader(s, 2, 0));
            return;
        }
        byte[] msg = s.Msg.ToArray();
        s.Msg.SetLength(0);
        if ((status & 2) != 0) return; // the client asked to ignore this message
        // Status bit 0x08/0x10 (reset connection, from the client's pool) needs nothing here.
        TdsBuf w = type switch
        {
            0x12 => PreLogin(msg),
            0x10 => await LoginAsync(msg),
            0x01 => await BatchAsync(msg),
            0x03 => await RpcAsync(msg),
            0x06 => Tds.Done(new TdsBuf(), 0xFD, 0x20, 0, 0),
            _ => Tds.Done(Tds.Error(new TdsBuf(), 50000, $"TDS message type {type} is not supported", ""), 0xFD, 2, 0, 0),
        };
        await SendAsync(s, w);
    }

    byte[] SmpHeader(Session s, byte flags, int length)
    {
        var w = new TdsBuf();
        w.U8(0x53);
        w.U8(flags);
        w.U16(s.Id);
        w.U32((uint)(16 + length));
        w.U32(flags == SmpData ? ++s.Seq : s.Seq);
        w.U32(s.Received + 4);
        return w.S.ToArray();
    }

    async Task SendAsync(Session s, TdsBuf payload)
    {
        byte[] data = payload.S.ToArray();
        var o = new MemoryStream();
        int pos = 0;
        do
        {
            int n = Math.Min(packetSize - 8, data.Length - pos);
            if (s.Mars) o.Write(SmpHeader(s, SmpData, n + 8));
            bool last = pos + n >= data.Length;
            o.Write([0x04, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0x33, ++packetId, 0]);
            o.Write(data, pos, n);
            pos += n;
        } while (pos < data.Length);
        await WriteAsync(o.ToArray());
    }

    async Task WriteAsync(byte[] bytes)
    {
        await net.WriteAsync(bytes);
        await net.FlushAsync();
    }

    static TdsBuf PreLogin(byte[] m)
    {
        byte mars = 0;
        for (int p = 0; p + 5 <= m.Length && m[p] != 0xFF; p += 5)
        {
            if (m[p] == 4) mars = m[m[p + 1] << 8 | m[p + 2]];
        }
        var w = new TdsBuf();
        // Options VERSION, ENCRYPTION, INSTOPT, MARS; then their data. 21 = 4 options * 5 bytes + terminator.
        byte[][] values = [[16, 0, 0x0F, 0xA0, 0, 0], [2], [0], [mars]];
        byte[] tokens = [0, 1, 2, 4];
        int offset = 21;
        for (int i = 0; i < 4; i++)
        {
            w.Bytes([tokens[i], (byte)(offset >> 8), (byte)offset, 0, (byte)values[i].Length]);
            offset += values[i].Length;
        }
        w.U8(0xFF);
        foreach (byte[] v in values) w.Bytes(v);
        return w;
    }

    async Task<TdsBuf> LoginAsync(byte[] m)
    {
        int requested = (int)BitConverter.ToUInt32(m, 8);
        string Field(int at) => Encoding.Unicode.GetString(m, BitConverter.ToUInt16(m, at), BitConverter.ToUInt16(m, at + 2) * 2);
        database = Field(68);
        if (database == "") database = "postgres";
        var w = new TdsBuf();
        try
        {
            // No password is read or checked, and the login name is only logged, because the
            // PostgreSQL credentials come from pgBase. SQL Server authenticates the login.
            db = await Backend.OpenAsync(pgBase, database);
        }
        catch (Exception e)
        {
            string err = e is PostgresException pe ? pe.MessageText : e.Message;
            Program.Log($"[{database}] login failed: {err}");
            return Tds.Done(Tds.Error(w, 4060, $"Cannot open database \"{database}\": {err}", ""), 0xFD, 2, 0, 0);
        }
        Program.Log($"[{database}] login {Field(40)}");
        Tds.EnvChange(w, 1, database, "master");
        w.Token(0xE3, b => { b.U8(7); b.U8(5); b.Bytes(Tds.Collation); b.U8(0); });
        w.Token(0xAD, b => { b.U8(1); b.Bytes([0x74, 0, 0, 4]); b.BVar("Microsoft SQL Server"); b.Bytes([16, 0, 0x0F, 0xA0]); });
        if (requested >= 512 && requested <= 32767)
        {
            Tds.EnvChange(w, 4, requested.ToString(), packetSize.ToString());
            packetSize = requested;
        }
        return Tds.Done(w, 0xFD, 0, 0, 0);
    }

    async Task<TdsBuf> BatchAsync(byte[] m)
    {
        int start = (int)BitConverter.ToUInt32(m, 0); // skip ALL_HEADERS
        string sql = Encoding.Unicode.GetString(m, start, m.Length - start);
        var w = new TdsBuf();
        string err = null;
        try
        {
            (List<ResultSet> sets, int affected) = await db.BatchAsync(sql);
            foreach (ResultSet rs in sets)
            {
                Tds.WriteResultSet(w, rs);
                Tds.Done(w, 0xFD, 0x11, 0xC1, rs.Rows.Count);
            }
            Tds.Done(w, 0xFD, affected >= 0 ? 0x10 : 0, 0, Math.Max(affected, 0));
        }
        catch (Exception) when (sql.TrimStart().StartsWith("SET ", StringComparison.OrdinalIgnoreCase))
        {
            // Any failing batch that starts with SET is reported as a success, so its error never
            // reaches the client, as it would from SQL Server.
            w = Tds.Done(new TdsBuf(), 0xFD, 0, 0, 0); // SQL Server session options PostgreSQL does not know
        }
        catch (Exception e)
        {
            err = e is PostgresException pe ? pe.MessageText : e.Message;
            w = Tds.Done(Tds.Error(new TdsBuf(), 50000, err, ""), 0xFD, 2, 0, 0);
        }
        string shortSql = sql.Length > 80 ? sql[..80] + "..." : sql;
        Program.Log($"[{database}] batch {shortSql.ReplaceLineEndings(" ")}" + (err == null ? "" : " ERROR: " + err));
        return w;
    }

    async Task<TdsBuf> RpcAsync(byte[] m)
    {
        var r = new Rd(m) { P = (int)BitConverter.ToUInt32(m, 0) }; // skip ALL_HEADERS
        int nameLength = r.U16();
        // A procedure sent by id, as SqlClient can do for sp_executesql, gets a name containing a
        // space. ProcNameOk rejects that name, so the call fails as an unknown procedure, whereas
        // SQL Server runs it.
        string name = nameLength == 0xFFFF ? "proc id " + r.U16() : r.Str(nameLength);
        string proc = name.Split('.')[^1].Trim('[', ']', '"');
        var w = new TdsBuf();
        var args = new List<Arg>();
        string err = null;
        long rows = 0;
        try
        {
            r.U16(); // option flags
            while (r.P < m.Length && m[r.P] != 0xFF && m[r.P] != 0xFE)
            {
                r.Str(r.U8()); // parameter name: values are passed by position
                // Status flags are dropped and no RETURNVALUE token is written, so OUTPUT
                // parameters never come back as they do from SQL Server.
                r.U8(); // status flags
                args.Add(Tds.ReadValue(r));
            }
            if (!ProcNameOk.IsMatch(proc)) throw new InvalidOperationException($"Could not find stored procedure '{name}'.");
            List<ResultSet> sets;
            if (proc.Equals("sp_procedure_params_100_managed", StringComparison.OrdinalIgnoreCase))
            {
                string target = ((string)args[0].Value).Split('.')[^1].Trim('[', ']', '"');
                proc += " " + target;
                sets = [await db.ProcParamsAsync(target.ToLowerInvariant())];
            }
            else
            {
                sets = await db.CallAsync(proc, args);
            }
            foreach (ResultSet rs in sets)
            {
                Tds.WriteResultSet(w, rs);
                Tds.Done(w, 0xFF, 0x11, 0xC1, rs.Rows.Count);
                rows += rs.Rows.Count;
            }
            w.U8(0x79); // RETURNSTATUS
            // The return status is always 0, where SQL Server sends the procedure's RETURN value.
            w.I32(0);
            Tds.Done(w, 0xFE, 0x10, 0xE0, rows);
        }
        catch (Exception e)
        {
            err = e is PostgresException pe ? pe.MessageText : e.Message;
            w = Tds.Done(Tds.Error(new TdsBuf(), 50000, err, proc), 0xFE, 2, 0xE0, 0);
        }
        Program.Log($"[{database}] {proc} ({args.Count} params) {rows} rows" + (err == null ? "" : " ERROR: " + err));
        return w;
    }
}
