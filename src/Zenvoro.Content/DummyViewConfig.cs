namespace Zenvoro.Content
{
	/// <summary>
	/// A view config that names only its view type, for viewers that need nothing more (the empty viewer).
	/// </summary>
	public class DummyViewConfig : IViewConfig
	{
		/// <summary>
		/// CanReuseViewer is always false and SupportsInput always null, since nothing sets them.
		/// </summary>
		public DummyViewConfig(string name, ViewType type)
		{
			Name = name;
			Type = type;
		}

		public string Name { get; private set; }

		public ViewType Type { get; private set; }

		public bool CanReuseViewer { get; private set; }

		public bool? SupportsInput { get; private set; }
	}
}
