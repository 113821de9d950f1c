using UnityEngine;

namespace belmevel.Internal {
    /// <summary>
    /// While this behaviour is enabled in the editor, the editor's keyboard shortcuts (camera access, screenshots) are allowed.
    /// </summary>
    public class EditorInputToggleBehaviour : MonoBehaviour
    {
        public static bool EditorInputAllowed { get; private set; }

        void OnEnable()
        {
            // Outside the editor this stays false, so enabling the behaviour in a build never
            // allows editor input.
            EditorInputAllowed = Application.isEditor;
        }

        void OnDisable()
        {
            EditorInputAllowed = false;
        }
    }
}
