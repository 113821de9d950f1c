using System.Collections;
using eldalio.Operations;

namespace Zenvoro.Content
{
	/// <summary>
	/// Driven like an IEnumerator, by calling MoveNext until it is done.
	/// </summary>
	public interface IContentLoadOp : IEnumerator, ICompletionChecker
	{
		//what type of loader is this content loader operation
		ContentType LoaderType {get;}
		
		//this is the config used for this load op
		IContentConfig Config {get;}
		
		//this includes everything if a channel, or something lesser
		ISceneContent LoadedContent {get;}
	}
	
	public interface IContentLoadOp_Video : IContentLoadOp
	{
	}
	
	public interface IContentLoadOp_Obj : IContentLoadOp
	{
	}
	
	public interface IContentLoadOp_AssetBundle : IContentLoadOp
	{
	}
	
	
}
