// The replacement for the flight-data web services (a stand-in, written from the app's requests
// and parsers): the pictures it serves - logos, airport and aircraft photos - are plain PNGs made
// here, coloured from the code they stand for.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace FlightWeb
{
	static class Png
	{
		static readonly uint[] CrcTable = MakeCrcTable();

		/// <summary>
		/// A picture of two colours, both taken from the code: the top part in one, the rest (from
		/// row split on) in a darker shade.
		/// </summary>
		public static byte[] ForCode(string code, int width, int height, int split)
		{
			var h = FlightData.Hash(code.ToUpperInvariant());
			var top = (R: (byte)(60 + h % 170), G: (byte)(60 + (h >> 8) % 170), B: (byte)(60 + (h >> 16) % 170));
			var bottom = (R: (byte)(top.R / 2), G: (byte)(top.G / 2), B: (byte)(top.B / 2));

			var raw = new byte[height * (1 + width * 3)];
			for (int y = 0, i = 0; y < height; y++) {
				raw[i++] = 0;   // filter: none
				var c = y < split ? top : bottom;
				for (int x = 0; x < width; x++) {
					raw[i++] = c.R;
					raw[i++] = c.G;
					raw[i++] = c.B;
				}
			}

			byte[] compressed;
			using (var ms = new MemoryStream()) {
				using (var z = new ZLibStream(ms, CompressionLevel.Optimal, true))
					z.Write(raw, 0, raw.Length);
				compressed = ms.ToArray();
			}

			using (var png = new MemoryStream()) {
				png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
				var header = new byte[13];
				BigEndian(header, 0, (uint)width);
				BigEndian(header, 4, (uint)height);
				header[8] = 8;      // bit depth
				header[9] = 2;      // colour type: RGB
				Chunk(png, "IHDR", header);
				Chunk(png, "IDAT", compressed);
				Chunk(png, "IEND", new byte[0]);
				return png.ToArray();
			}
		}

		static void Chunk(Stream s, string type, byte[] data)
		{
			var buf = new byte[4];
			BigEndian(buf, 0, (uint)data.Length);
			s.Write(buf, 0, 4);
			var typeAndData = new byte[4 + data.Length];
			Encoding.ASCII.GetBytes(type, 0, 4, typeAndData, 0);
			Array.Copy(data, 0, typeAndData, 4, data.Length);
			s.Write(typeAndData, 0, typeAndData.Length);
			BigEndian(buf, 0, Crc32(typeAndData));
			s.Write(buf, 0, 4);
		}

		static void BigEndian(byte[] buf, int offset, uint value)
		{
			buf[offset] = (byte)(value >> 24);
			buf[offset + 1] = (byte)(value >> 16);
			buf[offset + 2] = (byte)(value >> 8);
			buf[offset + 3] = (byte)value;
		}

		static uint[] MakeCrcTable()
		{
			var table = new uint[256];
			for (uint n = 0; n < 256; n++) {
				var c = n;
				for (int k = 0; k < 8; k++)
					c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
				table[n] = c;
			}
			return table;
		}

		static uint Crc32(byte[] data)
		{
			var c = 0xFFFFFFFF;
			foreach (var b in data)
				c = CrcTable[(c ^ b) & 0xFF] ^ (c >> 8);
			return c ^ 0xFFFFFFFF;
		}
	}
}
