/*
 * Extends Unity's event system handler interface with a flag telling whether an object is
 * interactable.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace belmevel.Internal
{
    public interface IInteractableChecker : IEventSystemHandler
    {
        bool IsInteractable
            { get; }
    }
}
