namespace Zenvoro.Content
{
	/// <summary>
	/// A marker that can trigger a scene, with the rules it is tracked by.
	/// </summary>
	public class Target : ITarget
	{
		public string ID { get; set; }
		public string Name { get; set; }
		public string DisplayName { get; set; }
		public string RelevantContentName { get; set; }
		public ITrackingRules DefaultRules { get; set; }
		public ITrackingRules CurrentRules { get; set; }

		/// <summary>
		/// This goes back to DefaultRules by sharing the same instance, not a copy.
		/// </summary>
		public void ResetCurrentRules()
		{
			CurrentRules = DefaultRules;
		}

		public void SetCurrentRules(ITrackingRules toRules)
		{
			CurrentRules = toRules;
		}
	}

	/// <summary>
	/// How a target's scene behaves when another marker is found or its own is lost.
	/// </summary>
	public class TrackingRules : ITrackingRules
	{
		public bool CanBeReplacedByOtherModule { get; set; }
		public bool DeactivateOnTrackingLost { get; set; }
	}
}
