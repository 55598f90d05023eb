/*
 * Wraps GZipStream to compress and decompress byte arrays and streams. The static FireEvents flag
 * chooses between one-pass reads and writes and a chunked path that raises the static Status event
 * per Chunk. Decompress sizes its output from the gzip trailer, which UncompressedLength reads
 * from the last four bytes, so input streams must be seekable.
 */
using System;

namespace cydavia.PortalClient
{
	#region GZip

	public class GZip
	{
		#region Event

		public delegate void StatusEvent(int total, int current, int progress);
		private static StatusEvent StatusHandlers;
		public static event StatusEvent Status
		{
			add { StatusHandlers += value; }
			remove { StatusHandlers -= value; }
		}
		/// <summary>
		/// Totals under 204800 send only (-1,-1,-1), and only while current is at most Chunk.
		/// Larger totals clamp current and round the percentage up: 4097 of 409600 gives 4097/4096,
		/// which becomes 2.
		/// </summary>
		private static void StatusEventHandler(int total, int current)
		{
			if (StatusHandlers != null)
			{
                if (total < 204800)
                {
					if (current <= Chunk) StatusHandlers(-1, -1, -1);
				}
				else
				{
					if (current < 0) current = 0;
					if (current > total) current = total;
					StatusHandlers(total, current, (int)Math.Ceiling((decimal)(current / (total / 100d))));
				}
				// Pumps the Windows Forms message loop so the UI can repaint between chunks; this
				// runs only when someone subscribes.
				System.Windows.Forms.Application.DoEvents();
			}
		}

		#endregion
		#region Members

		public static bool FireEvents = false;
        public static int Chunk = 4096;

		/// <summary>
		/// With leaveOpen false, closing gz also closes io. Chunked writes stop after a short
		/// piece: 10000 bytes with Chunk 4096 are written as 4096, 4096 and 1808. A length that is
		/// an exact multiple ends with an empty write.
		/// </summary>
		public static void Compress(System.IO.Stream io, byte[] data)
		{
			System.IO.Compression.GZipStream gz = new System.IO.Compression.GZipStream(io,System.IO.Compression.CompressionMode.Compress,false);
			if (!FireEvents) gz.Write(data,0,data.Length);
			else
			{
				int pos = 0;
				int len = GZip.Chunk;
				if (len < 1) len = 1;
				int read = 0;
				do
				{
					if (pos+len > data.Length) read = data.Length-pos;
					else read = len;
                    if (data.Length > GZip.Chunk) GZip.StatusEventHandler(data.Length, pos + read + 1);
					gz.Write(data,pos,read);
					pos += read;
				} while (read >= len);
			}
			gz.Close();
		}
		public static void Compress(byte[] data, ref byte[] target)
		{
			System.IO.MemoryStream io = new System.IO.MemoryStream();
			GZip.Compress(io, data);
			// ToArray still works after Compress has closed the MemoryStream.
			target = io.ToArray();
		}
		public static byte[] Decompress(System.IO.Stream io)
		{
			// Read before the GZipStream is created, because UncompressedLength seeks to the end
			// and then restores the position.
			int dec = GZip.UncompressedLength(io);

            System.IO.Compression.GZipStream gz = new System.IO.Compression.GZipStream(io, System.IO.Compression.CompressionMode.Decompress, false);
			if (!FireEvents)
			{
				byte[] ret = new byte[dec];
				int got = 0, read;
				while (got < ret.Length && (read = gz.Read(ret, got, ret.Length - got)) > 0) got += read;
				gz.Close();
				return ret;
			}
			else
			{
				System.IO.MemoryStream ms = new System.IO.MemoryStream();
				int pos = 0;
				int len = GZip.Chunk;
				if (len < 1) len = 1;
				byte[] buffer = new byte[len];
				int read = 0;
				do
				{
                    // Progress is reported before each read as pos+len+1 against the trailer size,
                    // and only when the compressed input is larger than Chunk.
                    if (io.Length > GZip.Chunk) GZip.StatusEventHandler(dec, pos + len + 1);
					read = gz.Read(buffer,0,len);
					ms.Write(buffer,0,read);
					pos += read;
				} while (read > 0);
				gz.Close();
				ms.Close();
				return ms.ToArray();
			}
		}
		public static byte[] Decompress(byte[] data)
		{
			return GZip.Decompress(new System.IO.MemoryStream(data));
		}

		/// <summary>
		/// Reads the last four bytes with BitConverter, then restores the position so decompression
		/// starts where the caller left the stream.
		/// </summary>
		public static int UncompressedLength(System.IO.Stream io)
		{
			int pos = (int)io.Position;
			io.Position = io.Length-4;
			byte[] bs = new byte[4];
			io.Read(bs, 0, bs.Length);
			io.Position = pos;
			return System.BitConverter.ToInt32(bs,0);
		}
		public static int UncompressedLength(byte[] data)
		{
			return System.BitConverter.ToInt32(data,data.Length-4);
		}

		#endregion
	}

	#endregion
}
