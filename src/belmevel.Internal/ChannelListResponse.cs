/*
 * Plain data holder that ChannelListRequestOp.Response fills with error details, parsed channels,
 * unlock codes and the format flag.
 */
namespace belmevel.Internal
{
	public class ChannelListResponse : IChannelListResponse
	{
		public IUnlockCodeCacheInfo[] UnlockCodeData { get; set; }
		public IChannelCacheInfo[] ChannelData { get; set; }
		public string ErrorMsg { get; set; }
		public ChannelListRequestErrorType ErrorCode { get; set; }

		public bool? LegacyRequest { get; set; }
	}
}
