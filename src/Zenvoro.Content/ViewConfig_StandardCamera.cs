/*
 * Gathers the component configs of a standard camera view in the order added. Each typed property
 * returns the first config of its kind, so later configs of that kind show only in
 * ComponentConfigs.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Zenvoro.Content
{
	public class ViewConfig_StandardCamera : IViewConfig_StandardCamera
	{
		protected List<IComponentConfig> componentConfigs = new List<IComponentConfig>();

		public ViewConfig_StandardCamera ()
		{}

		public void AddConfig (IComponentConfig config)
		{
			componentConfigs.Add( config );
		}

		#region IViewConfig implementation

		public string Name { get; set; }

		public ViewType Type
		{
			get{ return ViewType.StandardCamera; }
		}

		public bool CanReuseViewer { get; set; }

		public bool? SupportsInput { get; set; }
		#endregion

		#region IViewConfig_StandardCamera implementation

		public bool ShouldGenerateCamera { get; set; }

		public ITransformConfig TransformConfig
		{
			get{ return FirstConfig<ITransformConfig>(); }
		}

		public ICameraConfig CameraConfig
		{
			get{ return FirstConfig<ICameraConfig>(); }
		}

		public IGyroConfig GyroConfig
		{
			get{ return FirstConfig<IGyroConfig>(); }
		}

		public IComponentConfig[] ComponentConfigs
		{
			// A new array on each read; changing it does not change the stored list.
			get{ return componentConfigs.ToArray(); }
		}
		#endregion

		T FirstConfig<T> () where T : class, IComponentConfig
		{
			for (int i = 0; i < componentConfigs.Count; ++i)
			{
				// as T gives null for configs of other kinds. When none fits, the result is null,
				// so a view may have no transform, camera or gyro config.
				T config = componentConfigs[i] as T;
				if (config != null)
					return config;
			}

			return null;
		}
	}
}
