using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;
using Paratext.Data;
using Paratext.Data.RegistryServerAccess;
using Paratext.Data.Users;
using PtxUtils;
using PTLite.jsonInterops;

namespace PTLite
{
	public abstract partial class BaseContentImplementation
	{
		#region licences and registration (the registry)
		/// <summary>The projects' licences as the registry last gave them, by project guid.</summary>
		readonly Dictionary<string, JSONProjectLicense> _licenses = new Dictionary<string, JSONProjectLicense>();

		/// <summary>
		/// The licence of the project with this guid, as the registry gave it (asked once, until <see cref="RefreshLicense"/>);
		/// null when the registry can't be reached. A licence that the registry refuses is invalid.
		/// </summary>
		public virtual JSONProjectLicense GetProjectLicense(string guid)
		{
			// Monitor locks are reentrant, so the RefreshLicense below can take this same lock
			// again on this thread.
			lock (_licenses)
			{
				// A null guid is kept under "". RefreshLicense never asks the registry for it and
				// keeps nothing for it, so it always gives null.
				if (!_licenses.ContainsKey(guid ?? ""))
					RefreshLicense(guid);
				return _licenses.TryGetValue(guid ?? "", out JSONProjectLicense license) ? license : null;
			}
		}

		/// <summary>Asks the registry for the licence of the project with this guid again.</summary>
		public virtual void RefreshLicense(string guid)
		{
			JSONProjectLicense license = null;
			if (InternetAccess.Status == InternetAccessStatus.Available && !string.IsNullOrEmpty(guid))
			{
				try
				{
					license = JsonConvert.DeserializeObject<JSONProjectLicense>(RegistryServer.Client.Get("projects/" + guid + "/license"));
				}
				catch (HttpRequestException e) when (e.StatusCode != null)
				{
					// With a status code the registry answered and refused. The licence is kept as
					// invalid, and the registry isn't asked again until RefreshLicense.
					TraceWarning("The registry refused the licence of project {0}: {1}", guid, e.Message);
					license = new JSONProjectLicense { projectId = guid, isInvalid = true };
				}
				catch (HttpRequestException e)
				{
					// Without a status code the registry wasn't reached. The licence stays null,
					// so nothing is kept and the next GetProjectLicense asks again.
					TraceError("The registry can't be reached for the licence of project {0}: {1}", guid, e.Message);
				}
			}
			lock (_licenses)
			{
				// A null licence removes any earlier one, so an unreachable registry leaves no old
				// licence behind. A licence is only non-null when the guid is non-empty.
				if (license == null)
					_licenses.Remove(guid ?? "");
				else
					_licenses[guid] = license;
			}
		}

		/// <summary>True when the registry accepts the device's user as registered.</summary>
		public virtual bool IsRegistered => IsValidRegistration(RegistrationInfo.DefaultUser.Name, RegistrationInfo.DefaultUser.RegistrationCode);

		/// <summary>
		/// Keeps the user's registration (<see cref="RegistrationDetails"/>) when the registry accepts it: true then when the
		/// user changed, for the app to restart with the new user. A refused registration leaves the device's as it was.
		/// </summary>
		public virtual bool UpdateRegistration(string jsonRegistrationDetails)
		{
			var details = JsonConvert.DeserializeObject<RegistrationDetails>(jsonRegistrationDetails);
			if (!IsValidRegistration(details.name, details.code))
				return false;
			// Taken before the new name and code are written to the settings below.
			bool userChanged = details.name != RegistrationInfo.DefaultUser.Name;
			DataSettings<IParatextDataSettings>.Default.RegistrationName = details.name;
			DataSettings<IParatextDataSettings>.Default.RegistrationCode = details.code;
			InitializeRegistryServer();
			return userChanged;
		}

		/// <summary>
		/// True when the registry accepts the name and code as a registration. An empty name or code is no registration
		/// and isn't asked about; an unreachable registry accepts none.
		/// </summary>
		public virtual bool IsValidRegistration(string name, string code)
		{
			if (string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(code) || InternetAccess.Status != InternetAccessStatus.Available)
				return false;
			IRESTClient client = RegistryServer.Client;
			try
			{
				// The shared registry client is switched to the candidate's name and code for this
				// one request.
				client.SetAuthentication(name, code);
				// Any HttpRequestException counts as a refusal, including one where the registry
				// couldn't be reached.
				client.Get("registration");
				return true;
			}
			catch (HttpRequestException e)
			{
				TraceWarning("The registry refused the registration of {0}: {1}", name, e.Message);
				return false;
			}
			finally
			{
				// Runs on acceptance, refusal or any other exception, so the client always goes
				// back to the device's user.
				client.SetAuthentication(RegistrationInfo.DefaultUser.Name, RegistrationInfo.DefaultUser.RegistrationCode);
			}
		}
		#endregion
	}
}
