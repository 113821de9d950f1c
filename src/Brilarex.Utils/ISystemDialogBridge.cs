/*
 * Opens native alert and two-button choice dialogs, each tagged with an int so the caller can
 * match the later dismissal. A receiver gets the raw dismissal text, and a handler raises it as a
 * tag and message.
 */
using UnityEngine;
using System;

namespace Brilarex.Utils
{
  public delegate void AlertDismissedDelegate(int tag, string dismissMessage);

  public interface ISystemDialogBridge : IDisposable {

  	void OpenDialog(int tag, string title, string msg, string cancelButtonMsg);

    void OpenChoiceDialog(int tag, string title, string msg, string cancelButtonMsg, string confirmButtonMsg);
  
  	void SetMsgReceiver<T>(T receiver) where T : MonoBehaviour, ISystemDialogMessageReceiver;
  }

  public interface ISystemDialogMessageHandler {
    event AlertDismissedDelegate AlertDismissedEvent;
  }
  
  public interface ISystemDialogMessageReceiver {
  	void AlertDismissed(string rawMsg);
  }
}
