namespace Paratext.Data.Interlinear
{
	/// <summary>What an interlinear glosses a text into.</summary>
	public enum InterlinearType { English }

	/// <summary>
	/// How a project's interlinear is set up: the project whose language its glosses are in (the model: given, or the
	/// project's InterlinearModelText setting). PTLite exports no approved glosses to another project.
	/// </summary>
	public class InterlinearSetup
	{
		public InterlinearSetup(InterlinearType type, ScrText scrText, string modelScrTextName)
		{
			// Only a null name falls back to the setting. An empty name given here is kept, and
			// then SetupComplete is false.
			MdlScrTextName = modelScrTextName ?? scrText.Settings.InterlinearModelText;
		}

		public string MdlScrTextName { get; }

		public bool ExportOnApprove => false;

		public string ExportScrTextName => null;

		/// <summary>Whether the model project is named and here.</summary>
		public bool SetupComplete => !string.IsNullOrEmpty(MdlScrTextName) && ScrTextCollection.IsPresent(MdlScrTextName);
	}
}
