// Stand-in for GP's SQL Server: a TDS (SQL Server wire protocol) front end on PostgreSQL.
// It is not part of the plug-in. This file runs the calls on PostgreSQL through Npgsql.
using System.Data;
using System.Globalization;
using System.Text.RegularExpressions;
using Npgsql;
using NpgsqlTypes;

namespace GPServer;

sealed class Col(string name, SqlDbType kind, string pgType = "")
{
    public string Name = name, PgType = pgType;
    public SqlDbType Kind = kind;
    public int Scale;
}

sealed class ResultSet
{
    public readonly List<Col> Cols = new();
    public readonly List<object[]> Rows = new();
}

record struct Arg(object Value, NpgsqlDbType? Type);

sealed class Backend(NpgsqlConnection conn) : IDisposable
{
    public static async Task<Backend> OpenAsync(string connectionString, string database)
    {
        var conn = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(connectionString) { Database = database, Pooling = false }.ConnectionString);
        await conn.OpenAsync();
        return new Backend(conn);
    }

    public void Dispose() => conn.Dispose();

    async Task ReadyAsync()
    {
        if (conn.State != ConnectionState.Open)
        {
            await conn.CloseAsync();
            await conn.OpenAsync();
        }
    }

    // X(@a, @b) -> SELECT * FROM x($1, $2), in a transaction so returned cursors can be fetched.
    public async Task<List<ResultSet>> CallAsync(string function, List<Arg> args)
    {
        await ReadyAsync();
        await using NpgsqlTransaction tx = await conn.BeginTransactionAsync();
        string placeholders = string.Join(", ", args.Select((_, i) => "$" + (i + 1)));
        await using var cmd = new NpgsqlCommand($"SELECT * FROM {function}({placeholders})", conn, tx);
        foreach (Arg a in args)
        {
            var p = new NpgsqlParameter { Value = a.Value ?? DBNull.Value };
            if (a.Type is NpgsqlDbType t) p.NpgsqlDbType = t;
            cmd.Parameters.Add(p);
        }
        var results = new List<ResultSet>();
        ResultSet first;
        await using (NpgsqlDataReader reader = await cmd.ExecuteReaderAsync()) first = await ReadSetAsync(reader);
        if (first != null && first.Cols.Count == 1 && first.Cols[0].PgType == "refcursor")
        {
            foreach (object[] row in first.Rows)
            {
                if (row[0] is not string cursor) continue;
                await using var fetch = new NpgsqlCommand($"FETCH ALL FROM \"{cursor.Replace("\"", "\"\"")}\"", conn, tx);
                await using NpgsqlDataReader reader = await fetch.ExecuteReaderAsync();
                results.Add(await ReadSetAsync(reader));
            }
        }
        else if (first != null)
        {
            results.Add(first);
        }
        await tx.CommitAsync();
        return results;
    }

    public async Task<(List<ResultSet>, int)> BatchAsync(string sql)
    {
        await ReadyAsync();
        await using var cmd = new NpgsqlCommand(sql, conn);
        await using NpgsqlDataReader reader = await cmd.ExecuteReaderAsync();
        var results = new List<ResultSet>();
        do
        {
            ResultSet rs = await ReadSetAsync(reader);
            if (rs != null) results.Add(rs);
        } while (await reader.NextResultAsync());
        return (results, reader.RecordsAffected);
    }

    // Buffers one result; null when there is none (no columns, or a function returning void).
    static async Task<ResultSet> ReadSetAsync(NpgsqlDataReader reader)
    {
        if (reader.FieldCount == 0 || reader.FieldCount == 1 && reader.GetDataTypeName(0) == "void")
        {
            while (await reader.ReadAsync()) { }
            return null;
        }
        var rs = new ResultSet();
        var isString = new bool[reader.FieldCount];
        for (int i = 0; i < reader.FieldCount; i++)
        {
            string pgType = reader.GetDataTypeName(i);
            Type t = reader.GetFieldType(i);
            isString[i] = t == typeof(string);
            // Only int, smallint, bigint, bit, decimal and date columns keep a kind of their own
            // here; every other PostgreSQL type is sent as nvarchar text, where SQL Server would
            // describe each result column by its declared type.
            SqlDbType kind = t == typeof(int) ? SqlDbType.Int : t == typeof(short) ? SqlDbType.SmallInt : t == typeof(long) ? SqlDbType.BigInt
                : t == typeof(bool) ? SqlDbType.Bit : t == typeof(decimal) ? SqlDbType.Decimal
                : t == typeof(DateTime) || t == typeof(DateOnly) ? SqlDbType.DateTime : SqlDbType.NVarChar;
            var col = new Col(reader.GetName(i), kind, pgType);
            Match typmod = Regex.Match(pgType, @"^numeric\(\d+,(\d+)\)$");
            if (typmod.Success) col.Scale = int.Parse(typmod.Groups[1].Value);
            rs.Cols.Add(col);
        }
        while (await reader.ReadAsync())
        {
            var row = new object[reader.FieldCount];
            for (int i = 0; i < row.Length; i++)
            {
                if (reader.IsDBNull(i)) continue;
                Col col = rs.Cols[i];
                row[i] = col.Kind switch
                {
                    SqlDbType.DateTime => reader.GetFieldValue<DateTime>(i),
                    SqlDbType.NVarChar => isString[i] ? reader.GetString(i) : Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture),
                    _ => reader.GetValue(i),
                };
                if (row[i] is decimal d) col.Scale = Math.Min(38, Math.Max(col.Scale, d.Scale));
            }
            rs.Rows.Add(row);
        }
        return rs;
    }

    // What SqlCommandBuilder.DeriveParameters reads from sp_procedure_params_100_managed:
    // @RETURN_VALUE first, then the function's input parameters in order.
    public async Task<ResultSet> ProcParamsAsync(string function)
    {
        var rs = new ResultSet();
        foreach (var (name, kind) in new[]
        {
            ("PARAMETER_NAME", SqlDbType.NVarChar), ("PARAMETER_TYPE", SqlDbType.SmallInt), ("MANAGED_DATA_TYPE", SqlDbType.SmallInt),
            ("CHARACTER_MAXIMUM_LENGTH", SqlDbType.Int), ("NUMERIC_PRECISION", SqlDbType.SmallInt), ("NUMERIC_SCALE", SqlDbType.SmallInt),
            ("TYPE_CATALOG_NAME", SqlDbType.NVarChar), ("TYPE_SCHEMA_NAME", SqlDbType.NVarChar), ("TYPE_NAME", SqlDbType.NVarChar),
            ("XML_CATALOGNAME", SqlDbType.NVarChar), ("XML_SCHEMANAME", SqlDbType.NVarChar), ("XML_SCHEMACOLLECTIONNAME", SqlDbType.NVarChar),
            ("SS_DATETIME_PRECISION", SqlDbType.Int),
        })
        {
            rs.Cols.Add(new Col(name, kind));
        }
        await ReadyAsync();
        await using var cmd = new NpgsqlCommand(
            """
            SELECT n.name, t.typname, p.n
            FROM (SELECT oid, proallargtypes, proargtypes, proargnames, proargmodes, 1 AS n
                  FROM pg_proc WHERE proname = $1 ORDER BY oid DESC LIMIT 1) p
            LEFT JOIN LATERAL unnest(coalesce(p.proallargtypes, p.proargtypes::oid[]), p.proargnames, p.proargmodes::text[])
                WITH ORDINALITY AS n(typ, name, mode, ord) ON coalesce(n.mode, 'i') IN ('i', 'b')
            LEFT JOIN pg_type t ON t.oid = n.typ
            ORDER BY n.ord
            """, conn);
        cmd.Parameters.Add(new NpgsqlParameter { Value = function });
        await using NpgsqlDataReader reader = await cmd.ExecuteReaderAsync();
        int position = 0;
        while (await reader.ReadAsync())
        {
            if (position == 0) rs.Rows.Add(ParamRow("@RETURN_VALUE", 4, SqlDbType.Int, "int"));
            position++;
            if (reader.IsDBNull(1)) continue; // a function without parameters
            string name = reader.IsDBNull(0) || reader.GetString(0) == "" ? "@p" + position : "@" + reader.GetString(0);
            // Only int4 and numeric get a type of their own; any other parameter is reported as
            // nvarchar of size 0, and every decimal as precision 19 and scale 5, whereas SQL
            // Server's sp_procedure_params_100_managed reports each parameter's declared type,
            // length, precision and scale.
            object[] row = reader.GetString(1) switch
            {
                "int4" => ParamRow(name, 1, SqlDbType.Int, "int"),
                "numeric" => ParamRow(name, 1, SqlDbType.Decimal, "decimal"),
                _ => ParamRow(name, 1, SqlDbType.NVarChar, "nvarchar"),
            };
            rs.Rows.Add(row);
        }
        return rs;
    }

    // PARAMETER_TYPE: 1 input, 4 return value. MANAGED_DATA_TYPE: the SqlDbType as a number. Size 0 means (max).
    static object[] ParamRow(string name, short direction, SqlDbType sqlDbType, string typeName) =>
    [
        name, direction, (short)sqlDbType, sqlDbType == SqlDbType.NVarChar ? 0 : null, (short)(sqlDbType == SqlDbType.Decimal ? 19 : 0), (short)(sqlDbType == SqlDbType.Decimal ? 5 : 0),
        null, null, typeName, null, null, null, null,
    ];
}
