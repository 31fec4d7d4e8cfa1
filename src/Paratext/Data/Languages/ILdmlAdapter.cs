namespace Paratext.Data.Languages
{
	/// <summary>Reads and writes a language's writing-system (LDML) definition for a platform.</summary>
	public interface ILdmlAdapter
	{
	}
}
