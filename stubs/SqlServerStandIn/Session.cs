// Stand-in for SQL Server: one client connection, answered in TDS and run on a PostgreSQL connection
// of its own. Every result comes from PostgreSQL.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;

namespace SqlServerStandIn
{
    /// <summary>
    /// Answers PRELOGIN, LOGIN7 and RPC messages: an RPC by procedure name calls the PostgreSQL
    /// function of that name, sp_executesql runs its statement; no batches, TLS, MARS, transactions or
    /// output parameters.
    /// </summary>
    public class Session
    {
        private const byte PacketPreLogin = 0x12;
        private const byte PacketLogin = 0x10;
        private const byte PacketRpc = 0x03;
        private const byte TokenDone = 0xFD;
        private const byte TokenDoneProc = 0xFE;
        private const byte TokenDoneInProc = 0xFF;
        private const ushort DoneMore = 0x01;
        private const ushort DoneError = 0x02;
        private const ushort DoneCount = 0x10;
        private const ushort ProcIdExecuteSql = 10;

        /// <summary>SQL_Latin1_General_CP1_CI_AS: LCID 0x0409, case-insensitive, sort order 52.</summary>
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        /// <summary>TYPE_INFO of the column types sent as they are; any other goes back as nvarchar(max) text.</summary>
        private static readonly Dictionary<Type, byte[]> FixedTypes = new Dictionary<Type, byte[]>
        {
            { typeof(int), new byte[] { 0x26, 4 } },
            { typeof(long), new byte[] { 0x26, 8 } },
            { typeof(short), new byte[] { 0x26, 2 } },
            { typeof(bool), new byte[] { 0x68, 1 } },
            { typeof(double), new byte[] { 0x6D, 8 } },
            { typeof(float), new byte[] { 0x6D, 4 } },
        };

        private readonly Stream stream;
        private readonly string postgresConnection;
        private NpgsqlConnection postgres;
        private int packetSize = 4096;

        public Session(Stream stream, string postgresConnection)
        {
            this.stream = stream;
            this.postgresConnection = postgresConnection;
        }

        public void Run()
        {
            try
            {
                while (true)
                {
                    byte type;
                    byte[] message = ReadMessage(out type);
                    var reply = new BinaryWriter(new MemoryStream());
                    if (type == PacketPreLogin)
                    {
                        // VERSION 11.0.2100 (SQL Server 2012), then ENCRYPTION 0x02, "not supported",
                        // so that the client logs in without TLS.
                        reply.Write(new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 11, 0, 0x08, 0x34, 0, 0, 0x02 });
                    }
                    else if (type == PacketLogin)
                    {
                        Login(message, reply);
                    }
                    else if (type == PacketRpc)
                    {
                        Rpc(message, reply);
                    }
                    else
                    {
                        WriteError(reply, "The stand-in answers only PRELOGIN, LOGIN7 and RPC requests.");
                        WriteDone(reply, TokenDone, DoneError, 0);
                    }
                    Send(((MemoryStream)reply.BaseStream).ToArray());
                }
            }
            catch (IOException)
            {
                // The client closed the connection.
            }
            finally
            {
                postgres?.Dispose();
                stream.Dispose();
            }
        }

        /// <summary>Reads the packets of one message, up to the one marked end of message.</summary>
        private byte[] ReadMessage(out byte type)
        {
            var message = new MemoryStream();
            byte[] header = new byte[8];
            do
            {
                stream.ReadExactly(header);
                byte[] payload = new byte[(header[2] << 8 | header[3]) - 8];
                stream.ReadExactly(payload);
                message.Write(payload, 0, payload.Length);
            }
            while ((header[1] & 0x01) == 0);
            type = header[0];
            return message.ToArray();
        }

        /// <summary>Sends a reply in packets of the size agreed at login.</summary>
        private void Send(byte[] data)
        {
            int chunk = packetSize - 8;
            for (int offset = 0; offset == 0 || offset < data.Length; offset += chunk)
            {
                int length = Math.Min(chunk, data.Length - offset);
                byte status = (byte)(offset + chunk >= data.Length ? 1 : 0);
                stream.Write(new byte[] { 0x04, status, (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, 1, 0 });
                stream.Write(data, offset, length);
            }
            stream.Flush();
        }

        /// <summary>
        /// Opens the PostgreSQL connection of this client, then answers the database, the collation
        /// (SqlClient needs it to send string parameters), the packet size, LOGINACK and DONE.
        /// </summary>
        private void Login(byte[] message, BinaryWriter reply)
        {
            packetSize = BitConverter.ToInt32(message, 8);
            string database = ReadUnicode(message, BitConverter.ToUInt16(message, 68), BitConverter.ToUInt16(message, 70));
            try
            {
                postgres = new NpgsqlConnection(postgresConnection);
                postgres.Open();
            }
            catch (Exception exception)
            {
                WriteError(reply, exception.Message);
                WriteDone(reply, TokenDone, DoneError, 0);
                return;
            }
            WriteToken(reply, 0xE3, token => { token.Write((byte)1); WriteBVarChar(token, database.Length == 0 ? "master" : database); token.Write((byte)0); });
            WriteToken(reply, 0xE3, token => { token.Write((byte)7); token.Write((byte)Collation.Length); token.Write(Collation); token.Write((byte)0); });
            WriteToken(reply, 0xE3, token => { token.Write((byte)4); WriteBVarChar(token, packetSize.ToString()); WriteBVarChar(token, packetSize.ToString()); });
            WriteToken(reply, 0xAD, token =>
            {
                token.Write((byte)1);
                token.Write(new byte[] { 0x74, 0, 0, 4 });
                WriteBVarChar(token, "SqlServerStandIn");
                token.Write(new byte[] { 11, 0, 0x08, 0x34 });
            });
            WriteDone(reply, TokenDone, 0, 0);
        }

        /// <summary>
        /// Runs one RPC and answers its result sets, RETURNSTATUS and DONEPROC; an error, from
        /// PostgreSQL or from the request, goes back as an ERROR token in place of all that.
        /// </summary>
        private void Rpc(byte[] message, BinaryWriter reply)
        {
            try
            {
                // ALL_HEADERS starts with its own total length.
                int position = BitConverter.ToInt32(message, 0);
                int nameLength = BitConverter.ToUInt16(message, position);
                string procedure = nameLength == 0xFFFF ? null : ReadUnicode(message, position + 2, nameLength);
                if (procedure == null && BitConverter.ToUInt16(message, position + 2) != ProcIdExecuteSql)
                {
                    throw new NotSupportedException("The stand-in calls no system procedure but sp_executesql.");
                }
                // The name or procedure id, then the option flags.
                position += 2 + (procedure == null ? 2 : nameLength * 2) + 2;

                var names = new List<string>();
                var values = new List<object>();
                while (position < message.Length)
                {
                    names.Add(ReadUnicode(message, position + 1, message[position]));
                    // The name, then the status flags.
                    position += 1 + message[position] * 2 + 1;
                    values.Add(ReadValue(message, ref position));
                }

                int status = procedure == null ? ExecuteSql(names, values, reply) : ExecuteFunction(procedure, names, values, reply);
                reply.Write((byte)0x79);
                reply.Write(status);
                WriteDone(reply, TokenDoneProc, 0, 0);
            }
            catch (Exception exception)
            {
                reply.BaseStream.SetLength(0);
                WriteError(reply, exception.Message);
                WriteDone(reply, TokenDoneProc, DoneError, 0);
            }
        }

        /// <summary>
        /// sp_executesql: the statement, the declaration list, then the named values, which are bound
        /// by their @-names as PostgreSQL parameters.
        /// </summary>
        private int ExecuteSql(List<string> names, List<object> values, BinaryWriter reply)
        {
            using (var command = new NpgsqlCommand((string)values[0], postgres))
            {
                AddParameters(command, names.Skip(2), values.Skip(2));
                WriteResults(command, reply);
            }
            return 0;
        }

        /// <summary>
        /// Calls the PostgreSQL function named like the procedure, its parameters passed by name. A
        /// set-returning function answers its rows; one that returns an integer gives the return status.
        /// </summary>
        private int ExecuteFunction(string procedure, List<string> names, List<object> values, BinaryWriter reply)
        {
            string function;
            bool returnsSet, returnsInteger;
            using (var lookup = new NpgsqlCommand("SELECT p.oid::regproc::text, p.proretset, p.prorettype = 'integer'::regtype FROM pg_catalog.pg_proc p WHERE p.proname = lower(@name) LIMIT 1", postgres))
            {
                lookup.Parameters.AddWithValue("name", procedure);
                using (NpgsqlDataReader reader = lookup.ExecuteReader())
                {
                    if (!reader.Read())
                    {
                        throw new InvalidOperationException("Could not find stored procedure '" + procedure + "'.");
                    }
                    function = reader.GetString(0);
                    returnsSet = reader.GetBoolean(1);
                    returnsInteger = reader.GetBoolean(2);
                }
            }

            if (names.Any(name => !Regex.IsMatch(name, @"^@\w+$")))
            {
                throw new NotSupportedException("Parameters of a procedure call need names such as @name.");
            }
            string call = function + "(" + string.Join(", ", names.Select(name => name.Substring(1) + " => " + name)) + ")";
            using (var command = new NpgsqlCommand((returnsSet ? "SELECT * FROM " : "SELECT ") + call, postgres))
            {
                AddParameters(command, names, values);
                if (returnsSet)
                {
                    WriteResults(command, reply);
                    return 0;
                }
                object result = command.ExecuteScalar();
                return returnsInteger && result is int ? (int)result : 0;
            }
        }

        private static void AddParameters(NpgsqlCommand command, IEnumerable<string> names, IEnumerable<object> values)
        {
            foreach (var parameter in names.Zip(values, (name, value) => new NpgsqlParameter(name, value)))
            {
                command.Parameters.Add(parameter);
            }
        }

        /// <summary>
        /// Sends each result set as COLMETADATA and ROW tokens, closed by a DONEINPROC with its row
        /// count; a statement without rows gets a DONEINPROC with the rows it changed.
        /// </summary>
        private static void WriteResults(NpgsqlCommand command, BinaryWriter reply)
        {
            using (NpgsqlDataReader reader = command.ExecuteReader())
            {
                bool resultSets = false;
                do
                {
                    if (reader.FieldCount == 0)
                    {
                        continue;
                    }
                    resultSets = true;
                    Type[] types = Enumerable.Range(0, reader.FieldCount).Select(reader.GetFieldType).ToArray();
                    bool[] fixedTypes = types.Select(FixedTypes.ContainsKey).ToArray();
                    reply.Write((byte)0x81);
                    reply.Write((ushort)types.Length);
                    for (int i = 0; i < types.Length; i++)
                    {
                        // User type, then the flags: nullable.
                        reply.Write(0);
                        reply.Write((ushort)1);
                        reply.Write(fixedTypes[i] ? FixedTypes[types[i]] : new byte[] { 0xE7, 0xFF, 0xFF }.Concat(Collation).ToArray());
                        WriteBVarChar(reply, reader.GetName(i));
                    }

                    int rows = 0;
                    for (; reader.Read(); rows++)
                    {
                        reply.Write((byte)0xD1);
                        for (int i = 0; i < types.Length; i++)
                        {
                            WriteValue(reply, reader.GetValue(i), fixedTypes[i]);
                        }
                    }
                    WriteDone(reply, TokenDoneInProc, DoneMore | DoneCount, rows);
                }
                while (reader.NextResult());

                if (!resultSets)
                {
                    WriteDone(reply, TokenDoneInProc, DoneMore | DoneCount, Math.Max(reader.RecordsAffected, 0));
                }
            }
        }

        /// <summary>A fixed type with its length byte, or text as nvarchar(max) in one chunk.</summary>
        private static void WriteValue(BinaryWriter reply, object value, bool fixedType)
        {
            if (fixedType)
            {
                byte[] bytes = value switch
                {
                    bool flag => BitConverter.GetBytes(flag),
                    short number => BitConverter.GetBytes(number),
                    int number => BitConverter.GetBytes(number),
                    long number => BitConverter.GetBytes(number),
                    float number => BitConverter.GetBytes(number),
                    double number => BitConverter.GetBytes(number),
                    _ => new byte[0],
                };
                reply.Write((byte)bytes.Length);
                reply.Write(bytes);
            }
            else if (value is DBNull)
            {
                reply.Write(ulong.MaxValue);
            }
            else
            {
                byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
                reply.Write((ulong)text.Length);
                if (text.Length > 0)
                {
                    reply.Write(text.Length);
                    reply.Write(text);
                }
                reply.Write(0);
            }
        }

        /// <summary>
        /// One parameter value: int, bigint, smallint or tinyint (INTN), bit (BITN), float or real
        /// (FLTN), nvarchar or varchar, or NULL of any of them.
        /// </summary>
        private static object ReadValue(byte[] message, ref int position)
        {
            byte type = message[position];
            if (type == 0xE7 || type == 0xA7)
            {
                if (BitConverter.ToUInt16(message, position + 1) == 0xFFFF)
                {
                    throw new NotSupportedException("The stand-in takes no (max) parameters.");
                }
                // The maximum length and the collation come before the value's length.
                int length = BitConverter.ToUInt16(message, position + 8);
                position += 10 + (length == 0xFFFF ? 0 : length);
                Encoding encoding = type == 0xE7 ? Encoding.Unicode : Encoding.GetEncoding(1252);
                return length == 0xFFFF ? DBNull.Value : encoding.GetString(message, position - length, length);
            }
            if (type != 0x26 && type != 0x68 && type != 0x6D)
            {
                throw new NotSupportedException("The stand-in takes no parameters of TDS type 0x" + type.ToString("X2") + ".");
            }
            // The maximum length, then the length of this value.
            int size = message[position + 2];
            int start = position + 3;
            position = start + size;
            if (size == 0)
            {
                return DBNull.Value;
            }
            if (type == 0x68)
            {
                return message[start] != 0;
            }
            if (type == 0x6D)
            {
                return size == 4 ? (object)BitConverter.ToSingle(message, start) : BitConverter.ToDouble(message, start);
            }
            switch (size)
            {
                case 1: return (short)message[start];
                case 2: return BitConverter.ToInt16(message, start);
                case 4: return BitConverter.ToInt32(message, start);
                default: return BitConverter.ToInt64(message, start);
            }
        }

        private static string ReadUnicode(byte[] message, int offset, int characters)
        {
            return Encoding.Unicode.GetString(message, offset, characters * 2);
        }

        private static void WriteBVarChar(BinaryWriter writer, string text)
        {
            writer.Write((byte)text.Length);
            writer.Write(Encoding.Unicode.GetBytes(text));
        }

        /// <summary>A token whose body is preceded by its length.</summary>
        private static void WriteToken(BinaryWriter reply, byte token, Action<BinaryWriter> body)
        {
            var content = new MemoryStream();
            body(new BinaryWriter(content));
            reply.Write(token);
            reply.Write((ushort)content.Length);
            reply.Write(content.ToArray());
        }

        private static void WriteDone(BinaryWriter reply, byte token, int status, long rows)
        {
            reply.Write(token);
            reply.Write((ushort)status);
            reply.Write((ushort)0);
            reply.Write(rows);
        }

        private static void WriteError(BinaryWriter reply, string text)
        {
            WriteToken(reply, 0xAA, token =>
            {
                // Number, state and class 16, so that the client raises a SqlException.
                token.Write(50000);
                token.Write((byte)1);
                token.Write((byte)16);
                token.Write((ushort)text.Length);
                token.Write(Encoding.Unicode.GetBytes(text));
                WriteBVarChar(token, "SqlServerStandIn");
                WriteBVarChar(token, "");
                token.Write(1);
            });
        }
    }
}
