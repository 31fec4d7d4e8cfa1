/*
 * Declares the calls a registry client offers: each names its CGI call and may add query
 * variables, options or form data, and most return the server's answer as a string.
 */
namespace Paratext.Data
{
	/// <summary>A client for the registry server's REST interface.</summary>
	public interface IRESTClient
	{
		string Delete(string cgiCall);
		string Get(string cgiCall, params string[] queryvars);
		string Get(RESTClient.CgiCallOptions options, string cgiCall, params string[] queryvars);
		bool GetFile(string cgiCall, string outputFile, params string[] queryvars);
		byte[] GetStreaming(string cgiCall, params string[] queryvars);
		string Head(RESTClient.CgiCallOptions options, string cgiCall, params string[] queryvars);
		string PostJsonFormData(RESTClient.CgiCallOptions options, string cgiCall, string postData);
		/// <summary>
		/// Unless a caller gives another, the data type is "json".
		/// </summary>
		string PutFormData(RESTClient.CgiCallOptions options, string cgiCall, string putData, string dataType = "json");
		void SetAuthentication(string newUsername, string newPassword);
	}
}
