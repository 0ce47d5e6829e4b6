// SQL Server 的替身（stand-in）：在 127.0.0.1 上讲 TDS 7.4 中 Mono SqlClient 所用的部分，
// 把每条语句交给 SQLite（Microsoft.Data.Sqlite）执行。不是 SQL Server。
// 用法：SqlServer [--port 1433] [--db sqlserver.db] [--schema 建表.sql]（数据库文件新建时执行 schema）
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

var settings = new Dictionary<string, string> { ["--port"] = "1433", ["--db"] = "sqlserver.db", ["--schema"] = "" };
for (int i = 0; i + 1 < args.Length; i += 2) settings[args[i]] = args[i + 1];
string connString = new SqliteConnectionStringBuilder { DataSource = settings["--db"] }.ToString();
if (!File.Exists(settings["--db"]) && settings["--schema"].Length > 0)
{
    using var db = new SqliteConnection(connString);
    db.Open();
    using var cmd = new SqliteCommand(File.ReadAllText(settings["--schema"]), db);
    cmd.ExecuteNonQuery();
}
var listener = new TcpListener(IPAddress.Loopback, int.Parse(settings["--port"]));
listener.Start();
Console.WriteLine($"SQL Server stand-in on 127.0.0.1:{settings["--port"]}, database {settings["--db"]}");
while (true)
{
    var client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(() => new TdsSession(client, connString).Run());
}

class TdsSession(TcpClient client, string connString)
{
    const int PacketSize = 4096;
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    readonly NetworkStream net = client.GetStream();
    readonly MemoryStream reply = new();
    SqliteConnection db;

    public void Run()
    {
        using (client)
        using (db = new SqliteConnection(connString))
        {
            db.Open();
            try
            {
                while (ReadMessage(out byte type, out byte[] body))
                {
                    switch (type)
                    {
                        case 0x12: PreLogin(); break;
                        // The LOGIN7 body is never read, so any user name and password are
                        // accepted. SQL Server checks the login and refuses bad credentials.
                        case 0x10: LoginAck(); break;
                        case 0x01: Execute(Encoding.Unicode.GetString(body[AllHeaders(body)..]), null, false); break;
                        case 0x03: Rpc(body); break;
                        case 0x06: Done(0xFD, 0x0020, 0, 0); break;
                        default: return;
                    }
                    Send();
                }
            }
            catch (IOException) { }
        }
    }

    bool ReadMessage(out byte type, out byte[] body)
    {
        var message = new MemoryStream();
        byte[] header = new byte[8];
        type = 0;
        do
        {
            if (!ReadAll(header)) { body = null; return false; }
            type = header[0];
            byte[] data = new byte[(header[2] << 8 | header[3]) - 8];
            if (!ReadAll(data)) { body = null; return false; }
            message.Write(data);
        } while ((header[1] & 0x01) == 0);
        body = message.ToArray();
        return true;
    }

    bool ReadAll(byte[] buffer)
    {
        for (int read = 0, n; read < buffer.Length; read += n)
            if ((n = net.Read(buffer, read, buffer.Length - read)) == 0) return false;
        return true;
    }

    void Send()
    {
        byte[] data = reply.ToArray();
        reply.SetLength(0);
        int offset = 0, id = 1;
        do
        {
            int n = Math.Min(PacketSize - 8, data.Length - offset);
            bool last = offset + n == data.Length;
            net.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, (byte)id++, 0 });
            net.Write(data, offset, n);
            offset += n;
        } while (offset < data.Length);
    }

    static int AllHeaders(byte[] body) => BitConverter.ToInt32(body, 0);

    void PreLogin()
    {
        // VERSION, ENCRYPTION（不支持加密）, INSTOPT, THREADID, MARS
        byte[] options = { 0x00, 0, 26, 0, 6, 0x01, 0, 32, 0, 1, 0x02, 0, 33, 0, 1, 0x03, 0, 34, 0, 0, 0x04, 0, 34, 0, 1, 0xFF };
        reply.Write(options);
        reply.Write(new byte[] { 15, 0, 0x07, 0xD0, 0, 0, 0x02, 0x00, 0x00 });
    }

    void LoginAck()
    {
        // The current database is always reported as master, whatever Initial Catalog the client
        // sent. SQL Server switches to the requested database and reports that one.
        EnvChange(1, Utf16Field("master", 1), Utf16Field("master", 1));
        EnvChange(7, [5, .. Collation], [0]);
        var ack = new MemoryStream();
        ack.Write(new byte[] { 1, 0x74, 0x00, 0x00, 0x04 });
        ack.Write(Utf16Field("SQL Server stand-in", 1));
        ack.Write(new byte[] { 15, 0, 0x07, 0xD0 });
        Token(0xAD, ack.ToArray());
        EnvChange(4, Utf16Field(PacketSize.ToString(), 1), Utf16Field(PacketSize.ToString(), 1));
        Done(0xFD, 0, 0, 0);
    }

    void EnvChange(byte type, byte[] newValue, byte[] oldValue) => Token(0xE3, [type, .. newValue, .. oldValue]);

    void Token(byte token, byte[] data)
    {
        reply.WriteByte(token);
        reply.Write(BitConverter.GetBytes((ushort)data.Length));
        reply.Write(data);
    }

    static byte[] Utf16Field(string s, int lengthBytes)
    {
        byte[] text = Encoding.Unicode.GetBytes(s);
        byte[] length = lengthBytes == 1 ? [(byte)s.Length] : BitConverter.GetBytes((ushort)s.Length);
        return [.. length, .. text];
    }

    void Done(byte token, ushort status, ushort curCmd, long count)
    {
        reply.WriteByte(token);
        reply.Write(BitConverter.GetBytes(status));
        reply.Write(BitConverter.GetBytes(curCmd));
        reply.Write(BitConverter.GetBytes(count));
    }

    // RPC：sp_executesql（ProcID 10 或名字），参数为 @stmt、@params 以及各个值
    void Rpc(byte[] body)
    {
        int p = AllHeaders(body);
        int nameLength = BitConverter.ToUInt16(body, p);
        p += 2;
        if (nameLength == 0xFFFF) p += 2; else p += nameLength * 2;
        p += 2;
        var values = new List<(string Name, object Value)>();
        while (p < body.Length)
        {
            string name = Encoding.Unicode.GetString(body, p + 1, body[p] * 2);
            p += 1 + body[p] * 2 + 1;
            values.Add((name, ReadValue(body, ref p)));
        }
        var parameters = values.Skip(2).Select(v => new SqliteParameter(v.Name, v.Value ?? DBNull.Value)).ToList();
        // The first parameter runs as the statement, whatever procedure name was sent, and the
        // second (the declarations) is dropped. SQL Server executes the named procedure.
        Execute((string)values[0].Value, parameters, true);
    }

    static object ReadValue(byte[] body, ref int p)
    {
        byte type = body[p++];
        switch (type)
        {
            case 0x26: // INTN
                p++;
                int length = body[p++];
                long number = length switch { 0 => 0, 1 => body[p], 2 => BitConverter.ToInt16(body, p), 4 => BitConverter.ToInt32(body, p), _ => BitConverter.ToInt64(body, p) };
                p += length;
                return length == 0 ? null : number;
            case 0xE7: // NVARCHAR
            case 0xEF: // NCHAR
                int max = BitConverter.ToUInt16(body, p);
                p += 2 + Collation.Length;
                if (max != 0xFFFF)
                {
                    int size = BitConverter.ToUInt16(body, p);
                    p += 2;
                    if (size == 0xFFFF) return null;
                    p += size;
                    return Encoding.Unicode.GetString(body, p - size, size);
                }
                long total = BitConverter.ToInt64(body, p);
                p += 8;
                if (total == -1) return null;
                var text = new MemoryStream();
                for (int chunk; (chunk = BitConverter.ToInt32(body, p)) > 0; p += chunk)
                    text.Write(body, p += 4, chunk);
                p += 4;
                return Encoding.Unicode.GetString(text.ToArray());
            default:
                // Only INTN and NCHAR/NVARCHAR parameters are decoded here, and any other type
                // throws. SQL Server accepts every TDS parameter type, such as DATETIME or
                // DECIMAL.
                throw new NotSupportedException($"parameter type 0x{type:X2}");
        }
    }

    void Execute(string sql, List<SqliteParameter> parameters, bool rpc)
    {
        byte done = rpc ? (byte)0xFF : (byte)0xFD;
        // The text runs as SQLite SQL. Only a leading SELECT TOP n is rewritten, to LIMIT n, and
        // any other T-SQL syntax goes to SQLite unchanged instead of being handled as SQL Server
        // would.
        using var cmd = new SqliteCommand(TopToLimit(sql), db);
        if (parameters != null) cmd.Parameters.AddRange(parameters);
        ushort status = 0;
        try
        {
            using var reader = cmd.ExecuteReader();
            do
            {
                if (reader.FieldCount > 0) ResultSet(reader, done);
            } while (reader.NextResult());
            if (Regex.IsMatch(sql, @"^\s*(insert|update|delete|replace)\b", RegexOptions.IgnoreCase | RegexOptions.Multiline))
                Done(done, 0x10, 0xC3, reader.RecordsAffected);
            else if (!rpc) Done(done, 0, 0, 0);
        }
        catch (SqliteException ex)
        {
            var error = new MemoryStream();
            // Errors are numbered 50000 plus the SQLite error code, at severity 16. SQL Server
            // sends its own error number and severity.
            error.Write(BitConverter.GetBytes(50000 + ex.SqliteErrorCode));
            error.Write(new byte[] { 1, 16 });
            error.Write(Utf16Field(ex.Message, 2));
            error.Write(Utf16Field("stand-in", 1));
            error.Write(new byte[] { 0, 1, 0, 0, 0 });
            Token(0xAA, error.ToArray());
            status = 0x02;
            if (!rpc) Done(done, status, 0, 0);
        }
        if (rpc)
        {
            reply.WriteByte(0x79);
            reply.Write(BitConverter.GetBytes(0));
            Done(0xFE, status, 0xE0, 0);
        }
    }

    static string TopToLimit(string sql)
    {
        var top = Regex.Match(sql, @"^\s*select\s+top\s+(\d+)\s+(.*?)[\s;]*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        return top.Success ? $"select {top.Groups[2].Value} limit {top.Groups[1].Value}" : sql;
    }

    // 列：整数为 BIGINT、实数为 FLOAT（均可为 NULL），其余为 NVARCHAR(MAX)
    void ResultSet(SqliteDataReader reader, byte done)
    {
        var rows = new List<object[]>();
        while (reader.Read())
        {
            var row = new object[reader.FieldCount];
            reader.GetValues(row);
            rows.Add(row);
        }
        var kinds = new char[reader.FieldCount];
        reply.WriteByte(0x81);
        reply.Write(BitConverter.GetBytes((ushort)kinds.Length));
        for (int i = 0; i < kinds.Length; i++)
        {
            var present = rows.Select(r => r[i]).Where(v => v is not DBNull).ToList();
            string declared = reader.GetDataTypeName(i).ToUpperInvariant();
            kinds[i] = present.Any(v => v is not long and not double) ? 'S'
                : present.Any(v => v is double) ? 'F'
                : present.Count > 0 || declared.Contains("INT") ? 'I'
                : Regex.IsMatch(declared, "REAL|FLOA|DOUB") ? 'F' : 'S';
            reply.Write(new byte[] { 0, 0, 0, 0, 0x01, 0x00 });
            reply.Write(kinds[i] switch { 'I' => new byte[] { 0x26, 8 }, 'F' => new byte[] { 0x6D, 8 }, _ => [0xE7, 0xFF, 0xFF, .. Collation] });
            reply.Write(Utf16Field(reader.GetName(i), 1));
        }
        foreach (var row in rows)
        {
            reply.WriteByte(0xD1);
            for (int i = 0; i < kinds.Length; i++)
            {
                object v = row[i];
                if (kinds[i] != 'S')
                {
                    reply.WriteByte((byte)(v is DBNull ? 0 : 8));
                    if (v is not DBNull) reply.Write(kinds[i] == 'I' ? BitConverter.GetBytes(Convert.ToInt64(v)) : BitConverter.GetBytes(Convert.ToDouble(v)));
                    continue;
                }
                if (v is DBNull) { reply.Write(BitConverter.GetBytes(-1L)); continue; }
                byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture));
                reply.Write(BitConverter.GetBytes((long)text.Length));
                if (text.Length > 0) { reply.Write(BitConverter.GetBytes(text.Length)); reply.Write(text); }
                reply.Write(BitConverter.GetBytes(0));
            }
        }
        Done(done, 0x11, 0xC1, rows.Count);
    }
}
