/*
 * Describes a named animation clip by its start and end key frames and its wrap mode.
 */
using UnityEngine;


namespace Zenvoro.Content
{
	public interface IAnimInfo
	{
		string AnimName {get;}	
		
		int StartKeyFrame {get;}
		int EndKeyFrame {get;}

		WrapMode WrapType {get;}
	}

}
