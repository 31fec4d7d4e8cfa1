using System.Linq;

namespace Paratext.Data
{
	/// <summary>An id written as hexadecimal digits, such as a project's guid.</summary>
	public class HexId
	{
		public HexId(string id)
		{
			// Lowercased so ids written in either case compare the same.
			Id = id.ToLowerInvariant();
		}

		public string Id { get; }

		/// <summary>
		/// Two lowercase hex digits for each of the guid's 16 bytes: 32 characters.
		/// </summary>
		public static HexId CreateNew() => new HexId(string.Concat(System.Guid.NewGuid().ToByteArray().Select(b => b.ToString("x2"))));

		public override string ToString() => Id;
	}
}
