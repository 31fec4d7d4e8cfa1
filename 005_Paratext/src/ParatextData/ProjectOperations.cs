namespace Paratext.Data
{
	/// <summary>Removes a project from the device.</summary>
	public interface IProjectDeleter
	{
		void DeleteProject(ScrText scrText);
	}

	/// <summary>Brings a project or resource of an older format up to date.</summary>
	public interface IMigrationOperations
	{
	}
}
