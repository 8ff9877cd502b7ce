/*
 * Sends one analytics tracking event to the network layer as a queued job. The constructor stores
 * the parameters and points the job's function at Execute. When the job runs, Execute checks the
 * parameters and builds a TrackInterop that copies them into a NetTrackRequest. It then hands that
 * request to InterOpQueueManager, tagged with the job id. The job finishes from the interop
 * callback rather than from Execute's return value. TrackParameter starts its optional strings as
 * empty and Data as an empty dictionary, while Action and AppVersion start null and must be filled
 * in.
 */
using System;
using System.Collections.Generic;
using Bradaza.Core;
using static Bradaza.Core.LLAPI;
using Bradaza.Net.Messages;
using Bradaza.Utils;
using UnityEngine;

namespace Bradaza.Net.Analytics
{
    internal class TrackJob : Job
    {
        public TrackJob(TrackParameter tracking)
        {
            this.name = "Bradaza.Net.Analytics.TrackJob";
            this.Tracking = tracking;

            this.function = Execute;
        }

        /// <summary>
        /// Accessor for the tracking parameters.
        /// </summary>
        private TrackParameter Tracking { get; set; }

        private bool? Execute(Job job)
        {
            // Invalid parameters fail the job at once and nothing is sent; Valid only requires
            // Action and AppVersion.
            if (!Tracking.Valid())
            {
                Debug.LogError("Invalid Param");
                CompleteWithFailure();
                return null;
            }

            var track = new TrackInterop(Tracking);
            // Runs when the network request ends: only a Completed status succeeds the job, and
            // any other status fails it.
            track.CallBack = (NetRequestInterOpEventArgs _args) =>
            {
                if (_args.Status == OperationStatus.Completed)
                {
                    CompleteWithSuccess();
                }
                else CompleteWithFailure();
            };
            SingletonSimple<InterOpQueueManager>.Instance.RequestTask(track, job.id);
            return null;
        }

        class TrackInterop : NetRequestInterOpEventArgs
        {
            public TrackInterop(TrackParameter param)
            {
                NetType = Bradaza.Core.Net.Type.Track;
                var message = new NetTrackRequest();

                message.AppVersion = param.AppVersion;
                // The SDK version comes from BradazaVersion and not from the parameters, so the
                // caller cannot override it.
                message.SDKVersion = BradazaVersion.GetUnitySdkVersionStr();
                message.SessionId = param.SessionId;
                message.Action = param.Action;
                message.SubAction = param.SubAction;
                message.PrimaryId = param.PrimaryId;
                message.SecondaryId = param.SecondaryId;
                message.Measure = param.Measure;
                message.SubMeasure = param.SubMeasure;

                // Entries are copied one by one into the message's own Data map. param.Data must
                // not be null here; the constructor default ensures this unless a caller replaces
                // it.
                foreach (var item in param.Data)
                {
                    message.Data[item.Key] = item.Value;
                }

                Message = message;
            }
        }

        internal class TrackParameter
        {
            public TrackParameter()
            {
                this.SessionId = string.Empty;
                this.SubAction = string.Empty;
                this.PrimaryId = string.Empty;
                this.SecondaryId = string.Empty;
                this.Data = new Dictionary<string, string>();
            }

            public string AppVersion { get; set; }
            public string SessionId { get; set; }
            public string Action { get; set; }
            public string SubAction { get; set; }
            public string PrimaryId { get; set; }
            public string SecondaryId { get; set; }
            public long Measure { get; set; }
            public long SubMeasure { get; set; }
            public Dictionary<string, string> Data { get; set; }

            public bool Valid()
            {
                // Null and empty strings are both rejected; every other field may stay at its
                // default.
                if (string.IsNullOrEmpty(Action) || string.IsNullOrEmpty(AppVersion)) return false;
				return true;
            }
        }
    }
}
