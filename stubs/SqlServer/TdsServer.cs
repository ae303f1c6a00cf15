// Stand-in for the SQL Server instance that UC Export connects to, which this machine lacks. It
// speaks as much TDS 7.4 as System.Data.SqlClient uses for UC Export's calls: PRELOGIN (no
// encryption), LOGIN7 with one SQL login, SQL batches, and RPC requests (sp_executesql and
// sp_databases). Each database is a SQLite file <name>.db in the data folder, reached through
// Mono.Data.Sqlite, and the SQL runs on it as it is sent. BACKUP DATABASE [name] TO DISK = @path
// appends the database's file to that path, or replaces the file WITH FORMAT.
//
// Usage: mono SqlServer.exe DATAFOLDER LOGIN PASSWORD [PORT]   (PORT defaults to 1433)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Mono.Data.Sqlite;

namespace SqlServer
{
    /// <summary>
    /// An error returned to the client as an ERROR token, so that SqlClient raises SqlException.
    /// </summary>
    class SqlError : Exception
    {
        public readonly int Number;
        public readonly byte Class;

        public SqlError(int number, byte errorClass, string message) : base(message)
        {
            Number = number;
            Class = errorClass;
        }
    }

    public class TdsServer
    {
        // SQL_Latin1_General_CP1_CI_AS
        static readonly byte[] collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10;

        readonly string dataFolder, login, password;
        readonly TcpListener listener;

        public TdsServer(string dataFolder, string login, string password, int port)
        {
            this.dataFolder = dataFolder;
            this.login = login;
            this.password = password;
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        static void Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("Usage: mono SqlServer.exe DATAFOLDER LOGIN PASSWORD [PORT]");
                Environment.Exit(2);
            }
            TdsServer server = new TdsServer(args[0], args[1], args[2], args.Length > 3 ? int.Parse(args[3]) : 1433);
            server.Start();
            Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1,{server.Port}");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Makes UCServer.db from UCServer.sql beside this program when the data folder lacks it,
        /// then accepts connections, one thread each.
        /// </summary>
        public void Start()
        {
            Directory.CreateDirectory(dataFolder);
            string seed = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UCServer.sql");
            if (!File.Exists(DatabaseFile("UCServer")) && File.Exists(seed))
            {
                using (SqliteConnection db = Open("UCServer"))
                using (SqliteCommand cmd = new SqliteCommand(File.ReadAllText(seed), db))
                {
                    cmd.ExecuteNonQuery();
                }
            }
            listener.Start();
            new Thread(delegate ()
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = listener.AcceptTcpClient();
                        new Thread(delegate () { Serve(client); }) { IsBackground = true }.Start();
                    }
                }
                catch (SocketException)
                {
                    // Stop was called.
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Stop();
        }

        string DatabaseFile(string name)
        {
            return Path.Combine(dataFolder, name + ".db");
        }

        SqliteConnection Open(string name)
        {
            SqliteConnection db = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = name == null ? ":memory:" : DatabaseFile(name) }.ConnectionString);
            db.Open();
            return db;
        }

        void Serve(TcpClient client)
        {
            SqliteConnection db = null;
            try
            {
                using (client)
                using (NetworkStream stream = client.GetStream())
                {
                    int packetSize = 4096;
                    byte type;
                    byte[] message;
                    while ((message = ReadMessage(stream, out type)) != null)
                    {
                        MemoryStream reply = new MemoryStream();
                        BinaryWriter w = new BinaryWriter(reply, Encoding.Unicode);
                        switch (type)
                        {
                            case 0x12:
                                // PRELOGIN: VERSION, ENCRYPTION (not supported), INSTOPT, MARS (off).
                                w.Write(new byte[] { 0x00, 0, 21, 0, 6, 0x01, 0, 27, 0, 1, 0x02, 0, 28, 0, 1, 0x04, 0, 29, 0, 1, 0xFF });
                                w.Write(new byte[] { 11, 0, 0, 0, 0, 0, 0x02, 0x00, 0x00 });
                                break;
                            case 0x10:
                                db = Login(message, w, ref packetSize);
                                break;
                            case 0x01:
                                Batch(db, message, w);
                                break;
                            case 0x03:
                                Rpc(db, message, w);
                                break;
                            default:
                                throw new InvalidDataException($"Packet type {type} is not supported.");
                        }
                        Send(stream, reply.ToArray(), packetSize);
                        if (type == 0x10 && db == null)
                        {
                            return;
                        }
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is InvalidDataException || ex is ObjectDisposedException)
            {
                Console.Error.WriteLine($"Connection closed: {ex.Message}");
            }
            finally
            {
                db?.Dispose();
            }
        }

        /// <summary>
        /// Reads one message, which may span several packets; null when the client has gone.
        /// </summary>
        static byte[] ReadMessage(Stream stream, out byte type)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            do
            {
                if (!ReadFully(stream, header, header.Length))
                {
                    return null;
                }
                type = header[0];
                byte[] payload = new byte[(header[2] << 8 | header[3]) - 8];
                if (!ReadFully(stream, payload, payload.Length))
                {
                    return null;
                }
                message.Write(payload, 0, payload.Length);
            }
            while ((header[1] & 0x01) == 0);
            return message.ToArray();
        }

        static bool ReadFully(Stream stream, byte[] buffer, int count)
        {
            for (int read = 0, n; read < count; read += n)
            {
                if ((n = stream.Read(buffer, read, count - read)) == 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Sends a reply as tabular result packets of at most the negotiated packet size.
        /// </summary>
        static void Send(Stream stream, byte[] reply, int packetSize)
        {
            int offset = 0;
            byte packetId = 1;
            do
            {
                int length = Math.Min(packetSize - 8, reply.Length - offset);
                bool last = offset + length == reply.Length;
                byte[] packet = new byte[length + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)(packet.Length >> 8);
                packet[3] = (byte)packet.Length;
                packet[6] = packetId++;
                Buffer.BlockCopy(reply, offset, packet, 8, length);
                stream.Write(packet, 0, packet.Length);
                offset += length;
            }
            while (offset < reply.Length);
        }

        /// <summary>
        /// Checks LOGIN7's login, password and Initial Catalog. Returns the session's database,
        /// or null after writing the error when the login fails.
        /// </summary>
        SqliteConnection Login(byte[] message, BinaryWriter w, ref int packetSize)
        {
            Func<int, string> field = at => Encoding.Unicode.GetString(message, BitConverter.ToUInt16(message, at), BitConverter.ToUInt16(message, at + 2) * 2);
            int requestedSize = BitConverter.ToInt32(message, 8);
            string user = field(40);
            // The client swaps each password byte's nibbles, then XORs it with 0xA5.
            int passwordAt = BitConverter.ToUInt16(message, 44);
            byte[] passwordBytes = new byte[BitConverter.ToUInt16(message, 46) * 2];
            for (int i = 0; i < passwordBytes.Length; i++)
            {
                int b = message[passwordAt + i] ^ 0xA5;
                passwordBytes[i] = (byte)((b >> 4) | (b << 4));
            }
            string database = field(68);
            if (user != login || Encoding.Unicode.GetString(passwordBytes) != password)
            {
                Error(w, new SqlError(18456, 14, $"Login failed for user '{user}'."));
                Done(w, 0xFD, DoneError, 0);
                return null;
            }
            if (database != "" && !File.Exists(DatabaseFile(database)))
            {
                Error(w, new SqlError(4060, 11, $"Cannot open database \"{database}\" requested by the login. The login failed."));
                Done(w, 0xFD, DoneError, 0);
                return null;
            }
            if (requestedSize >= 512)
            {
                packetSize = requestedSize;
            }
            EnvChange(w, 1, database == "" ? "master" : database, "master");
            Token(w, 0xE3, t =>
            {
                t.Write((byte)7);
                t.Write((byte)collation.Length);
                t.Write(collation);
                t.Write((byte)0);
            });
            Token(w, 0xAD, t =>
            {
                t.Write((byte)1);
                t.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
                BVarChar(t, "SQL Server stand-in");
                t.Write(new byte[] { 11, 0, 0, 0 });
            });
            EnvChange(w, 4, packetSize.ToString(CultureInfo.InvariantCulture), "4096");
            Done(w, 0xFD, 0, 0);
            // With no Initial Catalog the session gets an empty in-memory SQLite database, though
            // the client is told master. SQL Server would open the login's default database with
            // its system views.
            return Open(database == "" ? null : database);
        }

        void Batch(SqliteConnection db, byte[] message, BinaryWriter w)
        {
            // The text follows ALL_HEADERS, whose first four bytes give its length.
            int headers = BitConverter.ToInt32(message, 0);
            string sql = Encoding.Unicode.GetString(message, headers, message.Length - headers);
            try
            {
                Execute(db, sql, new Dictionary<string, object>(), w, 0xFD);
            }
            catch (Exception ex)
            {
                Failed(w, ex);
                Done(w, 0xFD, DoneError, 0);
            }
        }

        /// <summary>
        /// Runs an RPC request: sp_executesql by its id or name, or sp_databases by name.
        /// </summary>
        void Rpc(SqliteConnection db, byte[] message, BinaryWriter w)
        {
            try
            {
                int pos = BitConverter.ToInt32(message, 0);
                int nameLength = BitConverter.ToUInt16(message, pos);
                pos += 2;
                string procedure;
                if (nameLength == 0xFFFF)
                {
                    // Only procedure id 10 is recognised, and any other well-known id becomes an
                    // empty name and error 2812. SQL Server also accepts the other ids, such as
                    // sp_prepare and sp_execute.
                    procedure = BitConverter.ToUInt16(message, pos) == 10 ? "sp_executesql" : "";
                    pos += 2;
                }
                else
                {
                    procedure = Encoding.Unicode.GetString(message, pos, nameLength * 2);
                    pos += nameLength * 2;
                }
                pos += 2;
                List<KeyValuePair<string, object>> parameters = new List<KeyValuePair<string, object>>();
                while (pos < message.Length)
                {
                    string name = Encoding.Unicode.GetString(message, pos + 1, message[pos] * 2);
                    pos += 1 + message[pos] * 2 + 1;
                    parameters.Add(new KeyValuePair<string, object>(name, ReadValue(message, ref pos)));
                }
                switch (procedure.ToLowerInvariant())
                {
                    case "sp_executesql":
                        // @stmt, then @params (the declarations), then the parameters themselves.
                        Execute(db, Convert.ToString(parameters[0].Value), parameters.Skip(2).ToDictionary(p => p.Key, p => p.Value), w, 0xFF);
                        break;
                    case "sp_databases":
                        // Only the DATABASE_NAME column is sent, where SQL Server's sp_databases
                        // also returns DATABASE_SIZE and REMARKS.
                        Result(w, new[] { "DATABASE_NAME" }, Directory.GetFiles(dataFolder, "*.db").Select(file => new object[] { Path.GetFileNameWithoutExtension(file) }).OrderBy(row => (string)row[0], StringComparer.OrdinalIgnoreCase).ToList(), 0xFF);
                        break;
                    default:
                        throw new SqlError(2812, 16, $"Could not find stored procedure '{procedure}'.");
                }
                // RETURNSTATUS 0
                w.Write((byte)0x79);
                w.Write(0);
                Done(w, 0xFE, 0, 0);
            }
            catch (Exception ex)
            {
                Failed(w, ex);
                Done(w, 0xFE, DoneError, 0);
            }
        }

        /// <summary>
        /// Reads a parameter's TYPE_INFO and value: NVARCHAR, as SqlClient sends strings.
        /// </summary>
        static object ReadValue(byte[] message, ref int pos)
        {
            if (message[pos] != 0xE7 || BitConverter.ToUInt16(message, pos + 1) == 0xFFFF)
            {
                throw new SqlError(8000, 16, $"Parameter type 0x{message[pos]:X2} is not supported: only nvarchar up to 4000 characters.");
            }
            int length = BitConverter.ToUInt16(message, pos + 8);
            pos += 10;
            if (length == 0xFFFF)
            {
                return null;
            }
            pos += length;
            return Encoding.Unicode.GetString(message, pos - length, length);
        }

        /// <summary>
        /// Runs SQL on the session's database, or a BACKUP DATABASE statement, writing each result
        /// set and a DONE (or DONEINPROC inside an RPC) with the rows affected.
        /// </summary>
        void Execute(SqliteConnection db, string sql, Dictionary<string, object> parameters, BinaryWriter w, byte done)
        {
            // Only a path passed as a parameter, with no options besides FORMAT, is recognised.
            // Any other BACKUP form, such as a literal path or WITH INIT, falls through to SQLite
            // and fails, where SQL Server would run it.
            Match backup = Regex.Match(sql, @"^\s*BACKUP\s+DATABASE\s+\[((?:[^\]]|\]\])+)\]\s+TO\s+DISK\s*=\s*(@\w+)(\s+WITH\s+FORMAT)?\s*;?\s*$", RegexOptions.IgnoreCase);
            if (backup.Success)
            {
                string database = backup.Groups[1].Value.Replace("]]", "]");
                if (!File.Exists(DatabaseFile(database)))
                {
                    throw new SqlError(911, 16, $"Database '{database}' does not exist. Make sure that the name is entered correctly.");
                }
                // BACKUP without INIT adds a backup set to an existing file; FORMAT starts it anew.
                byte[] contents = File.ReadAllBytes(DatabaseFile(database));
                using (FileStream file = new FileStream(Convert.ToString(parameters[backup.Groups[2].Value]), backup.Groups[3].Success ? FileMode.Create : FileMode.Append))
                {
                    file.Write(contents, 0, contents.Length);
                }
                Done(w, done, 0, 0);
                return;
            }
            // Statements other than BACKUP run in SQLite's dialect. T-SQL that SQLite does not
            // parse fails here, though SQL Server would run it.
            using (SqliteCommand cmd = new SqliteCommand(sql, db))
            {
                foreach (KeyValuePair<string, object> parameter in parameters)
                {
                    cmd.Parameters.AddWithValue(parameter.Key, parameter.Value ?? DBNull.Value);
                }
                using (SqliteDataReader reader = cmd.ExecuteReader())
                {
                    bool results = false;
                    do
                    {
                        if (reader.FieldCount > 0)
                        {
                            results = true;
                            List<object[]> rows = new List<object[]>();
                            while (reader.Read())
                            {
                                object[] row = new object[reader.FieldCount];
                                reader.GetValues(row);
                                rows.Add(row);
                            }
                            Result(w, Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToArray(), rows, done);
                        }
                    }
                    while (reader.NextResult());
                    Done(w, done, results ? (ushort)0 : DoneCount, results ? 0 : Math.Max(reader.RecordsAffected, 0));
                }
            }
        }

        /// <summary>
        /// Writes COLMETADATA, the rows and a DONE with the row count. A column of integers is int
        /// (bigint when a value needs it), and of anything else nvarchar, nvarchar(max) when a
        /// value is longer than 4000 characters.
        /// </summary>
        static void Result(BinaryWriter w, string[] names, List<object[]> rows, byte done)
        {
            byte[] types = new byte[names.Length];
            w.Write((byte)0x81);
            w.Write((ushort)names.Length);
            for (int c = 0; c < names.Length; c++)
            {
                List<object> values = rows.Select(row => row[c]).Where(value => value != null && !(value is DBNull)).ToList();
                // Column types come from the values, not the declared types. Bool values go out as
                // int 0 or 1 rather than bit, and an all-null column becomes nvarchar.
                bool integers = values.Count > 0 && values.All(value => value is long || value is int || value is short || value is byte || value is bool);
                w.Write(0);
                w.Write((ushort)0x0001);
                if (integers)
                {
                    types[c] = (byte)(values.All(value => Convert.ToInt64(value) >= int.MinValue && Convert.ToInt64(value) <= int.MaxValue) ? 4 : 8);
                    w.Write((byte)0x26);
                    w.Write(types[c]);
                }
                else
                {
                    bool max = values.Any(value => Convert.ToString(value, CultureInfo.InvariantCulture).Length > 4000);
                    types[c] = (byte)(max ? 0xFF : 0xE7);
                    w.Write((byte)0xE7);
                    w.Write((ushort)(max ? 0xFFFF : 8000));
                    w.Write(collation);
                }
                BVarChar(w, names[c]);
            }
            foreach (object[] row in rows)
            {
                w.Write((byte)0xD1);
                for (int c = 0; c < names.Length; c++)
                {
                    object value = row[c] is DBNull ? null : row[c];
                    switch (types[c])
                    {
                        case 4:
                        case 8:
                            w.Write(value == null ? (byte)0 : types[c]);
                            if (value != null)
                            {
                                w.Write(BitConverter.GetBytes(Convert.ToInt64(value)), 0, types[c]);
                            }
                            break;
                        default:
                            byte[] text = value == null ? null : Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
                            if (types[c] == 0xE7)
                            {
                                w.Write(text == null ? (ushort)0xFFFF : (ushort)text.Length);
                            }
                            else
                            {
                                // nvarchar(max) is sent as PLP: the total length, one chunk, a
                                // zero terminator.
                                w.Write(text == null ? ulong.MaxValue : (ulong)text.Length);
                                if (text != null && text.Length > 0)
                                {
                                    w.Write(text.Length);
                                }
                            }
                            if (text != null)
                            {
                                w.Write(text);
                                if (types[c] == 0xFF)
                                {
                                    w.Write(0);
                                }
                            }
                            break;
                    }
                }
            }
            Done(w, done, DoneMore | DoneCount, rows.Count);
        }

        static void Failed(BinaryWriter w, Exception ex)
        {
            w.BaseStream.SetLength(0);
            Error(w, ex as SqlError ?? new SqlError(50000, 16, ex.Message));
        }

        static void Error(BinaryWriter w, SqlError error)
        {
            Token(w, 0xAA, t =>
            {
                t.Write(error.Number);
                // State is always 1 and the line number (written last) is always 1, whatever the
                // statement, unlike SQL Server's real error state and line.
                t.Write((byte)1);
                t.Write(error.Class);
                t.Write((ushort)error.Message.Length);
                t.Write(Encoding.Unicode.GetBytes(error.Message));
                BVarChar(t, "SqlServer");
                BVarChar(t, "");
                t.Write(1);
            });
        }

        static void EnvChange(BinaryWriter w, byte type, string newValue, string oldValue)
        {
            Token(w, 0xE3, t =>
            {
                t.Write(type);
                BVarChar(t, newValue);
                BVarChar(t, oldValue);
            });
        }

        static void Done(BinaryWriter w, byte token, ushort status, long rows)
        {
            w.Write(token);
            w.Write(status);
            w.Write((ushort)0);
            w.Write(rows);
        }

        /// <summary>
        /// Writes a token with its two-byte length before the body.
        /// </summary>
        static void Token(BinaryWriter w, byte token, Action<BinaryWriter> body)
        {
            MemoryStream data = new MemoryStream();
            body(new BinaryWriter(data, Encoding.Unicode));
            w.Write(token);
            w.Write((ushort)data.Length);
            w.Write(data.ToArray());
        }

        static void BVarChar(BinaryWriter w, string value)
        {
            w.Write((byte)value.Length);
            w.Write(Encoding.Unicode.GetBytes(value));
        }
    }
}
