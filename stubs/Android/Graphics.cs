// Android stand-in: Android.Graphics - colours, typefaces, bitmaps (decoded and encoded for real
// through StbImageSharp and StbImageWriteSharp) and the drawables the app makes.
using System;
using System.Globalization;
using System.IO;

namespace Android.Graphics
{
	public struct Color
	{
		public Color(int r, int g, int b) : this(r, g, b, 255)
		{
		}

		public Color(int r, int g, int b, int a)
		{
			R = (byte)r;
			G = (byte)g;
			B = (byte)b;
			A = (byte)a;
		}

		public Color(int argb) : this((argb >> 16) & 0xff, (argb >> 8) & 0xff, argb & 0xff, (argb >> 24) & 0xff)
		{
		}

		public byte A { get; }
		public byte R { get; }
		public byte G { get; }
		public byte B { get; }

		public int ToArgb() => (A << 24) | (R << 16) | (G << 8) | B;

		public static implicit operator int(Color color) => color.ToArgb();

		public static Color Rgb(int red, int green, int blue) => new Color(red, green, blue);

		/// <summary>"#RRGGBB" or "#AARRGGBB".</summary>
		public static Color ParseColor(string colorString)
		{
			var hex = colorString.TrimStart('#');
			// Only hex forms parse here; a colour name such as "red", which Android's parseColor
			// accepts, makes uint.Parse throw.
			var value = uint.Parse(hex, NumberStyles.HexNumber);
			if (hex.Length == 6)
				value |= 0xff000000;
			else if (hex.Length != 8)
				throw new ArgumentException("Unknown color", nameof(colorString));
			return new Color(unchecked((int)value));
		}

		public static Color Black => new Color(0, 0, 0);
		public static Color White => new Color(255, 255, 255);
		public static Color Transparent => new Color(0, 0, 0, 0);
		public static Color LightBlue => new Color(173, 216, 230);
		public static Color Orange => new Color(255, 165, 0);

		public override string ToString() => $"#{ToArgb():X8}";
	}

	[Flags]
	public enum PaintFlags
	{
		StrikeThruText = 16
	}

	/// <summary>Nothing is drawn, so text measures nothing.</summary>
	public class Paint : Java.Lang.Object
	{
		public float MeasureText(string text) => 0;
	}

	public class Typeface : Java.Lang.Object
	{
		/// <summary>Opens the font asset, which must exist; nothing is drawn with it.</summary>
		public static Typeface CreateFromAsset(Android.Content.Res.AssetManager mgr, string path)
		{
			mgr.Open(path).Dispose();
			return new Typeface();
		}
	}

	public class Bitmap : Java.Lang.Object
	{
		public enum CompressFormat
		{
			Png
		}

		internal Bitmap(int width, int height, byte[] rgba)
		{
			Width = width;
			Height = height;
			Pixels = rgba;
		}

		public int Width { get; }

		public int Height { get; }

		internal byte[] Pixels { get; }

		public bool Compress(CompressFormat format, int quality, Stream stream)
		{
			new StbImageWriteSharp.ImageWriter().WritePng(Pixels, Width, Height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
			return true;
		}
	}

	public static class BitmapFactory
	{
		/// <summary>Decodes an image; null when the bytes are not one, as on Android.</summary>
		public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
		{
			try
			{
				// An offset or length outside the array also ends in null here, because the span's
				// exception is caught, where Android throws for them.
				var image = StbImageSharp.ImageResult.FromMemory(new ReadOnlySpan<byte>(data, offset, length).ToArray(), StbImageSharp.ColorComponents.RedGreenBlueAlpha);
				return new Bitmap(image.Width, image.Height, image.Data);
			}
			catch (Exception)
			{
				return null;
			}
		}

		public static Bitmap DecodeStream(Stream stream)
		{
			using (var ms = new MemoryStream())
			{
				stream.CopyTo(ms);
				var bytes = ms.ToArray();
				return DecodeByteArray(bytes, 0, bytes.Length);
			}
		}
	}
}

namespace Android.Graphics.Drawables
{
	public class Drawable : Java.Lang.Object
	{
	}

	public class ColorDrawable : Drawable
	{
		public ColorDrawable(Color color)
		{
			Color = color;
		}

		public Color Color { get; }
	}

	public class GradientDrawable : Drawable
	{
		public enum Orientation
		{
			TopBottom
		}

		/// <summary>
		/// The orientation and colours are not kept by this stub, where Android's drawable stores
		/// and paints them.
		/// </summary>
		public void SetOrientation(Orientation orientation)
		{
		}

		public void SetColors(int[] colors)
		{
		}
	}
}
