/*
 * Describes something the AR layer can track by its ID, its name and its GameObject.
 */
using UnityEngine;

namespace Zenvoro.AR
{
	public interface IARTrackable
	{
		string ID {get;}
		string Name {get;}
		
		GameObject GameObject {get;}
	}

}
