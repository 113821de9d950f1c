/*
 * Splits camera permission handling into three parts: a bridge that checks and requests access, a
 * receiver that takes raw native messages, and a handler that raises a typed authorisation event.
 */
namespace Brilarex.Utils {
	public delegate void CameraAuthorisationStatusChangedDelegate(bool authorisation);

	public interface ICameraAccessBridge : System.IDisposable {
	  bool IsCameraAccessAuthorised();
  
	  void RequestCameraAccessDialog();

	  void SetMsgReceiver<T>(T receiver) where T : UnityEngine.MonoBehaviour, ICameraAccessBridgeMessageReceiver;
	}

	public interface ICameraAccessBridgeMessageHandler {
	  event CameraAuthorisationStatusChangedDelegate CameraAuthorisationStatusChangedEvent;
	}

	public interface ICameraAccessBridgeMessageReceiver {
	  void CameraAccessAuthorisationChanged(string msg);
	}
}
