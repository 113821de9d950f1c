/*
 * An empty page type with only a parameterless constructor, implementing IBelmevelPage.
 */
using UnityEngine;

namespace belmevel.Internal
{
	public class BelmevelPage : IBelmevelPage
	{
		public BelmevelPage() 
		{
		}

	}
}
