/*
 * Describes how to play one named animation: its wrap mode, its speed and its normalized time.
 */
using UnityEngine;

namespace Zenvoro.Content
{
	public interface IAnimPlayInstruction
	{
		string Name {get;}
		WrapMode Wrapping {get;}
		float Speed {get;}
		
		float NormalizedTime {get;}
	}



}
