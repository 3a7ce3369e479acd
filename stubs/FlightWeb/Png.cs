// The replacement for the flight-data web services (a stand-in, written from the app's requests
// and parsers): the pictures it serves - logos, airport and aircraft photos - are plain PNGs made
// here, coloured from the code they stand for.
using System.IO;
using StbImageWriteSharp;

namespace FlightWeb
{
	static class Png
	{
		/// <summary>
		/// A picture of two colours, both taken from the code: the top part in one, the rest (from
		/// row split on) in a darker shade.
		/// </summary>
		public static byte[] ForCode(string code, int width, int height, int split)
		{
			var h = FlightData.Hash(code.ToUpperInvariant());
			var top = (R: (byte)(60 + h % 170), G: (byte)(60 + (h >> 8) % 170), B: (byte)(60 + (h >> 16) % 170));
			var bottom = (R: (byte)(top.R / 2), G: (byte)(top.G / 2), B: (byte)(top.B / 2));

			var raw = new byte[height * width * 3];
			for (int y = 0, i = 0; y < height; y++) {
				var c = y < split ? top : bottom;
				for (int x = 0; x < width; x++) {
					raw[i++] = c.R;
					raw[i++] = c.G;
					raw[i++] = c.B;
				}
			}

			using (var png = new MemoryStream()) {
				new ImageWriter().WritePng(raw, width, height, ColorComponents.RedGreenBlue, png);
				return png.ToArray();
			}
		}
	}
}
