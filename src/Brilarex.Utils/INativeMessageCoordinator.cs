/*
 * Exposes an event that delivers native messages as raw strings.
 */
using UnityEngine;

namespace Brilarex.Utils {
	public interface INativeMessageCoordinator {
	  event System.Action<string> NativeMessageReceived;
	}
}
