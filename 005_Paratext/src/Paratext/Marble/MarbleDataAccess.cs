namespace Paratext.Marble
{
	/// <summary>
	/// Access to the data of enhanced (Marble) resources. These resources may be absent; their data is read from
	/// the installed resources when a job asks for it, so there is nothing to load at start.
	/// </summary>
	public class MarbleDataAccess
	{
		public static MarbleDataAccess Default { get; } = new MarbleDataAccess();

		public bool IsInitialized { get; private set; }

		public void Initialize()
		{
			IsInitialized = true;
		}
	}
}
