namespace Paratext.Data
{
	/// <summary>Removes a project from the device.</summary>
	public interface IProjectDeleter
	{
		void DeleteProject(ScrText scrText);
	}

	/// <summary>Whether a project can be used as it is, or why not.</summary>
	public enum UnsupportedReason
	{
		/// <summary>
		/// MigrateProjectIfNeeded returns this when the project can then be used.
		/// </summary>
		Supported,
	}

	/// <summary>Brings a project or resource of an older format up to date.</summary>
	public interface IMigrationOperations
	{
		/// <summary>Brings the project up to date if it needs it; Supported when it can then be used.</summary>
		UnsupportedReason MigrateProjectIfNeeded(ScrText scrText);
	}
}
