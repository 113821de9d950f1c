/*
 * Runs a channel list request for an unlock code and exposes the parsed response: channel and
 * unlock code data, or an error code and message.
 */
using UnityEngine;
using eldalio.Operations;
using Brilarex.Data;
using eldalio.Misc;
using Zenvoro.Content.Cache;

namespace belmevel.Internal {
	public enum ChannelListRequestErrorType {
		Unknown = -1, None = 0, Request, NoData, ParseFail
	}


  public interface IChannelListResponse {
  	IUnlockCodeCacheInfo[] UnlockCodeData { get; }

  	IChannelCacheInfo[] ChannelData { get; }

    string ErrorMsg { get; }

    ChannelListRequestErrorType ErrorCode { get; }

    bool? LegacyRequest { get; }
  }

  public interface IChannelListRequestOp : ISimpleOp {
    string UnlockCode { get; }

    IChannelListResponse Response { get; }
  }
}
