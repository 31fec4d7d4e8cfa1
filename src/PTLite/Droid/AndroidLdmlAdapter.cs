using Paratext.Data.Languages;

namespace PTLite.Droid
{
	/// <summary>Writing-system definitions on Android.</summary>
	public class AndroidLdmlAdapter : ILdmlAdapter
	{
	}
}
