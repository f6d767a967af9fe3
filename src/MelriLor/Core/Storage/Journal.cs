/*
 * Appends commands to a file as self-checking records and replays them to registered handlers.
 * After a header of 'K', 'V' and a 16-bit version, each record is '&', a compressed argument
 * count, the arguments (command name, key, then values), '@', 8 random bytes, '#', a 20-byte
 * HMAC-SHA1 and '\n'. The HMAC covers everything from '&' through the random bytes plus a running
 * command number, so records only verify in the order and count they were written. OpenRead or
 * OpenWrite claims the single accessor slot m_mode until the accessor is disposed; ExecuteCommands
 * replays records through CommandHandlers, and FinishedReadingCommands reports the outcome to
 * DebugJournal.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System;
using System.Security.Cryptography;
using System.Text;


namespace MelriLor.Core.Storage
{
	public class Journal
	{
		/// <summary>
		/// Keyed by command name; ExecuteCommands counts commands that have no entry but does not
		/// stop on them.
		/// </summary>
		public Dictionary<string, Action<Command>> CommandHandlers = new Dictionary<string, Action<Command>>();
		/// <summary>
		/// Scratch space reused for every record WriteCommand builds; only bytes up to its Position
		/// are hashed and written.
		/// </summary>
		MemoryStream m_buffer = new MemoryStream(1024);
		MemoryStream m_hashBuffer = new MemoryStream(1024);
		string m_filePath;
		BinaryWriter m_writer;
		BufferedStream m_stream;
		FileStream m_file;
		BinaryWriter m_bufferWriter;
		/// <summary>
		/// Number mixed into the next written record's HMAC; WriteCommand increments it after each
		/// record.
		/// </summary>
		int m_commandNumber;
		HMACSHA1 m_hmac;
		byte[] m_key;
		internal readonly static short Version = 1;
		static RNGCryptoServiceProvider random = new RNGCryptoServiceProvider();
		byte[] m_randomness = new byte[8];
		/// <summary>
		/// Counts the values the argument writer emits during one WriteCommand; it sets the
		/// argument count when the writer is neither a DictionaryValue nor a ListValue.
		/// </summary>
		int m_valuesSerializedByWriter = 0;
		Action<Value> m_cachedArgumentWriterCallback;
		/// <summary>
		/// The open Reader or Writer; while it is null, the AddCommand overloads throw
		/// NullReferenceException.
		/// </summary>
		IAccessor m_mode;
        // Debug tracking 
        JournalReadEndState m_lastReadEndState;
        string m_debugLastReadKey = string.Empty;
        Exception m_debugEx;
        int m_debugCommandCount;
        int m_debugNoHandler;
        int m_debugHandled;

        /// <summary>
        /// m_lastReadEndState starts as Unknown and keeps that value if an exception ends reading
        /// before any end state is set.
        /// </summary>
        public enum JournalReadEndState { Unknown, Success, WrongVersion, FileNotFound, FailedAtMarker, FailedHashMarker, 
          FailedNewLineMarker, FailedInvalidHash, EndBreak };

		public Journal(string filePath, byte[] key)
		{
			m_key = key;
			m_hmac = new HMACSHA1(m_key);
			m_bufferWriter = new BinaryWriter(m_buffer);
			m_filePath = filePath;
			Command.SetupCommand(this);
		}
		public int CommandNumber
		{
			get{ return m_commandNumber; }
			private set{ m_commandNumber = value; }
		}
		/// <summary>
		/// Returns null while another accessor is open.
		/// </summary>
		public Reader OpenRead()
		{
			if (m_mode == null) {
				var reader = new Reader(this);
				m_mode = reader;
				return reader;
				
			}
			return null;
		}
		/// <summary>
		/// With create, the file is truncated, the header is written and numbering restarts at 0.
		/// In append mode, no header is written and m_commandNumber keeps its current value unless
		/// commandNumber is given. It must equal the number of records already in the file, or
		/// every appended record fails its hash on read.
		/// </summary>
		public Writer OpenWrite(bool create = true, int commandNumber = -1)
		{
			if (m_mode == null) {
				FileMode mode = FileMode.Create;
				if (create == false) {
					mode = FileMode.Append;
				}
				m_file = new FileStream(m_filePath, mode, FileAccess.Write);
				m_stream = new BufferedStream(m_file);
				m_writer = new BinaryWriter(m_stream);
				if (create) {
					m_writer.Write('K');
					m_writer.Write('V');
					m_writer.Write(Version);
					m_commandNumber = 0;
				}
					
				if (commandNumber != -1)
					m_commandNumber = commandNumber;

				var writer = new Writer(this);
				m_mode = writer;
				return writer;
			}


			return null;
		}
        public void DisposeWriter()
        {
        }

        /// <summary>
        /// Flushes, then closes the writer, buffered stream and file in that order; when a Reader
        /// is open, m_writer is null and only the flush check runs.
        /// </summary>
        void Close()
        {
            Flush();
            if (m_writer != null) {
                m_writer.Close();
                m_stream.Close();
                m_file.Close();
                m_writer = null;
            }
        }
        /// <summary>
        /// Written records stay in the BufferedStream until this runs or the Writer is disposed.
        /// </summary>
        public void Flush()
        {
            if (m_writer != null) {
                m_writer.Flush();
                m_stream.Flush();
                m_file.Flush();
            }
        }
        // The order of reading and writing need to be the same
        void ExecuteCommands()
        {
            // Any exception from reading or from a handler ends replay and is kept for
            // FinishedReadingCommands, for example a ReadByte past the end of a truncated record.
            try {
                foreach (var cmd in ReadCommands()) {
                    m_debugLastReadKey = cmd.Key;
                    Action<Command> handler;
                    if (CommandHandlers.TryGetValue(cmd.Name, out handler)) {
                        handler(cmd);
                        m_debugHandled++;
                    }else {
                        m_debugNoHandler++;
                    }
                    m_debugCommandCount++;
                    DebugJournal.AddReadKey();
                }
     
            }
            catch(Exception ex) {
                Log.Debug(ex.ToString());
                m_debugEx = ex;
            }
        }
        public void AddCommand(string command, string key)
        {
            m_mode.AddCommand(command, key, null);
        }
        public void FinishedReadingCommands()
        {
            DebugJournal.FinishedReadingCommands(m_lastReadEndState, m_debugEx, m_debugLastReadKey,
                 m_debugCommandCount, m_debugHandled, m_debugNoHandler);
        }
        public void AddCommand(string command, string key, Value value)
        {
            m_mode.AddCommand(command, key, value);
        }
        public void AddCommand(string command, string key, IArgumentWriter entry)
        {
            m_mode.AddCommand(command, key, entry);
        }
        /// <summary>
        /// Lazily yields one Command per record whose markers and HMAC check out; wherever it
        /// stops, it sets m_lastReadEndState and the DebugJournal byte counters.
        /// </summary>
        IEnumerable<Command> ReadCommands()
        {
            if (File.Exists(m_filePath) == false) {
                m_lastReadEndState = JournalReadEndState.FileNotFound;
                yield break;
            }

            // Number expected for the next record; it advances only for records that pass, which
            // reproduces the writer's m_commandNumber sequence.
            int commandNumber = 0;
            byte[] buffer = new byte[256];

            MemoryStream bufferStream = new MemoryStream(1024);
            MemoryStream hashBuffer = new MemoryStream(1024);
            BinaryReader bufferReader = new BinaryReader(bufferStream);

            using (var file = new FileStream(m_filePath, FileMode.Open, FileAccess.Read)) {
                DebugJournal.BytesToReadFromFile =  file.Length;
                HashedBufferedStream hashedStream = new HashedBufferedStream(file, hashBuffer);

				using (var reader = new BinaryReader(hashedStream))
                {
					short journalVersion = -1;

					// Any other first two bytes leave journalVersion at -1, so the file is
					// reported as WrongVersion.
					if(reader.ReadByte() == 'K' && reader.ReadByte() == 'V')
					{
						journalVersion = reader.ReadInt16();
					}

					if(journalVersion != Version)
					{
                        DebugJournal.BytesThatWereReadFromFile = file.Position;
                        DebugJournal.BytesToReadFromBuffer = hashedStream.Length;
                        DebugJournal.BytesThatWereReadFromBuffer = hashedStream.Position;
                        m_lastReadEndState = JournalReadEndState.WrongVersion;
						yield break;
					}


					while(true)
					{

						// end of file
						if(hashedStream.Position == hashedStream.Length)
						{
							// need to keep reading a new section of the stream
							if(file.Position != file.Length)
							{
                                // This case is only logged; reading continues into the record
                                // parsing below.
                                DebugJournal.WentPastFailurePoint();
                            }
							else
							{
                                DebugJournal.BytesThatWereReadFromFile = file.Position;
                                DebugJournal.BytesToReadFromBuffer = hashedStream.Length;
                                DebugJournal.BytesThatWereReadFromBuffer = hashedStream.Position;
                                m_lastReadEndState = JournalReadEndState.Success;
                                break;
							}
						}

						// mark this position as the beginning of the hash
						hashedStream.ResetHash();

						// command marker
						if(reader.ReadByte() != '&')
							continue;

						// argument count
						int argc;
						List<Value> arguments;
						int argument;
						// GetArgs reads through the hashed stream, so the count and all argument
						// bytes join the hash input. If fewer than argc arguments parse, scanning
						// resumes at the current byte, looking for the next '&'.
						GetArgs(bufferStream, bufferReader, reader, out argc, out arguments, out argument);

						// didn't read the right amount
						if(argument != argc)
							continue;

						// hash begin
						if(reader.ReadByte() != '@')
						{
                            DebugJournal.BytesThatWereReadFromFile = file.Position;
                            DebugJournal.BytesToReadFromBuffer = hashedStream.Length;
                            DebugJournal.BytesThatWereReadFromBuffer = hashedStream.Position;
                            m_lastReadEndState = JournalReadEndState.FailedAtMarker;
                            yield break;
						}

						// read randomness
						reader.Read(buffer, 0, 8);

						// append the command number to the hash
						var commandBytes = BitConverter.GetBytes(commandNumber);
						// hashBuffer now holds every byte from '&' through the 8 random bytes;
						// appending the 4-byte number in BitConverter's native order reproduces
						// the writer's hash input.
						hashBuffer.Write(commandBytes, 0, commandBytes.Length);
						var hash = m_hmac.ComputeHash(hashBuffer.GetBuffer(), 0, (int)hashBuffer.Position);

						// hash end
						if(reader.ReadByte() != '#')
						{
                            DebugJournal.BytesThatWereReadFromFile = file.Position;
                            DebugJournal.BytesToReadFromBuffer = hashedStream.Length;
                            DebugJournal.BytesThatWereReadFromBuffer = hashedStream.Position;
                            m_lastReadEndState = JournalReadEndState.FailedHashMarker;
                            yield break;
						}

						// read hash
						bool valid = false;
						// A short read leaves valid false, and the record is rejected after the
						// newline check.
						if(reader.Read(buffer, 0, 20) == 20)
						{
							valid = ValidateHashes(hash, buffer);
						}

						// new line marker
						if(reader.ReadByte() != '\n')
						{
                            DebugJournal.BytesThatWereReadFromFile = file.Position;
                            DebugJournal.BytesToReadFromBuffer = hashedStream.Length;
                            DebugJournal.BytesThatWereReadFromBuffer = hashedStream.Position;
                            m_lastReadEndState = JournalReadEndState.FailedNewLineMarker;
                            yield break;
						}

						// A bad hash ends the whole read; no later record is returned.
						if(!valid)
						{
                            DebugJournal.BytesThatWereReadFromFile = file.Position;
                            DebugJournal.BytesToReadFromBuffer = hashedStream.Length;
                            DebugJournal.BytesThatWereReadFromBuffer = hashedStream.Position;
                            m_lastReadEndState = JournalReadEndState.FailedInvalidHash;
                            yield break;
						}

						commandNumber ++;

                        DebugJournal.BytesThatWereReadFromFile = file.Position;
                        DebugJournal.BytesToReadFromBuffer = hashedStream.Length;
                        DebugJournal.BytesThatWereReadFromBuffer = hashedStream.Position;

                        // Because the iterator is lazy, the caller's handler runs here before the
                        // next record is read.
                        yield return new Command(arguments);
					}
				}
			}
		}

		/// <summary>
		/// Each argument needs at least its type byte, so a count above the remaining byte count is
		/// rejected before a list of that capacity is allocated. On return, argument equals argc
		/// only if every argument was read.
		/// </summary>
		private void GetArgs(MemoryStream bufferStream, BinaryReader bufferReader, BinaryReader reader, out int argc, out List<Value> arguments, out int argument)
		{
			argc = reader.ReadCompressedInt32();
			argument = 0;
			if (argc < 0 || argc > RemainingBytes(reader)) {
				// malformed, count cannot fit in what is left of the stream
				arguments = new List<Value>();
				return;
			}
			arguments = new List<Value>(argc);
			while (argument < argc) {
				char argtype = (char)reader.ReadByte();
				if (argtype != '%' && argtype != '$') {
					// malformed, argument was not a string or value
					break;
				}
				int argsize = reader.ReadCompressedInt32();
				if (argsize < 0 || argsize > RemainingBytes(reader)) {
					// malformed, size cannot fit in what is left of the stream
					break;
				}
				// bufferStream is reused for each argument; SetLength grows its array when needed,
				// and bufferReader, sharing its position, then decodes from offset 0.
				bufferStream.Position = 0;
				bufferStream.SetLength(argsize);
				if (reader.Read(bufferStream.GetBuffer(), 0, argsize) != argsize) {
					// not the right size, stream cut off
					break;
				}
				if (argtype == '%') {
					// value
					arguments.Add(DeserializeValue(bufferReader, bufferStream));
				} else if (argtype == '$') {
					// string
					arguments.Add(new Value(Encoding.UTF8.GetString(bufferStream.GetBuffer(), 0, argsize)));
				}
				argument++;
			}
		}

		/// <summary>
		/// Uses the base stream's logical Position and Length, clamped at 0.
		/// </summary>
		private static long RemainingBytes(BinaryReader reader)
		{
			var stream = reader.BaseStream;
			return Math.Max(0L, stream.Length - stream.Position);
		}

		void SerializeValue(byte[] value)
		{
			m_bufferWriter.Write('%');
			m_bufferWriter.WriteCompressedInt32(value.Length);
			m_bufferWriter.Write(value, 0, value.Length);
		}
		/// <summary>
		/// The size prefix counts UTF-8 bytes, not characters; for example, "é" is stored with size
		/// 2.
		/// </summary>
		void SerializeValue(string value)
		{
			byte[] strBuffer = Encoding.UTF8.GetBytes(value);
			m_bufferWriter.Write('$');
			m_bufferWriter.WriteCompressedInt32(strBuffer.Length);
			m_bufferWriter.Write(strBuffer, 0, strBuffer.Length);
		}
		/// <summary>
		/// A null argument is replaced by new Value() before serializing, and strings take the '$'
		/// path.
		/// </summary>
		void SerializeValue(Value value)
		{
			if(value == null)
				value = new Value();
			var type = value.GetTypeCode();
			if(type == TypeCode.String)
			{
				SerializeValue((string)value);
				return;
			}

			m_bufferWriter.Write('%');
			byte t = (byte)type;

			// 1 byte for type, value size after that
			var tsize = 1 + Value.Sizes[t];

			// The reader reads exactly this many bytes for the argument, so Value.Sizes must match
			// the byte count the switch below writes for each type code.
			m_bufferWriter.WriteCompressedInt32(tsize);
			m_bufferWriter.Write(t);
			switch(type)
			{
				case TypeCode.Boolean:
					m_bufferWriter.Write((bool)value);
					break;
				case TypeCode.Byte:
					m_bufferWriter.Write((byte)value);
					break;
				case TypeCode.Char:
					m_bufferWriter.Write((char)value);
					break;
				case TypeCode.DBNull:
					break;
				case TypeCode.DateTime:
					{
						DateTime date = (DateTime)value;
						// stored as its binary long form
						m_bufferWriter.Write(date.ToBinary());
						break;
					}
				case TypeCode.Decimal:
					m_bufferWriter.Write((decimal)value);
					break;
				case TypeCode.Double:
					m_bufferWriter.Write((double)value);
					break;
				case TypeCode.Empty:
					break;
				case TypeCode.Int16:
					m_bufferWriter.Write((short)value);
					break;
				case TypeCode.Int32:
					m_bufferWriter.Write((int)value);
					break;
				case TypeCode.Int64:
					m_bufferWriter.Write((long)value);
					break;
				case TypeCode.Object:
					break;
				case TypeCode.SByte:
					m_bufferWriter.Write((sbyte)value);
					break;
				case TypeCode.Single:
					m_bufferWriter.Write((float)value);
					break;
				case TypeCode.String:
					// handled above
					m_bufferWriter.Write((string)value);
					break;
				case TypeCode.UInt16:
					m_bufferWriter.Write((ushort)value);
					break;
				case TypeCode.UInt32:
					m_bufferWriter.Write((uint)value);
					break;
				case TypeCode.UInt64:
					m_bufferWriter.Write((ulong)value);
					break;
			}
		}
		/// <summary>
		/// The first byte is the TypeCode; DBNull, Empty, Object and unknown codes yield null.
		/// </summary>
		Value DeserializeValue(BinaryReader reader, MemoryStream buffer)
		{
			byte ttype = reader.ReadByte();
			TypeCode type = (TypeCode)ttype;




			if(type == TypeCode.String)
			{
				var strBuffer = buffer.GetBuffer();
				return new Value(
					Encoding.UTF8.GetString(strBuffer, 1, strBuffer.Length - 1)
				);
			}
			switch(type)
			{
				case TypeCode.Boolean:
					return new Value(reader.ReadBoolean());
				case TypeCode.Byte:
					return new Value((short)reader.ReadByte());
				case TypeCode.Char:
					return new Value(reader.ReadChar());
				case TypeCode.DBNull:
					break;
				case TypeCode.DateTime:
				{					
					return new Value(DateTime.FromBinary(reader.ReadInt64()));
				}
				case TypeCode.Decimal:
					return new Value((decimal)reader.ReadDecimal());
				case TypeCode.Double:
					return new Value((double)reader.ReadDouble());
				case TypeCode.Int16:
					return new Value(reader.ReadInt16());
				case TypeCode.Int32:
					return new Value(reader.ReadInt32());
				case TypeCode.Int64:
					return new Value(reader.ReadInt64());
				case TypeCode.SByte:
				{
					return new Value(reader.ReadSByte());
				}
				case TypeCode.Single:
					return new Value(reader.ReadSingle());
				case TypeCode.String:
					// shouldnt happen
					return new Value(reader.ReadString());
				case TypeCode.UInt16:
					return new Value(reader.ReadUInt16());
				case TypeCode.UInt32:
					return new Value(reader.ReadUInt32());
				case TypeCode.UInt64:
					return new Value(reader.ReadUInt64());
			}
			return null;
		}

		void SerializeValueFromWriter(Value value)
		{
			SerializeValue(value);
			m_valuesSerializedByWriter++;
		}

		/// <summary>
		/// Builds one complete record in m_buffer, hashes it and appends it to the buffered file
		/// stream.
		/// </summary>
		void WriteCommand(string command, string key, IArgumentWriter argumentWriter)
		{
			m_hashBuffer.Position = 0;
			m_hmac.Initialize();
			m_buffer.Position = 0;
			m_bufferWriter.Write('&');
			long beforeSizeBenchmark = m_buffer.Position;

			// dictionary will include command name & key in the bundle, so only add one to size is argv
			if (argumentWriter is DictionaryValue) {
				var argc = ((DictionaryValue)argumentWriter).m_collection.Count * 2 + 2;
				m_bufferWriter.WriteCompressedInt32(argc);
			} else if(argumentWriter is ListValue) {
				var argc = ((ListValue)argumentWriter).m_collection.Count + 2;
				m_bufferWriter.WriteCompressedInt32(argc);
			} else {
				// arguments start at 0, first is command name, second is key, rest are pairs of argc
				m_bufferWriter.WriteCompressedInt32(0); // write 0 to get a place that we can write argument count later
			}
			long argsStart = m_buffer.Position;

			SerializeValue(command);
			SerializeValue(key);

			// Reset here so only this command's values are counted.
			m_valuesSerializedByWriter = 0;
			if (argumentWriter != null) {
				// some checks
				if(argumentWriter == null)
					Debug.LogError(string.Format("Command {0} with key {1} had null value.", command, key));
				else {
					// edge case where it will throw
					var v = argumentWriter as Value;
					if (v != null && v.GetTypeCode() == TypeCode.Empty)
						Debug.LogError(string.Format("Command {0} with key {1} had empty value.", command, key));
				}

				// The delegate is created once and reused across commands.
				if (m_cachedArgumentWriterCallback == null)
					m_cachedArgumentWriterCallback = SerializeValueFromWriter;
				argumentWriter.WriteArgumentsToJournal(m_cachedArgumentWriterCallback);
			}

			long afterSizeBenchmark = m_buffer.Position;

			// For DictionaryValue and ListValue, the count was written up front from the
			// collection size and must match what WriteArgumentsToJournal emits, or the reader
			// drops the record.
			m_buffer.Position = beforeSizeBenchmark;
			if(argumentWriter is DictionaryValue == false && argumentWriter is ListValue == false)
			{
				// For example, three values give argc 5; at 130 the count needs two bytes instead
				// of the one placeholder byte, so the arguments shift one byte right.
				var argc =  m_valuesSerializedByWriter + 2;
				// The count may need more bytes than the placeholder, so the arguments are moved after it.
				byte[] args = new byte[(int)(afterSizeBenchmark - argsStart)];
				Array.Copy(m_buffer.GetBuffer(), (int)argsStart, args, 0, args.Length);
				m_bufferWriter.WriteCompressedInt32(argc);
				m_bufferWriter.Write(args, 0, args.Length);
				afterSizeBenchmark = m_buffer.Position;
			}
			m_buffer.Position = afterSizeBenchmark;
			m_bufferWriter.Write('@');
			random.GetBytes(m_randomness);
			m_bufferWriter.Write(m_randomness, 0, 8);
			m_hashBuffer.Write(m_buffer.GetBuffer(), 0, (int)m_buffer.Position);
			// The hash input is the record so far plus the current number; the number advances
			// only after hashing, which matches the reader.
			var commandNumberBytes = BitConverter.GetBytes(m_commandNumber);
			m_hashBuffer.Write(commandNumberBytes, 0, commandNumberBytes.Length);
			var hash = m_hmac.ComputeHash(m_hashBuffer.GetBuffer(), 0, (int)m_hashBuffer.Position);
			m_bufferWriter.Write('#');
			m_bufferWriter.Write(hash, 0, hash.Length);
			m_bufferWriter.Write('\n');
			m_commandNumber ++;
			// This goes to the BufferedStream only; nothing reaches disk until Flush or Dispose.
			m_stream.Write(m_buffer.GetBuffer(), 0, (int)m_buffer.Position);
		}

		/// <summary>
		/// Compares the first hash.Length bytes (20 for HMAC-SHA1), so otherHash must be at least
		/// that long; the 256-byte read buffer is.
		/// </summary>
		bool ValidateHashes(byte[] hash, byte[] otherHash)
		{
			bool valid = true;
			for (int i = 0; i < hash.Length; i++) {
				if (hash[i] != otherHash[i]) {
					valid = false;
					break;
				}
			}
			return valid;
		}

		/// <summary>
		/// AddCommand ignores its input here, and ExecuteCommands replays the file.
		/// </summary>
		public class Reader : IAccessor, IDisposable
		{
			Journal m_journal;
			public Reader(Journal journal)
			{
				m_journal = journal;
			}
			public void ExecuteCommands()
			{
				m_journal.ExecuteCommands();
			}
			public void AddCommand(string command, string key, IArgumentWriter entry)
			{
			}
			/// <summary>
			/// Frees the journal's single accessor slot so that OpenRead or OpenWrite can succeed
			/// again.
			/// </summary>
			public void Dispose()
			{
				m_journal.Close();
				m_journal.m_mode = null;
			}
		}

		public class Writer : IAccessor, IDisposable
		{
			Journal m_journal;
			public Writer(Journal journal)
			{
				m_journal = journal;
			}
			public void AddCommand(string command, string key, IArgumentWriter entry)
			{
				m_journal.WriteCommand(command, key, entry);
			}
			public void Dispose()
			{
				m_journal.Close();
				m_journal.m_mode = null;
			}
		}
		private interface IAccessor
		{
			void AddCommand(string command, string key, IArgumentWriter entry);
		}
        /// <summary>
        /// Returns the raw file bytes; it throws if the file is missing, and Convert.ToInt32 throws
        /// OverflowException above int.MaxValue bytes.
        /// </summary>
        public byte[] Export()
        {
            byte[] results;
            using (var file = new FileStream(m_filePath, FileMode.Open, FileAccess.Read)) {
                using (BinaryReader reader = new BinaryReader(file)) {
                    results =  reader.ReadBytes(Convert.ToInt32(file.Length));
                    reader.Close();
                }
                file.Close();
            }

            return results;

        }
        /// <summary>
        /// Replaces the file with the given bytes, truncating any old content; no header or hash is
        /// checked.
        /// </summary>
        public void Import(byte[] bytes)
        {
            using (var file = new FileStream(m_filePath, FileMode.Create, FileAccess.Write)) {
                using (BinaryWriter writer = new BinaryWriter(file)) {
                    writer.Write(bytes);
                }
            }
        }
	}

}
