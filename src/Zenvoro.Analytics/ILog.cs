/*
 * Describes one analytics log entry: an event name, a message, an optional value, a timestamp and
 * a duration. It also holds a string-keyed parameter map, which can be reached through Params,
 * through the helper methods or through the indexer.
 */
using System;
using System.Collections.Generic;

namespace Zenvoro.Analytics
{
	public interface ILog
	{
		string ID {get; set;}
		
		string EventName {get; set;}
		
		string Message {get;set;}
		
		int? Value {get; set;}
		
		
		DateTime? TimeStamp {get; set;}
		TimeSpan? Duration {get; set;}
		
		
		//some logs  will need to override their params... ;)
		Dictionary<string, string> Params {get; set;}
		int ParamsCount {get;}
		bool HasParam(string forKey);
		
		string GetParam(string forKey);
		
		void SetParam(string key, string val);
		
		bool RemoveParam(string key);
		
		void ClearParams();
		
		
		//param indexer
		string this[string paramKey] {get;set;}
			
	}


}
