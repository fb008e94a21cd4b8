// Stand-in for Microsoft SQL Server, which can't be had here. A TDS listener on 127.0.0.1 that
// hands every statement, as written, on to MariaDB through MySqlConnector and answers at the
// protocol level as SQL Server would, for what SqlClient sends for this program: PRELOGIN (no
// TLS), LOGIN7, SQL batches and RPC sp_executesql with its parameters bound, never pasted in.
// Usage: SqlServer [port, default 1433] [MariaDB server, default "Server=127.0.0.1;Port=3306"]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MySqlConnector;

namespace SqlServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 1433;
            string server = args.Length > 1 ? args[1] : "Server=127.0.0.1;Port=3306";
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SQL Server stand-in on 127.0.0.1:" + port + ", handing on to MariaDB at " + server);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => new TdsSession(client, server).Run()) { IsBackground = true }.Start();
            }
        }
    }

    internal class TdsSession
    {
        private const byte SqlBatch = 0x01, Rpc = 0x03, Reply = 0x04, Attention = 0x06, Login7 = 0x10, PreLogin = 0x12;
        private const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;
        /// <summary>
        /// The packet size is fixed. The size the client asks for is ignored, and this value is
        /// announced back to it after login; SQL Server honours the size the client requests within
        /// its limits.
        /// </summary>
        private const int PacketSize = 4096;
        // Latin1_General_CI_AS, the collation told to the client and sent with text columns.
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        private readonly TcpClient client;
        private readonly NetworkStream stream;
        private readonly string server;
        private readonly MemoryStream reply = new MemoryStream();
        private readonly BinaryWriter w;
        private MySqlConnection db;

        public TdsSession(TcpClient client, string server)
        {
            this.client = client;
            this.server = server;
            stream = client.GetStream();
            w = new BinaryWriter(reply, Encoding.Unicode);
        }

        public void Run()
        {
            try
            {
                byte type;
                byte[] data;
                while (ReadMessage(out type, out data))
                {
                    if (type == PreLogin)
                    {
                        WritePreLogin();
                    }
                    else if (type == Login7)
                    {
                        if (!Login(data))
                        {
                            break;
                        }
                    }
                    else if (type == SqlBatch)
                    {
                        int headers = BitConverter.ToInt32(data, 0);
                        Execute(Encoding.Unicode.GetString(data, headers, data.Length - headers), new List<MySqlParameter>(), false);
                    }
                    else if (type == Rpc)
                    {
                        ExecuteRpc(data);
                    }
                    else if (type == Attention)
                    {
                        // Attention only gets its acknowledgement. Each statement has already run
                        // to its end before the next message is read, so nothing is cancelled,
                        // unlike SQL Server, which stops the running batch.
                        Done(0xFD, DoneAttention, 0, 0);
                        Send();
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is SocketException)
            {
                // the client went away
            }
            finally
            {
                db?.Dispose();
                client.Dispose();
            }
        }

        /// <summary>Reads one whole message, joining its packets up to the one marked end of message.</summary>
        private bool ReadMessage(out byte type, out byte[] data)
        {
            var message = new MemoryStream();
            var header = new byte[8];
            type = 0;
            do
            {
                if (!ReadFully(header))
                {
                    data = null;
                    return false;
                }

                type = header[0];
                var body = new byte[(header[2] << 8 | header[3]) - 8];
                if (!ReadFully(body))
                {
                    data = null;
                    return false;
                }

                message.Write(body, 0, body.Length);
            }
            while ((header[1] & 0x01) == 0);
            data = message.ToArray();
            return true;
        }

        private bool ReadFully(byte[] buffer)
        {
            for (int done = 0, n; done < buffer.Length; done += n)
            {
                n = stream.Read(buffer, done, buffer.Length - done);
                if (n == 0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>Sends the tokens written so far as one reply, split into packets.</summary>
        private void Send()
        {
            byte[] payload = reply.ToArray();
            reply.SetLength(0);
            byte packetId = 1;
            int offset = 0;
            do
            {
                int size = Math.Min(PacketSize - 8, payload.Length - offset);
                bool last = offset + size == payload.Length;
                int length = size + 8;
                var header = new byte[] { Reply, (byte)(last ? 1 : 0), (byte)(length >> 8), (byte)length, 0, 0, packetId++, 0 };
                stream.Write(header, 0, 8);
                stream.Write(payload, offset, size);
                offset += size;
            }
            while (offset < payload.Length);
        }

        /// <summary>
        /// PRELOGIN always answers that encryption is not supported, so the login and everything
        /// after it travel in clear; SQL Server offers TLS at least for the login.
        /// </summary>
        private void WritePreLogin()
        {
            // options VERSION, ENCRYPTION (2: not supported, so no TLS), INSTOPT, THREADID, MARS
            byte[][] options = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                w.Write((byte)i);
                w.Write(new[] { (byte)(offset >> 8), (byte)offset, (byte)0, (byte)options[i].Length });
                offset += options[i].Length;
            }

            w.Write((byte)0xFF);
            foreach (byte[] option in options)
            {
                w.Write(option);
            }

            Send();
        }

        /// <summary>
        /// LOGIN7: the user, password and database go on to MariaDB. A refused login answers a
        /// login error and ends the session, as SQL Server does.
        /// </summary>
        private bool Login(byte[] data)
        {
            string Field(int at) => Encoding.Unicode.GetString(data, BitConverter.ToUInt16(data, at), BitConverter.ToUInt16(data, at + 2) * 2);
            // the password's bytes are sent with their nibbles swapped, then XORed with 0xA5
            var password = new byte[BitConverter.ToUInt16(data, 46) * 2];
            for (int i = 0; i < password.Length; i++)
            {
                int b = data[BitConverter.ToUInt16(data, 44) + i] ^ 0xA5;
                password[i] = (byte)(b << 4 | b >> 4);
            }

            string user = Field(40), database = Field(68);
            var builder = new MySqlConnectionStringBuilder(server) { UserID = user, Password = Encoding.Unicode.GetString(password), Database = database };
            try
            {
                db = new MySqlConnection(builder.ConnectionString);
                db.Open();
            }
            catch (MySqlException ex)
            {
                Error(18456, 14, "Login failed for user '" + user + "'. " + ex.Message);
                Done(0xFD, DoneError, 0, 0);
                Send();
                return false;
            }

            EnvChange(1, Unicode(database), Unicode("master"));
            EnvChange(7, Collation, new byte[0]);
            EnvChange(4, Unicode(PacketSize.ToString()), Unicode(PacketSize.ToString()));
            byte[] name = Unicode("Microsoft SQL Server");
            w.Write((byte)0xAD);
            w.Write((ushort)(1 + 4 + 1 + name.Length + 4));
            w.Write(new byte[] { 1, 0x74, 0, 0, 0x04 }); // interface SQL, TDS 7.4
            w.Write((byte)(name.Length / 2));
            w.Write(name);
            w.Write(new byte[] { 15, 0, 0x07, 0xD0 });
            Done(0xFD, 0, 0, 0);
            Send();
            return true;
        }

        /// <summary>RPC: only sp_executesql, its statement first, its declarations second, then the values.</summary>
        private void ExecuteRpc(byte[] data)
        {
            int pos = BitConverter.ToInt32(data, 0);
            int nameLength = BitConverter.ToUInt16(data, pos);
            pos += 2;
            bool executeSql = nameLength == 0xFFFF ? BitConverter.ToUInt16(data, pos) == 10 : Encoding.Unicode.GetString(data, pos, nameLength * 2).Equals("sp_executesql", StringComparison.OrdinalIgnoreCase);
            pos += (nameLength == 0xFFFF ? 2 : nameLength * 2) + 2;
            var values = new List<MySqlParameter>();
            string sql = null;
            try
            {
                // Any procedure other than sp_executesql is answered with error 50000, where SQL
                // Server would run it.
                if (!executeSql)
                {
                    throw new NotSupportedException("Only sp_executesql is supported.");
                }

                for (int i = 0; pos < data.Length; i++)
                {
                    string name = Encoding.Unicode.GetString(data, pos + 1, data[pos] * 2);
                    pos += 1 + data[pos] * 2 + 1;
                    object value = ReadValue(data, ref pos);
                    if (i == 0)
                    {
                        sql = (string)value;
                    }
                    else if (i > 1)
                    {
                        values.Add(new MySqlParameter(name, value));
                    }
                }
            }
            catch (Exception ex)
            {
                Error(50000, 16, ex.Message);
                Done(0xFE, DoneError, 0, 0);
                Send();
                return;
            }

            Execute(sql, values, true);
        }

        /// <summary>A parameter's TYPE_INFO and value: SqlClient sends strings as NVARCHAR, long ones as PLP, and dates as DATETIMN.</summary>
        private static object ReadValue(byte[] data, ref int pos)
        {
            byte type = data[pos];
            if (type == 0x6F)
            {
                // DATETIMN(8): days since 1900-01-01, then 1/300 seconds since midnight; length 0 is NULL
                byte size = data[pos + 2];
                pos += 3 + size;
                return size == 0 ? DBNull.Value : (object)new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(data, pos - 8)).AddTicks(BitConverter.ToUInt32(data, pos - 4) * TimeSpan.TicksPerSecond / 300);
            }

            // Only Unicode string and DATETIMN parameters are read. Any other type, such as int or
            // bit, fails the whole call, where SQL Server would accept it.
            if (type != 0xE7 && type != 0xEF)
            {
                throw new NotSupportedException("Parameter type 0x" + type.ToString("X2") + " is not supported.");
            }

            bool plp = BitConverter.ToUInt16(data, pos + 1) == 0xFFFF;
            pos += 1 + 2 + 5;
            var bytes = new MemoryStream();
            if (plp)
            {
                ulong total = BitConverter.ToUInt64(data, pos);
                pos += 8;
                if (total == ulong.MaxValue)
                {
                    return DBNull.Value;
                }

                for (int chunk; (chunk = BitConverter.ToInt32(data, pos)) != 0; pos += 4 + chunk)
                {
                    bytes.Write(data, pos + 4, chunk);
                }

                pos += 4;
            }
            else
            {
                int length = BitConverter.ToUInt16(data, pos);
                pos += 2;
                if (length == 0xFFFF)
                {
                    return DBNull.Value;
                }

                bytes.Write(data, pos, length);
                pos += length;
            }

            return Encoding.Unicode.GetString(bytes.ToArray());
        }

        /// <summary>Runs the statement on MariaDB and answers each result set, or MariaDB's error.</summary>
        private void Execute(string sql, List<MySqlParameter> values, bool rpc)
        {
            byte done = rpc ? (byte)0xFF : (byte)0xFD;
            ushort status = 0;
            try
            {
                // Statements reach MariaDB exactly as the client wrote them, with no T-SQL
                // translated. Only SQL that MariaDB also accepts runs, and errors carry MariaDB's
                // numbers and messages rather than SQL Server's.
                using (var command = new MySqlCommand(sql, db))
                {
                    command.Parameters.AddRange(values.ToArray());
                    using (MySqlDataReader reader = command.ExecuteReader())
                    {
                        do
                        {
                            long count = reader.FieldCount == 0 ? reader.RecordsAffected : WriteRows(reader);
                            Done(done, DoneMore | DoneCount, 0xC1, count);
                        }
                        while (reader.NextResult());
                    }
                }
            }
            catch (Exception ex)
            {
                Error(ex is MySqlException mysql ? mysql.Number : 50000, 16, ex.Message);
                status = DoneError;
            }

            if (rpc)
            {
                w.Write((byte)0x79); // RETURNSTATUS
                w.Write(0);
                Done(0xFE, status, 0, 0);
            }
            else
            {
                Done(0xFD, status, 0, 0);
            }

            Send();
        }

        /// <summary>COLMETADATA and a ROW for each row: whole numbers as INTN, dates as DATETIMN, the rest as NVARCHAR(MAX).</summary>
        private long WriteRows(MySqlDataReader reader)
        {
            var kinds = new char[reader.FieldCount];
            w.Write((byte)0x81);
            w.Write((ushort)kinds.Length);
            for (int i = 0; i < kinds.Length; i++)
            {
                // Column types are not passed through. Booleans and small integers arrive as int,
                // larger integers as bigint, and decimals, floats and all other types as
                // NVARCHAR(MAX) text, whereas SQL Server reports each column's own type.
                switch (Type.GetTypeCode(reader.GetFieldType(i)))
                {
                    case TypeCode.Boolean: case TypeCode.SByte: case TypeCode.Byte: case TypeCode.Int16: case TypeCode.UInt16: case TypeCode.Int32:
                        kinds[i] = 'i';
                        break;
                    case TypeCode.UInt32: case TypeCode.Int64: case TypeCode.UInt64:
                        kinds[i] = 'l';
                        break;
                    case TypeCode.DateTime:
                        kinds[i] = 'd';
                        break;
                    default:
                        kinds[i] = 't';
                        break;
                }

                w.Write(0u); // user type
                w.Write((ushort)0x0001); // nullable
                if (kinds[i] == 't')
                {
                    w.Write((byte)0xE7);
                    w.Write((ushort)0xFFFF);
                    w.Write(Collation);
                }
                else
                {
                    w.Write(kinds[i] == 'd' ? (byte)0x6F : (byte)0x26);
                    w.Write(kinds[i] == 'i' ? (byte)4 : (byte)8);
                }

                byte[] name = Unicode(reader.GetName(i));
                w.Write((byte)(name.Length / 2));
                w.Write(name);
            }

            long rows = 0;
            for (; reader.Read(); rows++)
            {
                w.Write((byte)0xD1);
                for (int i = 0; i < kinds.Length; i++)
                {
                    WriteValue(kinds[i], reader.IsDBNull(i) ? null : reader.GetValue(i));
                }
            }

            return rows;
        }

        private void WriteValue(char kind, object value)
        {
            if (kind == 't')
            {
                if (value == null)
                {
                    w.Write(ulong.MaxValue);
                    return;
                }

                byte[] text = Unicode(Convert.ToString(value, CultureInfo.InvariantCulture));
                w.Write((ulong)text.Length);
                if (text.Length > 0)
                {
                    w.Write(text.Length);
                    w.Write(text);
                }

                w.Write(0); // PLP terminator
            }
            else if (value == null)
            {
                w.Write((byte)0);
            }
            else if (kind == 'd')
            {
                // days since 1900-01-01, then the time of day in 1/300 seconds
                var time = (DateTime)value;
                w.Write((byte)8);
                w.Write((time.Date - new DateTime(1900, 1, 1)).Days);
                w.Write((uint)Math.Round(time.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond));
            }
            else if (kind == 'i')
            {
                w.Write((byte)4);
                w.Write(Convert.ToInt32(value));
            }
            else
            {
                w.Write((byte)8);
                w.Write(Convert.ToInt64(value));
            }
        }

        private void Done(byte token, ushort status, ushort command, long count)
        {
            w.Write(token);
            w.Write(status);
            w.Write(command);
            w.Write(count);
        }

        private void Error(int number, byte severity, string message)
        {
            byte[] text = Unicode(message), serverName = Unicode("SqlServer");
            w.Write((byte)0xAA);
            w.Write((ushort)(4 + 1 + 1 + 2 + text.Length + 1 + serverName.Length + 1 + 4));
            w.Write(number);
            w.Write((byte)1); // state
            w.Write(severity);
            w.Write((ushort)(text.Length / 2));
            w.Write(text);
            w.Write((byte)(serverName.Length / 2));
            w.Write(serverName);
            w.Write((byte)0); // no procedure
            w.Write(0); // line
        }

        private void EnvChange(byte type, byte[] newValue, byte[] oldValue)
        {
            // names are B_VARCHAR (length in characters), the collation is B_VARBYTE (in bytes)
            int unit = type == 7 ? 1 : 2;
            w.Write((byte)0xE3);
            w.Write((ushort)(1 + 1 + newValue.Length + 1 + oldValue.Length));
            w.Write(type);
            w.Write((byte)(newValue.Length / unit));
            w.Write(newValue);
            w.Write((byte)(oldValue.Length / unit));
            w.Write(oldValue);
        }

        private static byte[] Unicode(string text)
        {
            return Encoding.Unicode.GetBytes(text);
        }
    }
}
