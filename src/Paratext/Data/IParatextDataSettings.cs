namespace Paratext.Data
{
	/// <summary>Settings that the application keeps for Paratext.Data (see DataSettings).</summary>
	public interface IParatextDataSettings
	{
		/// <summary>Registered user name; empty when the device is not registered.</summary>
		string RegistrationName { get; set; }

		/// <summary>Registration code of the registered user; empty when the device is not registered.</summary>
		string RegistrationCode { get; set; }
	}
}
