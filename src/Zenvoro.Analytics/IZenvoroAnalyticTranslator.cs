/*
 * Declares a session-based analytics front end. StartSession supplies the API key, server URL and
 * token that the getters read back. The LogEvent overloads take a name, a message, a parameter map
 * or an ILog.
 */
using System.Collections.Generic;

namespace Zenvoro.Analytics
{
	public interface IZenvoroAnalyticTranslator
	{
		bool SessionStarted {get;}
		
		string ServerURL {get;}
		string APIKey {get;}
		string Token {get;}
		string UserID {get;}
		
		
		void StartSession(string apiKey, string serverUrl, string token);
		void EndSession();
		
		void SetUserID(string toID);
		
		void LogEvent(string eventName);
		void LogEvent(string eventName, string message);
		void LogEvent (string eventName, Dictionary<string,string> withParameters);
		void LogEvent (ILog log);
	}

}
