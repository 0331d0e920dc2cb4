// Stand-in for SQL Server: a small TDS 7.4 server on 127.0.0.1, written from the MS-TDS
// specification, that speaks enough of the protocol for Microsoft.Data.SqlClient. It accepts one
// user name and password and hands each SQL batch to SQLite, which does the real work.
using System.Buffers.Binary;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServer;

public sealed class TdsServer : IDisposable
{
    private const int PacketSize = 4096;
    // PRELOGIN answer: VERSION (6 bytes at 11) and ENCRYPTION (1 byte at 17) = ENCRYPT_ON.
    private static readonly byte[] PreloginAnswer = [0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 1];
    // LCID 0x0409, case and accent flags, sort id 52: SQL_Latin1_General_CP1_CI_AS.
    private static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34];

    private readonly TcpListener _listener;
    private readonly string _user, _password, _connectionString;
    private readonly X509Certificate2 _certificate;

    public TdsServer(int port, string user, string password, string file)
    {
        (_user, _password) = (user, password);
        _connectionString = new SqliteConnectionStringBuilder { DataSource = file }.ToString();
        var request = new CertificateRequest("CN=localhost", RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        _certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
        // Listens on the loopback address only, whereas SQL Server can also accept connections
        // from other machines.
        _listener = new TcpListener(IPAddress.Loopback, port);
        _listener.Start();
        _ = AcceptAsync();
    }

    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

    public void Dispose() => _listener.Stop();

    private async Task AcceptAsync()
    {
        while (true)
        {
            TcpClient client;
            try { client = await _listener.AcceptTcpClientAsync(); }
            catch { return; }
            _ = Task.Run(() => Serve(client));
        }
    }

    private void Serve(TcpClient client)
    {
        using var _ = client;
        var network = client.GetStream();
        ReadMessage(network);
        WriteMessage(network, 0x04, PreloginAnswer);
        var tds = new PreloginStream(network);
        // TLS 1.2: under 1.3 the server writes session tickets after the handshake, still wrapped.
        using var tls = new SslStream(tds);
        tls.AuthenticateAsServer(new SslServerAuthenticationOptions { ServerCertificate = _certificate, EnabledSslProtocols = SslProtocols.Tls12 });
        tds.Wrapping = false;
        if (!Login(tls, ReadMessage(tls)!))
            return;

        using var db = new SqliteConnection(_connectionString);
        db.Open();
        db.CreateFunction("LEN", (string? s) => s?.TrimEnd().Length);
        while (ReadMessage(tls) is { } batch)
            Answer(tls, db, batch);
    }

    /// <summary>
    /// LOGIN7: user name and password stand at the offsets that the fixed part gives; the password's
    /// bytes are XORed with 0xA5 and their nibbles swapped. Answers LOGINACK, or ERROR 18456.
    /// </summary>
    private bool Login(Stream s, byte[] login)
    {
        int at = U16(login, 44), length = 2 * U16(login, 46);
        for (var i = at; i < at + length; i++)
        {
            var b = login[i] ^ 0xA5;
            login[i] = (byte)((b << 4) | (b >> 4));
        }
        string Field(int offset) => Encoding.Unicode.GetString(login, U16(login, offset), 2 * U16(login, offset + 2));
        var user = Field(40);
        // Only the one user name and password given at start are accepted, and the requested
        // database is not read, unlike SQL Server, which checks its own logins and opens the named
        // database.
        var accepted = user == _user && Field(44) == _password;

        var w = new BinaryWriter(new MemoryStream());
        if (accepted)
        {
            Token(w, 0xAD, t =>
            {
                t.Write((byte)1);
                t.Write(new byte[] { 0x74, 0, 0, 4 });
                BVarChar(t, "SQLite stand-in");
                t.Write(new byte[] { 16, 0, 0, 0 });
            });
            Done(w, 0, 0, 0);
        }
        else
        {
            Error(w, 18456, 14, $"Login failed for user '{user}'.");
            Done(w, 0x02, 0, 0);
        }
        WriteMessage(s, 0x04, ((MemoryStream)w.BaseStream).ToArray());
        return accepted;
    }

    /// <summary>
    /// SQLBatch: each result set as COLMETADATA (types chosen from the values), ROWs and DONE, then a
    /// DONE with the rows affected; a SQLite error as ERROR and DONE with the error bit.
    /// </summary>
    private static void Answer(Stream s, SqliteConnection db, byte[] batch)
    {
        // ALL_HEADERS comes first; its first DWORD is its own length.
        var skip = (int)BinaryPrimitives.ReadUInt32LittleEndian(batch);
        var sql = Encoding.Unicode.GetString(batch, skip, batch.Length - skip);
        // Apart from renaming ISNULL calls, the batch goes to SQLite as written, so T-SQL syntax
        // that SQLite lacks fails here where SQL Server would run it.
        sql = Regex.Replace(sql, @"\bISNULL\(", "IFNULL(", RegexOptions.IgnoreCase);

        var w = new BinaryWriter(new MemoryStream());
        try
        {
            using var command = new SqliteCommand(sql, db);
            using var reader = command.ExecuteReader();
            do
            {
                if (reader.FieldCount == 0)
                    continue;
                var rows = new List<object[]>();
                while (reader.Read())
                {
                    var row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    rows.Add(row);
                }
                // Each column's type comes from its first non-null value, and a column that is
                // empty or all NULL is sent as text, whereas SQL Server reports the declared
                // column type.
                var types = Enumerable.Range(0, reader.FieldCount)
                    .Select(i => rows.Select(r => r[i]).FirstOrDefault(v => v is not DBNull)?.GetType() ?? typeof(string)).ToArray();
                Columns(w, reader, types);
                foreach (var row in rows)
                    Row(w, row, types);
                Done(w, 0x11, 0xC1, rows.Count);
            } while (reader.NextResult());
            var affected = reader.RecordsAffected;
            Done(w, affected < 0 ? 0 : 0x10, 0, Math.Max(affected, 0));
        }
        catch (SqliteException e)
        {
            // The error number is SQLite's error code and the severity is fixed at 16, not the
            // number and severity SQL Server would give.
            Error(w, e.SqliteErrorCode, 16, e.Message);
            Done(w, 0x02, 0, 0);
        }
        WriteMessage(s, 0x04, ((MemoryStream)w.BaseStream).ToArray());
    }

    private static void Columns(BinaryWriter w, SqliteDataReader reader, Type[] types)
    {
        w.Write((byte)0x81);
        w.Write((ushort)types.Length);
        for (var i = 0; i < types.Length; i++)
        {
            // UserType, then the flags (nullable), the TYPE_INFO and the name.
            w.Write(0u);
            w.Write((ushort)1);
            // Only 8-byte integers, 8-byte floats and variable-length text or binary are ever
            // reported, so types such as int, bit, decimal or datetime never reach the client.
            if (types[i] == typeof(long))
                w.Write(new byte[] { 0x26, 8 });
            else if (types[i] == typeof(double))
                w.Write(new byte[] { 0x6D, 8 });
            else
            {
                w.Write(types[i] == typeof(byte[]) ? (byte)0xA5 : (byte)0xE7);
                w.Write((ushort)8000);
                if (types[i] != typeof(byte[]))
                    w.Write(Collation);
            }
            BVarChar(w, reader.GetName(i));
        }
    }

    private static void Row(BinaryWriter w, object[] row, Type[] types)
    {
        w.Write((byte)0xD1);
        for (var i = 0; i < row.Length; i++)
        {
            var value = row[i];
            if (types[i] == typeof(long) || types[i] == typeof(double))
            {
                w.Write(value is DBNull ? (byte)0 : (byte)8);
                if (value is DBNull) continue;
                if (types[i] == typeof(long)) w.Write(Convert.ToInt64(value));
                else w.Write(Convert.ToDouble(value));
            }
            else if (value is DBNull)
                w.Write(ushort.MaxValue);
            else
            {
                var bytes = value as byte[] ?? Encoding.Unicode.GetBytes(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture)!);
                w.Write((ushort)bytes.Length);
                w.Write(bytes);
            }
        }
    }

    private static void Done(BinaryWriter w, int status, int command, long count)
    {
        w.Write((byte)0xFD);
        w.Write((ushort)status);
        w.Write((ushort)command);
        w.Write(count);
    }

    private static void Error(BinaryWriter w, int number, byte severity, string message) => Token(w, 0xAA, t =>
    {
        t.Write(number);
        t.Write((byte)1);
        t.Write(severity);
        t.Write((ushort)message.Length);
        t.Write(Encoding.Unicode.GetBytes(message));
        BVarChar(t, "");
        BVarChar(t, "");
        t.Write(1);
    });

    private static void Token(BinaryWriter w, byte type, Action<BinaryWriter> body)
    {
        var data = new MemoryStream();
        body(new BinaryWriter(data));
        w.Write(type);
        w.Write((ushort)data.Length);
        w.Write(data.ToArray());
    }

    private static void BVarChar(BinaryWriter w, string text)
    {
        w.Write((byte)text.Length);
        w.Write(Encoding.Unicode.GetBytes(text));
    }

    private static int U16(byte[] data, int at) => BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(at));

    /// <summary>
    /// Reads the packets of one message up to the one marked end of message; null when the client
    /// has closed. A pooled reconnect only sets the reset bit (status 0x09), which needs no answer.
    /// </summary>
    private static byte[]? ReadMessage(Stream s)
    {
        var data = new MemoryStream();
        var header = new byte[8];
        while (true)
        {
            if (s.ReadAtLeast(header, 8, false) < 8)
                return null;
            var body = new byte[BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2)) - 8];
            s.ReadExactly(body);
            data.Write(body);
            if ((header[1] & 0x01) != 0)
                return data.ToArray();
        }
    }

    internal static void WriteMessage(Stream s, byte type, byte[] data)
    {
        const int room = PacketSize - 8;
        for (var at = 0; at == 0 || at < data.Length; at += room)
        {
            var size = Math.Min(room, data.Length - at);
            var header = new byte[] { type, (byte)(at + size >= data.Length ? 1 : 0), 0, 0, 0, 0, (byte)(at / room + 1), 0 };
            BinaryPrimitives.WriteUInt16BigEndian(header.AsSpan(2), (ushort)(size + 8));
            s.Write(header);
            s.Write(data, at, size);
        }
        s.Flush();
    }
}

/// <summary>
/// Carries the TLS handshake inside PRELOGIN packets (type 0x12) both ways until Wrapping is
/// turned off; then the TLS stream goes straight through.
/// </summary>
internal sealed class PreloginStream(Stream inner) : Stream
{
    public bool Wrapping = true;
    private int _left;

    public override int Read(byte[] buffer, int offset, int count)
    {
        if (!Wrapping)
            return inner.Read(buffer, offset, count);
        if (_left == 0)
        {
            var header = new byte[8];
            inner.ReadExactly(header);
            _left = BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2)) - 8;
        }
        var read = inner.Read(buffer, offset, Math.Min(count, _left));
        _left -= read;
        return read;
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
        if (Wrapping)
            TdsServer.WriteMessage(inner, 0x12, buffer[offset..(offset + count)]);
        else
            inner.Write(buffer, offset, count);
    }

    public override void Flush() => inner.Flush();
    public override bool CanRead => true;
    public override bool CanWrite => true;
    public override bool CanSeek => false;
    public override long Length => throw new NotSupportedException();
    public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
    public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
    public override void SetLength(long value) => throw new NotSupportedException();
}
