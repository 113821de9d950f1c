/*
 * Unload operations, stepped as enumerators and checked for completion; the subtypes mark scene-UI
 * and channel-UI unloads.
 */
using System.Collections;
using eldalio.Operations;

namespace Zenvoro.Content
{
	public interface IContentUnloadOp : IEnumerator, ICompletionChecker
	{
	}

	public interface IContentUnloadOp_SceneUI : IContentUnloadOp
	{
	}

	public interface IContentUnloadOp_ChannelUI : IContentUnloadOp
	{
	}
}
