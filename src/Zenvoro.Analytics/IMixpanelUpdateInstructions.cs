using System;
using System.Collections.Generic;

namespace Zenvoro.Analytics
{

	public enum MixpanelUpdateOperation
	{
		/// <summary>
		/// Unknown is first and so is the default, meaning an unset operation reads as Unknown, not
		/// Set.
		/// </summary>
		Unknown,
		
		//Replaces any existing value with the new value. Use only on string or number properties. Passing a dictionary to $set replaces any properties in the existing dictionary with the properties in the given dictionary.
		Set,
		
		//Only sets the value if there is no value assigned to the property, excluding null. Use only on string or number properties. Passing a dictionary to $set_once replaces any properties in the existing dictionary with the properties in the given dictionary if the property does not previously exist.
		SetOnce,
		
		//Works on number properties only. Will add the given amount to the existing property. The default property value is zero. Passing a negative number will subtract from the existing value. Passing a dictionary to $add will add each individual property in the dictionary to the existing property.
		Add,
		
		//Works on list properties only. Appends a value to the specified property, or creates a new list property with that value as its only member.
		Append,
		
		//Works on list properties only. Merges a list of values with an existing list property, excluding duplicates. If no property with the given name exists, then the given list is assigned as the value of the property.
		Union,
		
		//Works on any property. Deletes the given property from a profile.
		Unset,
		
		//delete an entire user profile
		Delete
	}
	
	public interface IMixpanelUpdateInstructions
	{
		MixpanelUpdateOperation Operation {get;}
		/// <summary>
		/// Values are object-typed because Add needs numbers, Append and Union need lists, and Set
		/// takes strings or numbers.
		/// </summary>
		Dictionary<string, object> Vals {get;}
		string IP {get;}
		/// <summary>
		/// Time is nullable and IgnoreTime is a separate flag, so a missing time and an ignored
		/// time are different states.
		/// </summary>
		DateTime? Time {get;}
		bool IgnoreTime {get;}
	}

}
