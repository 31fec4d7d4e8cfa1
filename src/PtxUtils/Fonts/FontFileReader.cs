using System.Collections.Generic;
using System.IO;
using System.Text;

namespace PtxUtils.Fonts
{
	/// <summary>The names a TrueType/OpenType font file gives itself.</summary>
	public class TTFFile
	{
		public TTFFile(string path)
		{
			Path = path;
		}

		public string Path { get; }

		/// <summary>The full font name (name id 4), null if the file has none.</summary>
		public string FullName { get; internal set; }

		/// <summary>The family names (name ids 1 and 16) in all the languages the file has.</summary>
		public List<string> FamilyNames { get; } = new List<string>();
	}

	/// <summary>Reads the 'name' table of TrueType/OpenType font files.</summary>
	public static class FontFileReader
	{
		private const int FamilyNameId = 1;
		private const int FullNameId = 4;
		private const int TypographicFamilyNameId = 16;

		/// <summary>
		/// Reads the names of the font in <paramref name="path"/>. A file that is not a font, or has no readable
		/// 'name' table, gives a TTFFile with no names. A missing file throws FileNotFoundException.
		/// </summary>
		public static TTFFile ReadTTF(string path)
		{
			var font = new TTFFile(path);
			using (FileStream stream = File.OpenRead(path))
			{
				// The offset table is 12 bytes: the version, then the table count at offset 4.
				byte[] header = ReadBytes(stream, 0, 12);
				if (header == null)
					return font;
				uint version = ReadUInt32(header, 0);
				if (version != 0x00010000 && version != 0x4F54544F && version != 0x74727565) // 1.0, 'OTTO', 'true'
					return font;
				// Each table record is 16 bytes: tag, checksum, offset at 8 and length at 12. For
				// example, 10 tables read 160 bytes from offset 12.
				byte[] records = ReadBytes(stream, 12, 16 * ReadUInt16(header, 4));
				if (records == null)
					return font;
				for (int record = 0; record < records.Length; record += 16)
				{
					/// <summary>
					/// Only the first 'name' record is read; the loop stops after it even when the
					/// table is unreadable.
					/// </summary>
					if (Encoding.ASCII.GetString(records, record, 4) != "name")
						continue;
					/// <summary>
					/// A length beyond int range turns negative here, and ReadBytes then returns
					/// null.
					/// </summary>
					byte[] table = ReadBytes(stream, ReadUInt32(records, record + 8), (int)ReadUInt32(records, record + 12));
					if (table != null)
						ReadNameTable(table, font);
					break;
				}
			}
			return font;
		}

		private static byte[] ReadBytes(Stream stream, long offset, int length)
		{
			// Ranges outside the file give null instead of an exception. For example, offset 100
			// with length 50 in a 120-byte file gives null.
			if (length < 0 || offset + length > stream.Length)
				return null;
			var bytes = new byte[length];
			stream.Position = offset;
			stream.ReadExactly(bytes, 0, length);
			return bytes;
		}

		private static void ReadNameTable(byte[] table, TTFFile font)
		{
			// The header is 6 bytes: format, record count at 2 and the string storage offset at 4.
			if (table.Length < 6)
				return;
			int count = ReadUInt16(table, 2);
			int strings = ReadUInt16(table, 4);
			int fullNameRank = int.MaxValue;
			// Records are 12 bytes each; the loop stops at the stated count or at the table's end,
			// whichever comes first.
			for (int record = 6; record < 6 + 12 * count && record + 12 <= table.Length; record += 12)
			{
				int platformId = ReadUInt16(table, record);
				int encodingId = ReadUInt16(table, record + 2);
				int languageId = ReadUInt16(table, record + 4);
				int nameId = ReadUInt16(table, record + 6);
				int length = ReadUInt16(table, record + 8);
				/// <summary>
				/// String offsets count from the start of the string storage, not from the start of
				/// the table.
				/// </summary>
				int offset = strings + ReadUInt16(table, record + 10);
				if (nameId != FamilyNameId && nameId != FullNameId && nameId != TypographicFamilyNameId)
					continue;
				if (offset + length > table.Length)
					continue;
				string name = Decode(table, offset, length, platformId, encodingId);
				/// <summary>
				/// Strings in encodings Decode doesn't handle come back null and are skipped.
				/// </summary>
				if (string.IsNullOrEmpty(name))
					continue;
				if (nameId == FullNameId)
				{
					// Prefer English (Windows US English, then Mac English), then whichever comes first.
					int rank = platformId == 3 && languageId == 0x0409 ? 0 : platformId == 1 && languageId == 0 ? 1 : 2;
					// The comparison is strict, so among names of equal rank the first one in the
					// file is kept.
					if (rank < fullNameRank)
					{
						fullNameRank = rank;
						font.FullName = name;
					}
				}
				else if (!font.FamilyNames.Contains(name))
					font.FamilyNames.Add(name);
			}
		}

		private static string Decode(byte[] data, int offset, int length, int platformId, int encodingId)
		{
			// The Unicode platform and these Windows encodings store UTF-16 big-endian.
			if (platformId == 0 || (platformId == 3 && (encodingId == 0 || encodingId == 1 || encodingId == 10)))
				return Encoding.BigEndianUnicode.GetString(data, offset, length);
			if (platformId == 1 && encodingId == 0)
				return Encoding.Latin1.GetString(data, offset, length); // Mac Roman agrees with Latin-1 on ASCII letters
			return null;
		}

		private static int ReadUInt16(byte[] data, int offset)
		{
			// Big-endian, so bytes 0x01 0x02 give 258.
			return (data[offset] << 8) | data[offset + 1];
		}

		private static uint ReadUInt32(byte[] data, int offset)
		{
			return ((uint)data[offset] << 24) | ((uint)data[offset + 1] << 16) | ((uint)data[offset + 2] << 8) | data[offset + 3];
		}
	}
}
