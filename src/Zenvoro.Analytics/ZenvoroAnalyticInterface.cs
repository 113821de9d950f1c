/*
 * Declares a session analytics contract that is started with only an API key. Its events can be
 * timed and closed later with EndTimedEvent, with or without parameters. Age, gender and user ID
 * are set separately, as are the reporting switches for close and pause. GetDeviceInfo supplies
 * device data for setting up uploads.
 */
using System.Collections.Generic;

namespace Zenvoro.Analytics
{
	public interface ZenvoroAnalyticInterface
	{
		void StartSession(string apiKey);
		void EndSession();
		
		void LogEvent(string eventName, bool isTimed);
		void logEventWithParameters(string eventName, Dictionary<string, string> parameters, bool isTimed);
		
		void EndTimedEvent(string eventName);
		void EndTimedEvent(string eventName, Dictionary<string, string> parameters);
		
		void SetAge(int age);
		void SetGender(string gender);
		void SetUserId(string userID);
		
		void SetSessionReportsOnCloseEnabled(bool sendSessionReportsOnClose);
		void SetSessionReportsOnPauseEnabled(bool setSessionReportsOnPauseEnabled);
		
		
		//to get device info for setting up upload
		ZenvoroAnalyticDeviceInfo GetDeviceInfo();
	}
}
