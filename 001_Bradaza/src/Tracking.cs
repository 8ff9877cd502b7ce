/*
 * Public entry point for analytics. Track takes loose arguments, builds a TrackJob.TrackParameter
 * from them and pushes a TrackJob onto MainQueue. It returns nothing, so callers cannot see
 * whether the event was sent.
 */
using Bradaza.Utils;
using System.Collections.Generic;
using Bradaza.Core;
using Bradaza.Net.Analytics;
using Bradaza.Net.Messages;
using UnityEngine;

namespace Bradaza
{
    public static class Tracking
    {
        /// <summary>
        /// Track an action with optional sub action, ids, measures and data.
        /// </summary>
        public static void Track(string appVersion, string action, string subAction = null, string primaryId = null,
            string secondaryId = null, long measure = 0, long subMeasure = 0,
            Dictionary<string, string> data = null, string sessionId = null)
        {
            var trackParameter = new TrackJob.TrackParameter
            {
                AppVersion = appVersion,
                Action = action,
                Measure = measure,
                SubMeasure = subMeasure
            };
            // Null or empty optional strings are skipped, so the parameter keeps its empty-string
            // defaults instead of receiving null.
            if (!string.IsNullOrEmpty(subAction)) trackParameter.SubAction = subAction;
            if (!string.IsNullOrEmpty(primaryId)) trackParameter.PrimaryId = primaryId;
            if (!string.IsNullOrEmpty(secondaryId)) trackParameter.SecondaryId = secondaryId;
            if (!string.IsNullOrEmpty(sessionId)) trackParameter.SessionId = sessionId;
            if (data != null)
            {
                foreach (var entry in data)
                {
                    // Entries go into the parameter's own dictionary, so later changes to the
                    // caller's dictionary do not affect the queued event.
                    trackParameter.Data.Add(entry.Key, entry.Value);
                }
            }
            Track(trackParameter);
        }

        internal static void Track(TrackJob.TrackParameter tracking)
        {
            var job = new TrackJob(tracking);
            MainQueue.Instance.Push(job);
        }
    }
}
