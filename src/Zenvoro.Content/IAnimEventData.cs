/*
 * Describes an animation event keyed to a frame, an animation name and a function name. Each of
 * its int, float, string and object parameters has a matching Has flag.
 */
using System;
using UnityEngine;


namespace Zenvoro.Content
{
	public interface IAnimEventData
	{

		int KeyFrame {get;}
		string AnimName {get;}				
		string FunctionName {get;}
		bool HasIntParam {get;}
		bool HasFloatParam {get;}
		bool HasStringParam {get;}
		bool HasObjectParam {get;}
		int IntParam {get;}
		float FloatParam {get;}
		string StringParam {get;}
		UnityEngine.Object ObjectParam {get;}	

	}

}
