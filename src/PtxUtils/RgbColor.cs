namespace PtxUtils
{
	/// <summary>A colour given by its red, green, blue and alpha parts (0-255 each).</summary>
	public readonly struct RgbColor
	{
		public RgbColor(int red, int green, int blue, int alpha = 255)
		{
			// The casts keep only the low 8 bits: 256 becomes 0 and -1 becomes 255.
			R = (byte)red;
			G = (byte)green;
			B = (byte)blue;
			A = (byte)alpha;
		}

		public byte R { get; }
		public byte G { get; }
		public byte B { get; }
		public byte A { get; }

		/// <summary>The colour packed as 0xAARRGGBB.</summary>
		public int ARGB => (A << 24) | (R << 16) | (G << 8) | B;
	}
}
