using Paratext.Data.Archiving;

namespace Paratext.Marble
{
	/// <summary>An enhanced (Marble) resource, or one of the lexicons, texts or image collections they read, that the Digital Bible Library offers.</summary>
	public class InstallableRemoteMarbleResource : InstallableDBLResource
	{
		public InstallableRemoteMarbleResource(string name, string fullName, string languageName, int revision)
			: base(name, fullName, languageName, revision, false)
		{
		}
	}
}
