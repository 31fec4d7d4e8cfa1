using Paratext.Data;
using Paratext.Data.Languages;
using Paratext.Data.Users;

namespace SharedNonPortable
{
	/// <summary>
	/// An implementation of IRESTClient that wraps a RESTClient to talk to the
	/// Registry server. Each request with call options also carries the platform name
	/// in the "Sec-CH-UA-Platform" header.
	///
	/// Note that the PT8 version uses an abstract base class, while this one uses an interface.
	/// </summary>
	public class ParatextLiteRegistryServerRESTClient : IRESTClient
	{
		private RESTClient _restClient;
		private string _platformName;

		/// <summary>
		/// Log in REST mode for registry API requests.
		/// </summary>
		/// <param name="defaultVersion">Calling assembly supplies (i.e. PTLite.jsonInterops.jsoninteropsbase) the current
		/// default and assumes the client name and so forth</param>
		/// <param name="platformName">Platform name sent with requests</param>
		public ParatextLiteRegistryServerRESTClient(string defaultVersion, string platformName)
		{
			_platformName = platformName;
			// Every request goes to the registry server's /api8/ path with the given default
			// version.
			_restClient = new RESTClient(InternetAccess.RegistryServer + "/api8/", defaultVersion);
			// Use REST login credentials
			_restClient.SetAuthentication(RegistrationInfo.DefaultUser.Name, RegistrationInfo.DefaultUser.RegistrationCode);
			// Last-modified caching applies to every request made through this client.
			_restClient.UseLastModifiedCaching = true;
		}

		private RESTClient.CgiCallOptions UpdateHeader(RESTClient.CgiCallOptions options)
		{
			// Null options pass through unchanged, so that request carries no platform header.
			if (options == null)
				return options;
			// Indexer assignment overwrites any platform header already set on these options.
			options.Headers["Sec-CH-UA-Platform"] = _platformName;
			return options;
		}

		public string Delete(string cgiCall)
		{
			// Calls that take no options never carry the platform header.
			return _restClient.Delete(cgiCall);
		}

		public string Get(string cgiCall, params string[] queryvars)
		{
			return _restClient.Get(cgiCall, queryvars);
		}

		public string Get(RESTClient.CgiCallOptions options, string cgiCall, params string[] queryvars)
		{
			return _restClient.Get(UpdateHeader(options), cgiCall, queryvars);
		}

		public bool GetFile(string cgiCall, string outputFile, params string[] queryvars)
		{
			return _restClient.GetFile(cgiCall, outputFile, queryvars);
		}

		public byte[] GetStreaming(string cgiCall, params string[] queryvars)
		{
			return _restClient.GetStreaming(cgiCall, queryvars);
		}

		public string Head(RESTClient.CgiCallOptions options, string cgiCall, params string[] queryvars)
		{
			return _restClient.Head(UpdateHeader(options), cgiCall, queryvars);
		}

		public string PostJsonFormData(RESTClient.CgiCallOptions options, string cgiCall, string postData)
		{
			// Sends through PostFormData. The Json in the method name does not change the call.
			return _restClient.PostFormData(UpdateHeader(options), cgiCall, postData);
		}

		public string PutFormData(RESTClient.CgiCallOptions options, string cgiCall, string putData, string dataType = "json")
		{
			return _restClient.PutFormData(UpdateHeader(options), cgiCall, putData, dataType);
		}

		public void SetAuthentication(string newUsername, string newPassword)
		{
			_restClient.SetAuthentication(newUsername, newPassword);
		}
	}
}
