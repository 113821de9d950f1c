using UnityEngine;

namespace belmevel.Internal
{
    /// <summary>
    /// This interface defines methods that must be implemented by any Belmevel Preferences management class.
    /// </summary>
    public interface IBelmevelPrefs
    {
        /// <summary>
        /// The Vuforia API Key.
        /// </summary>
        /// <value>A string that contains the Vuforia API key.</value>
        string VuforiaAPIKey
        {
            get;
            // The setter lets any holder of this interface replace the key at runtime.
            set;
        }
    }
}
