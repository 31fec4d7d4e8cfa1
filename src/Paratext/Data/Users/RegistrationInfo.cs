using PtxUtils;

namespace Paratext.Data.Users
{
	/// <summary>A registered user: name and registration code.</summary>
	public class RegistrationInfo
	{
		public RegistrationInfo(string name, string registrationCode)
		{
			// Null becomes empty, so Name and RegistrationCode are never null.
			Name = name ?? "";
			RegistrationCode = registrationCode ?? "";
		}

		public string Name { get; }

		public string RegistrationCode { get; }

		/// <summary>The name of the user registered on this device (empty when none is).</summary>
		public static string UserName => DefaultUser.Name;

		/// <summary>
		/// The user registered on this device, from the settings (DataSettings&lt;IParatextDataSettings&gt;);
		/// an unregistered device gives a user with empty name and code.
		/// </summary>
		public static RegistrationInfo DefaultUser
		{
			get
			{
				// A new object is built from the settings on each read; with no settings, name and
				// code are both empty.
				IParatextDataSettings settings = DataSettings<IParatextDataSettings>.Default;
				return new RegistrationInfo(settings?.RegistrationName, settings?.RegistrationCode);
			}
		}
	}
}
