/*
 * Serves reads of a FileStream from a 256 KiB in-memory buffer and copies every byte handed out by
 * Read into a shared hash MemoryStream. The journal reader calls ResetHash at the start of each
 * record and then hashes that stream from 0 to its Position. That hash therefore covers exactly
 * the bytes consumed since the reset. Position is the logical read offset in the file.
 */
using System.Security;
using System.Security.Cryptography;
using System.IO;

namespace MelriLor.Core.Storage
{
	public class HashedBufferedStream : Stream
	{
		MemoryStream m_stream;
		FileStream m_fileStream;
		byte[] m_buffer = new byte[1024 * 256];
		MemoryStream m_hashStream;

		public HashedBufferedStream(FileStream stream, MemoryStream hashBuffer)
		{
			m_hashStream = hashBuffer;
			m_stream = new MemoryStream(m_buffer);
			m_fileStream = stream;
			FillBuffer();
		}
		bool FillBuffer()
		{
			// ran out of data stopping
			if (m_fileStream.Position == m_fileStream.Length) {
				m_stream.SetLength(0);
				m_stream.Position = 0;
				return false;
			}
			int read = m_fileStream.Read(m_buffer, 0, m_buffer.Length);
			m_stream.SetLength(read);
			m_stream.Position = 0;
			return read > 0;
		}
		public void ResetHash()
		{
			// Only the position is rewound and stale bytes beyond it remain, so callers must hash
			// up to Position, not Length.
			m_hashStream.Position = 0;
		}
		override public int Read(byte[] array, int offset, int count)
		{
			int totalRead = 0;
			var readCount = count;
			// we might have to fetch the buffer which means multiple reads
			while (totalRead != count) {
				var read = m_stream.Read(array, offset + totalRead, readCount);
				// if the read was different from what we wanted then that means we have to get more data
				if (read != readCount) {
					// failed to get more data, stop
					if (FillBuffer() == false) {
						totalRead += read;
						break;
					}
				}
				totalRead += read;
				readCount -= read;
				// try again with more data in the buffer
			}
			// Only bytes actually delivered are appended to the hash, including a short final read
			// at end of file.
			m_hashStream.Write(array, offset, totalRead);
			return totalRead;
		}

		public override bool CanRead
		{
			get
			{
				return m_stream.CanRead;
			}
		}

		public override bool CanSeek
		{
			get
			{
				return m_stream.CanSeek;
			}
		}

		public override bool CanWrite
		{
			get
			{
				return m_stream.CanWrite;
			}
		}

		public override void Flush()
		{
			m_stream.Position = 0;
			m_stream.WriteTo(m_fileStream);
			m_fileStream.Flush();
			m_stream.Position = 0;
		}

		public override long Length
		{
			get
			{
				return m_fileStream.Length;
			}
		}

		public override long Position
		{
			get
			{
				var pos_file = m_fileStream.Position;
				var pos_buf = m_stream.Position;
				var len_buf = m_stream.Length;
				// Example: after one fill of a 300 000 byte file, the file sits at 262 144 with
				// 262 144 bytes buffered, so buffer offset 100 gives 262 144 - 262 144 + 100 =
				// 100.
				return (pos_file - len_buf) + pos_buf;
			}
			set
			{
				m_fileStream.Position = value;
				FillBuffer();
			}
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			return m_stream.Seek(offset, origin);
		}

		public override void SetLength(long value)
		{
			m_stream.SetLength(value);
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			m_hashStream.Write(buffer, offset, count);
			m_stream.Write(buffer, offset, count);
		}
	}


}
