/*
 * Answers whether a named event may be tracked, either because all events are allowed or because
 * the name is on the list.
 */
using System;
using Zenvoro.Content.ARP;

namespace belmevel.Internal {
    //the events a logger may send: those named, or all
    public class AnalyticsTrackChecklist : IAnalyticsTrackChecklist
    {
        public AnalyticsTrackChecklist(string[] knownIncludedIDs, bool canTrackAll)
        {
            // Null becomes an empty array, so with canTrackAll false nothing passes.
            KnownIncludedIDs = knownIncludedIDs ?? new string[0];
            CanTrackAll = canTrackAll;
        }

        public string[] KnownIncludedIDs { get; private set; }
        public bool CanTrackAll { get; private set; }

        public bool CanTrack(string identifier)
        {
            // Names must match exactly and case-sensitively.
            return CanTrackAll || Array.IndexOf(KnownIncludedIDs, identifier) >= 0;
        }
    }
}
