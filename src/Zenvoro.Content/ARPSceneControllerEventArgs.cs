/*
 * Three EventArgs payloads, each carrying a progress value and an error string; the two
 * per-content ones also carry the content's name and instance, and the load one adds its config.
 * Each value is set once by the constructor, and nothing here reads or checks it.
 */
using System;

namespace Zenvoro.Content
{
    public class ARPSceneControllerContentLoadEventArgs : EventArgs
    {
        /// <summary>
        /// Arguments go straight into properties with no null or range checks, so Content, Config
        /// or Error may arrive null.
        /// </summary>
        public ARPSceneControllerContentLoadEventArgs(
            string ContentName,
            ISceneContent Content,
            IContentConfig Config,
            float Progress,
            string Error)
        {
            this.ContentName = ContentName;
            this.Content = Content;
            this.Config = Config;
            this.Progress = Progress;
            this.Error = Error;
        }

        public string ContentName { get; private set; }
        public ISceneContent Content { get; private set; }
        public IContentConfig Config { get; private set; }
        public float Progress { get; private set; }
        public string Error { get; private set; }
    }

    public class ARPSceneControllerContentUnloadEventArgs : EventArgs
    {
        public ARPSceneControllerContentUnloadEventArgs(
            string ContentName,
            ISceneContent Content,
            float Progress,
            string Error)
        {
            this.ContentName = ContentName;
            this.Content = Content;
            this.Progress = Progress;
            this.Error = Error;
        }

        public string ContentName { get; private set; }
        public ISceneContent Content { get; private set; }
        public float Progress { get; private set; }
        public string Error { get; private set; }
    }

    public class ARPSceneControllerUnloadEventArgs : EventArgs
    {
        public ARPSceneControllerUnloadEventArgs(
            float Progress,
            string Error)
        {
            this.Progress = Progress;
            this.Error = Error;
        }

        /// <summary>
        /// Unlike the two per-content classes, whose setters are private, these setters are
        /// protected, so a derived payload can change Progress and Error after construction.
        /// </summary>
        public float Progress { get; protected set; }
        public string Error { get; protected set; }
    }
}
