namespace Paratext.Data.ProjectFileAccess
{
	/// <summary>Gives the password of a zipped resource.</summary>
	public interface IZippedResourcePasswordProvider
	{
	}
}
