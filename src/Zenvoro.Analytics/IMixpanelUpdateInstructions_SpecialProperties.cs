/*
 * Declares profile fields such as first and last names, user name, email, phone and a nullable
 * creation time.
 */
using System;

namespace Zenvoro.Analytics
{

	public interface IMixpanelUpdateInstructions_SpecialProperties
	{
		string FirstName {get;}
		string LastName {get;}
		string Name {get;}
		string UserName {get;}
		
		DateTime? Created {get;}
		string Email {get;}
		string Phone {get;}
	}
}
