namespace Zenvoro.Content.ARP
{
	// The skip states that NotifyCanSkipChannelDownload gives the page for a channel.
	public static class SkipChannelDownload
	{
		/// <summary>
		/// Sent when the channel has no unpacked copy, so its download cannot be skipped.
		/// </summary>
		public const int csInvalid = 0;
		public const int csSkippable = 1;
	}
}
