/*
 * Describes one asset in a bundle by its name, its System.Type and its path.
 */
using System;
using UnityEngine;

namespace Zenvoro.Content
{

	public interface IAssetBundleObject
	{
		string Name { get;}
		System.Type Type { get;}
		string Path { get; }
	}
}
