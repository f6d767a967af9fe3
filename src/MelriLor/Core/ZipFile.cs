/*
 * Reads a ZIP archive held in a byte array or in a seekable stream. The constructor finds the end
 * record near the end of the data, follows it to the central directory and adds one item to
 * Entries for each listed file. Extract then seeks to an entry's local header, skips its name and
 * extra field, and copies the stored or inflated bytes into the caller's stream. Open and Extract
 * both reposition the shared m_zipStream, so overlapping calls on one instance would disturb each
 * other's position.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Collections.Generic;

namespace MelriLor.Core
{
	public class ZipFile
	{
		const int MinEndRecordSize = 22;
		/// <summary>
		/// The fixed 22-byte end record plus the longest comment a 16-bit length allows: 22 + 65535
		/// = 65557.
		/// </summary>
		const int MaxEndRecordSize = 65557;
		const int MinCentralDirectorySize = 46;
		const int MinFileHeaderSize = 30;
		const uint EndRecordSignature = 0x06054B50;
		const uint CentralDictionaryHeaderSignature = 0x02014B50;

		class EndRecord
		{
			public uint SizeCentralDirectory;
			public uint OffsetCentralDirectory;
		}

		public enum Compression : ushort
		{
			Store = 0,
			Deflate = 8,
			Invalid = 0xffff,
		}

		public class Entry
		{
			public Compression Mode;
			public uint Offset;
			public uint CompressedSize;
			public uint UncompressedSize;
			public string FileName;
		}

		private Stream m_zipStream = null;

		public LinkedList<Entry> Entries
		{
			get;
			private set;
		}

		public ZipFile(byte[] data)
		{
			m_zipStream = new MemoryStream(data, false);
			this.Entries = new LinkedList<Entry>();
			Open();
		}

		public ZipFile(Stream stream)
		{
			m_zipStream = stream;
			this.Entries = new LinkedList<Entry>();
			Open();
		}

		private void Open()
		{
			// Data shorter than one end record leaves Entries empty instead of throwing.
			if (m_zipStream.Length < MinEndRecordSize) {
				return;
			}

			EndRecord endRecord = ReadEndRecord(m_zipStream);
			if (endRecord == null) {
				return;
			}

			m_zipStream.Seek (endRecord.OffsetCentralDirectory, SeekOrigin.Begin);

			byte [] buffer = new byte[MinCentralDirectorySize];
			var endPosition = endRecord.OffsetCentralDirectory + endRecord.SizeCentralDirectory;
			// Each pass reads the fixed 46-byte part of one central directory header, then its
			// name, then skips the extra field and comment so that the next pass starts on the
			// next header.
			while (m_zipStream.Position < endPosition) {
				if (m_zipStream.Read (buffer, 0, MinCentralDirectorySize) != MinCentralDirectorySize) {
					break;
				}

				uint signature = BitConverter.ToUInt32 (buffer, 0);
				if (signature != CentralDictionaryHeaderSignature) {
					break;
				}

				ushort compressMethod = BitConverter.ToUInt16 (buffer, 10);
				uint compressedSize = BitConverter.ToUInt32 (buffer, 20);
				uint uncompressedSize = BitConverter.ToUInt32 (buffer, 24);
				ushort fileNameSize = BitConverter.ToUInt16 (buffer, 28);
				ushort extraSize = BitConverter.ToUInt16 (buffer, 30);
				ushort commentSize = BitConverter.ToUInt16 (buffer, 32);
				ushort sectionNumber = BitConverter.ToUInt16 (buffer, 34);
				uint relativeAddres = BitConverter.ToUInt32 (buffer, 42);

				// A nonzero value at offset 34 ends the listing, as a short read or a wrong
				// signature does; entries already added are kept.
				if (sectionNumber != 0) {
					break;
				}

				Entry entry = new Entry ();
				var encoding = System.Text.Encoding.UTF8;
				if (fileNameSize > 0) {
					byte [] nameBytes = new byte[fileNameSize];
					m_zipStream.Read (nameBytes, 0, fileNameSize);
					entry.FileName = encoding.GetString (nameBytes, 0, fileNameSize);
				}

				entry.CompressedSize = compressedSize;
				entry.UncompressedSize = uncompressedSize;
				// Methods other than store (0) and deflate (8) are recorded as Invalid, and
				// Extract returns false for them.
				if (compressMethod == 0) {
					entry.Mode = Compression.Store;
				} else if (compressMethod == 8) {
					entry.Mode = Compression.Deflate;
				} else {
					entry.Mode = Compression.Invalid;
				}

				entry.Offset = relativeAddres;
				this.Entries.AddLast (entry);
				m_zipStream.Seek (extraSize + commentSize, SeekOrigin.Current);
			}
		}

		public bool Extract(Entry entry,Stream stream)
		{
			byte [] buffer = new byte[65536];
			m_zipStream.Seek (entry.Offset, SeekOrigin.Begin);
			if (m_zipStream.Read (buffer, 0, MinFileHeaderSize) != MinFileHeaderSize) {
				return false;
			}

			uint signature = BitConverter.ToUInt32 (buffer, 0);
			if (signature != 0x04034b50) {
				return false;
			}

			ushort fileSize = BitConverter.ToUInt16 (buffer, 26);
			ushort extraSize = BitConverter.ToUInt16 (buffer, 28);
			// The name and extra lengths in the local header can differ from those in the central
			// directory, so they are read here and not reused.
			m_zipStream.Seek (fileSize + extraSize, SeekOrigin.Current);
			if (entry.Mode == Compression.Deflate) {
				DeflateStream intflate = new DeflateStream (m_zipStream, CompressionMode.Decompress);
				return CopyStream (intflate, stream, buffer, (int)entry.UncompressedSize);
			}

			if((ushort)entry.Mode == (ushort)Compression.Store) {
				return CopyStream (m_zipStream, stream, buffer, (int)entry.UncompressedSize);
			}
			return false;
		}

		/// <summary>
		/// Copies exactly totalSize bytes in chunks no larger than the buffer and returns false if
		/// the input ends early. With totalSize 100000 and a 65536-byte buffer, it reads 65536
		/// bytes and then 34464.
		/// </summary>
		private bool CopyStream(Stream input,Stream output,byte[] buffer,int totalSize)
		{
			int readBytes = 0;
			while (readBytes < totalSize) {
				int remain = totalSize - readBytes;
				int readRemain = remain > buffer.Length ? buffer.Length : remain;
				int read = input.Read (buffer, 0, readRemain);
				if (read == 0) {
					break;
				}
				output.Write (buffer, 0, read);
				readBytes += read;
			}
			return readBytes == totalSize;
		}

		private EndRecord ReadEndRecord(Stream stream)
		{
			byte [] buffer = new byte[MaxEndRecordSize];
			stream.Seek (Math.Max (0, stream.Length - MaxEndRecordSize), SeekOrigin.Begin);
			int totalSize = stream.Read (buffer, 0, buffer.Length);
			if (totalSize < MinFileHeaderSize)
				return null;
			EndRecord result = new EndRecord ();
			// Fast path for an archive with no comment: the end record then fills the last 22
			// bytes of the buffer, with the directory size at offset 12 and its offset at 16.
			if (BitConverter.ToUInt32 (buffer, buffer.Length - MinEndRecordSize) == EndRecordSignature) {
				int cursor = buffer.Length - MinEndRecordSize;
				result.SizeCentralDirectory = BitConverter.ToUInt32 (buffer, cursor + 12);
				result.OffsetCentralDirectory = BitConverter.ToUInt32 (buffer, cursor + 16);
				return result;
			}

			int fileSize = buffer.Length;
			for (int i = 0; i < fileSize; i++) {
				// Otherwise scans forward for the first 'P' byte that begins the signature, since
				// 0x50 ('P') is the signature's low byte in little-endian order.
				if (buffer [i] == 'P' && BitConverter.ToInt32 (buffer, i) == EndRecordSignature) {
					result.SizeCentralDirectory = BitConverter.ToUInt32 (buffer, i + 12);
					result.OffsetCentralDirectory = BitConverter.ToUInt32 (buffer, i + 16);
					return result;
				}
			}
			return null;
		}
	}
}
