using FM.IceLink.AForge;
using FM.IceLink.NAudio;
using FM.IceLink.Wpf;
using NORRIRA.iRTC.Core.Models;
using NORRIRA.iRTC.Shared;
using NORRIRA.iRTC.Shared.Audio.Context;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using CameraSource = FM.IceLink.AForge.CameraSource;
using FM.IceLink;
using Newtonsoft.Json;

namespace NORRIRA.iRTC.SDK.Conferencing.WPF
{
    /// <summary>
    /// An RTC SDK using IceLink into C# and is compatible with all of .NET software (web, mobile, desktop).
    /// https://www.frozenmountain.com/products/icelink/
    /// </summary>
    public class RtcSdkConferencingWpf
    {
        /// <summary>
        /// Lazily created singleton, and creation is not guarded by a lock.
        /// </summary>
        private static RtcSdkConferencingWpf _instance;

        #region Events

        /// <summary>
        /// Fires when a peer joins a conference.
        /// </summary>
        public event EventHandler<string> OnPeerJoined;

        /// <summary>
        /// Fires when a peer leaves a conference.
        /// </summary>
        public event EventHandler<string> OnPeerLeft;

        /// <summary>
        /// Raised when a new video source is available for selection.
        /// </summary>
        public event EventHandler<SourceInput[]> OnVideoInputsAvailable;

        /// <summary>
        /// Fires when an audio Source is available.
        /// </summary>
        public event EventHandler<SourceInput[]> OnAudioInputsAvailable;

        /// <summary>
        /// Fires when local media has started.
        /// </summary>
        public event EventHandler<ConferencingEvent> OnLocalMediaStarted;

        /// <summary>
        /// Fires when local media has stopped.
        /// </summary>
        public event EventHandler<ConferencingEvent> OnLocalMediaStopped;

        /// <summary>
        /// Fires when successfully joins a conference.
        /// </summary>
        public event EventHandler<ConferencingEvent> OnJoinConference;

        /// <summary>
        /// Fires when a client has left a conference.
        /// </summary>
        public event EventHandler<ConferencingEvent> OnLeaveConference;

        /// <summary>
        /// Fires when successfully changes the audio source.
        /// </summary>
        public event EventHandler<ConferencingEvent> OnChangeAudioSource;

        /// <summary>
        /// Fires when successfully changes the video source.
        /// </summary>
        public event EventHandler<ConferencingEvent> OnChangeVideoSource;

        /// <summary>
        /// Fires when successfully starts a recording.
        /// </summary>
        public event EventHandler OnRecordingStarted;

        /// <summary>
        /// Fires when successfully stops a recording.
        /// </summary>
        public event EventHandler OnRecordingStopped;

        /// <summary>
        /// Fires when successfully sends video.
        /// </summary>
        public event EventHandler OnVideoSent;

        #endregion

        #region Properties

        /// <summary>
        /// Flag if the local media is running.
        /// </summary>
        public bool LocalMediaRunning { get; private set; }

        /// <summary>
        /// Disables DMO for VoiceCaptureSource on WindowsOS.
        /// </summary>
        public bool DisableDmo
        {
            // Stored on the shared context rather than on this wrapper, so every user of the
            // context sees the same value.
            get => Context.Instance.DisableDmo;
            set => Context.Instance.DisableDmo = value;
        }

        #endregion

        #region Constructor

        /// <summary>
        /// RtcSdkConference client constructor.
        /// </summary>
        private RtcSdkConferencingWpf()
        {
            try
            {
                Context.Instance.OnPeerJoined += HandleOnPeerJoined;
                Context.Instance.OnPeerLeft += HandleOnPeerLeft;

                Context.Instance.OnVideoSent += (sender, args) =>
                {
                    OnVideoSent?.Invoke(this, new SignalEvent { CallId = args, Description = "Successfully sent video for conference" });
                };

                Context.Instance.OnRecordingStarted += (o, args) =>
                {
                    OnRecordingStarted?.Invoke(this, new SignalEvent { Description = "Successfully started a recording" });
                };

                Context.Instance.OnRecordingStopped += (o, args) =>
                {
                    // Recording metadata is a JSON list of files; the cast assumes the event args
                    // are always a SignalEvent.
                    var recordingFiles = JsonConvert.DeserializeObject<List<RecordingFile>>(((SignalEvent)args).MetaData);

                    var mkvFile = recordingFiles.FirstOrDefault(f => f.Name.ToUpper().EndsWith(".MKV"))?.Name;
                    var mp4File = recordingFiles.FirstOrDefault(f => f.Name.ToUpper().EndsWith(".MP4"))?.Name;

                    OnRecordingStopped?.Invoke(this, new SignalEvent { Description = $"Successfully ended a recording, MKV File: {mkvFile}, MP4 File: {mp4File}", MetaData = ((SignalEvent)args).MetaData });
                };
            }

            catch (Exception e)
            {
                // Rewraps any failure, keeping the original as the inner exception.
                throw new Exception(e.Message, e);
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// References an instance of this class for use.
        /// </summary>
        public static RtcSdkConferencingWpf Instance { get => _instance ?? (_instance = new RtcSdkConferencingWpf()); }

        #endregion
        #region Private Methods

        private void SetLocalMediaMute(bool muted)
        {
            try
            {
                Context.Instance.SetLocalMediaMute(muted);
            }

            catch (Exception e)
            {
                throw new Exception(e.Message, e);
            }
        }

        private void SetRemoteMediaMute(bool muted)
        {
            try
            {
                Context.Instance.SetRemoteMediaMute(muted);
            }

            catch (Exception e)
            {
                throw new Exception(e.Message, e);
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Starts the local media.
        /// </summary>
        /// <param name="videoContainer">The user defined video panel.</param>
        /// <param name="videoCaptureSettings">Your preferred width/height/framerate.</param>
        /// <param name="muted">Mute local audio.</param>
        /// <param name="layoutPreset">The user defined layout of local view.</param>
        /// <returns>The local media object.</returns>
        public Future<FM.IceLink.LocalMedia> StartLocalMedia(
            Canvas videoContainer,
            VideoCaptureSettings videoCaptureSettings,
            bool muted,
            LayoutPreset layoutPreset = null)
        {
            // Running is set before the start completes, so a second call during startup is
            // rejected; a failed start stops local media again, which clears it.
            if (LocalMediaRunning)
                throw new Exception("Cannot start local media, reason: Local Media is already running.");

            LocalMediaRunning = true;

            // Defaults to 320x240 at 15 FPS when no capture settings are given.
            if (videoCaptureSettings == null)
                videoCaptureSettings = new VideoCaptureSettings(320, 240, 15);

            // Device list events are forwarded only while local media is running and are
            // unsubscribed in StopLocalMedia; a second subscribe, for example from StartRecording,
            // would forward each event twice.
            Context.Instance.OnAudioInputsAvailable += HandleOnAudioInputsAvailable;
            Context.Instance.OnVideoInputsAvailable += HandleOnVideoInputsAvailable;

            var height = videoCaptureSettings.Height;
            var width = videoCaptureSettings.Width;
            var frameRate = videoCaptureSettings.FrameRate;

            return Context.Instance.StartLocalMedia(videoContainer, layoutPreset, height, width, frameRate, muted).Then(media =>
                {
                    OnLocalMediaStarted?.Invoke(this, new ConferencingEvent { DateTime = DateTime.UtcNow, Description = $"Local Media Started, camera config: {width}x{height} @ {frameRate} FPS" });
                }).Fail(exception => StopLocalMedia(videoContainer));
        }

        /// <summary>
        /// Stops local media.
        /// </summary>
        /// <param name="videoContainer">The user defined video panel.</param>
        public Future<FM.IceLink.LocalMedia> StopLocalMedia(Canvas videoContainer)
        {
            if (!LocalMediaRunning)
                throw new Exception("Cannot stop local media, reason: Local Media is not running.");

            // Cleared before the stop finishes, so StartLocalMedia may be called again at once.
            LocalMediaRunning = false;

            Context.Instance.OnAudioInputsAvailable -= HandleOnAudioInputsAvailable;
            Context.Instance.OnVideoInputsAvailable -= HandleOnVideoInputsAvailable;


            return Context.Instance.StopLocalMedia(videoContainer).Then(media =>
               {
                   OnLocalMediaStopped?.Invoke(this, new ConferencingEvent { DateTime = DateTime.UtcNow, Description = "Local Media Stopped" });
               });
        }

        /// <summary>
        /// Joins a video conference with the specified conference settings.
        /// </summary>
        /// <param name="videoContainer">The user defined video panel.</param>
        /// <param name="iceServers">The array with Turn and Stun servers.</param>
        /// <param name="conferenceChannel">The conferece channel to subscribe to for real-time data.</param>
        /// <param name="applicationId">WebSync Application Id. </param>
        /// <param name="websyncUrl">WebSync service URL.</param>
        /// <param name="callId">A unique call Id for this call.</param>
        /// <param name="localMediaMuted">Flag to mute local media.</param>
        /// <param name="remoteMediaMuted">Flag to mute remote media.</param>
        /// <returns></returns>
        public Future<FM.IceLink.RemoteMedia> JoinConference(
            Canvas videoContainer,
            IceServer[] iceServers,
            Channel conferenceChannel,
            string applicationId,
            string websyncUrl,
            string callId,
            bool localMediaMuted,
            bool remoteMediaMuted)
        {
            try
            {
                // The joined event fires only when the join succeeds; a failure is rethrown from
                // the Fail callback instead of being returned to this caller.
                var future = Context.Instance
                    .JoinConference(videoContainer, iceServers, conferenceChannel, applicationId, websyncUrl, callId, localMediaMuted, remoteMediaMuted)
                    .Then(remoteMedia =>
                        OnJoinConference?.Invoke(this,
                            new ConferencingEvent
                            {
                                DateTime = DateTime.UtcNow,
                                Description = $"Joined conference on channel: {conferenceChannel.ChannelPath()}"
                            }
                        )).Fail(exception =>
                    {
                        throw new Exception("Failed to join conference", exception);
                    });

                // Guards against the context returning no future, which would leave the caller
                // nothing to wait on.
                return future ?? throw new Exception("Failed to join conference");
            }

            catch (Exception e)
            {
                throw new Exception(e.Message, e);
            }
        }

        /// <summary>
        /// Leaves a conference.
        /// </summary>
        /// <param name="applicationId">The WebSync application id.</param>
        /// <param name="conferenceChannel">The conferece channel to subscribe to for real-time data.</param>
        public void LeaveConference(string applicationId, Channel conferenceChannel)
        {
            // The left event is raised straight after the request, without waiting for the leave
            // to finish.
            Context.Instance.LeaveConference(applicationId, conferenceChannel);

            OnLeaveConference?.Invoke(this, new ConferencingEvent
            {
                DateTime = DateTime.UtcNow,
                Description = $"Leaving conference on channel: {conferenceChannel.ChannelPath()}"
            });
        }

        /// <summary>
        /// Handles what happens when video sources are available.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="sourceInputs"></param>
        private void HandleOnVideoInputsAvailable(object sender, SourceInput[] sourceInputs)
        {
            OnVideoInputsAvailable?.Invoke(this, sourceInputs);
        }

        /// <summary>
        /// Handles what happens when audio sources are available.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="sourceInputs"></param>
        private void HandleOnAudioInputsAvailable(object sender, SourceInput[] sourceInputs)
        {
            OnAudioInputsAvailable?.Invoke(this, sourceInputs);
        }

        /// <summary>
        /// Handles when a peer joins a conference.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="peer"></param>
        private void HandleOnPeerJoined(object sender, string peer)
        {
            OnPeerJoined?.Invoke(this, peer);
        }

        /// <summary>
        /// Handles when a peer leaves a conference.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="peer"></param>
        private void HandleOnPeerLeft(object sender, string peer)
        {
            OnPeerLeft?.Invoke(this, peer);
        }

        /// <summary>
        /// Allows user to override the video source.
        /// </summary>
        /// <param name="videoSourceFactory"></param>
        public void OverrideVideoSource(Func<VideoConfig, VideoSource> videoSourceFactory)
        {
            Context.Instance.OverrideVideoSource(videoSourceFactory);
        }

        /// <summary>
        /// Allows user to set a custom video source.
        /// </summary>
        /// <param name="sourceInput"></param>
        public void SetVideoSource(SourceInput sourceInput)
        {
            try
            {
                Context.Instance.SetVideoSource(sourceInput);

                // The change event is raised only for a named input; a null or unnamed input still
                // goes to the context.
                if (!string.IsNullOrEmpty(sourceInput?.Name))
                {
                    OnChangeVideoSource?.Invoke(this, new ConferencingEvent { DateTime = DateTime.UtcNow, Description = $"Video Source changed to: {sourceInput.Name}" });
                }
            }
            catch (Exception e)
            {
                throw new Exception(e.Message, e);
            }

        }

        /// <summary>
        /// Allows user to set a custom audio source.
        /// </summary>
        /// <param name="sourceInput"></param>
        public void SetAudioSource(SourceInput sourceInput)
        {
            try
            {
                Context.Instance.SetAudioSource(sourceInput);

                if (!string.IsNullOrEmpty(sourceInput?.Name))
                {
                    OnChangeAudioSource?.Invoke(this, new ConferencingEvent { DateTime = DateTime.UtcNow, Description = $"Audio Source changed to: {sourceInput.Name}" });
                }
            }
            catch (Exception e)
            {
                throw new Exception(e.Message, e);
            }
        }

        /// <summary>
        /// Sets the video layout for the conference.
        /// </summary>
        /// <param name="showLocalMedia"></param>
        /// <param name="showRemoteMedia"></param>
        public void SetVideoLayout(bool showLocalMedia, bool showRemoteMedia)
        {
            // Showing or hiding a view also unmutes or mutes that side's media, so hiding the
            // local view mutes local media.
            SetLocalMediaMute(!showLocalMedia);
            SetRemoteMediaMute(!showRemoteMedia);

            Context.Instance.SetVideoLayout(showLocalMedia, showRemoteMedia);
        }

        /// <summary>
        /// Initializes the recording a conference.
        /// </summary>
        /// <param name="videoContainer">The user defined video panel.</param>
        /// <param name="videoCaptureSettings">Your preferred width/height/framerate.</param>
        /// <param name="layoutPreset">The user defined layout of recorded view.</param>
        /// <param name="path">The path to save the Matroska recording.</param>
        public void StartRecording(Canvas videoContainer, VideoCaptureSettings videoCaptureSettings, LayoutPreset layoutPreset = null, string path = "")
        {
            try
            {
                // Device list forwarding is also subscribed here, unless local media runs and
                // already forwards it.
                if (!LocalMediaRunning)
                {
                    Context.Instance.OnAudioInputsAvailable += HandleOnAudioInputsAvailable;
                    Context.Instance.OnVideoInputsAvailable += HandleOnVideoInputsAvailable;
                }

                // Unlike StartLocalMedia, capture settings have no default here, so null settings
                // throw a NullReferenceException that is rethrown wrapped.
                Context.Instance.StartRecording(videoContainer, videoCaptureSettings.Height, videoCaptureSettings.Width, videoCaptureSettings.FrameRate, path);

            }

            catch (Exception e)
            {
                throw new Exception(e.Message, e);
            }
        }

        /// <summary>
        /// Stops recording a conference.
        /// </summary>
        public void StopRecording()
        {
            try
            {
                // While local media runs, the forwarding is its own and stays subscribed.
                if (!LocalMediaRunning)
                {
                    Context.Instance.OnAudioInputsAvailable -= HandleOnAudioInputsAvailable;
                    Context.Instance.OnVideoInputsAvailable -= HandleOnVideoInputsAvailable;
                }

                Context.Instance.StopRecording();

            }

            catch (Exception e)
            {
                throw new Exception(e.Message, e);
            }
        }

        /// <summary>
        /// Cancels recording a conference.
        /// </summary>
        public void CancelRecording()
        {
            try
            {
                if (!LocalMediaRunning)
                {
                    Context.Instance.OnAudioInputsAvailable -= HandleOnAudioInputsAvailable;
                    Context.Instance.OnVideoInputsAvailable -= HandleOnVideoInputsAvailable;
                }

                Context.Instance.CancelRecording();

            }

            catch (Exception e)
            {
                throw new Exception(e.Message, e);
            }
        }

        /// <summary>
        /// Tests if the given ICE Server is compatible.
        /// </summary>
        /// <param name="server">The ICE Server</param>
        /// <returns>Task</returns>
        public Future<StunTurnConnectionResult> CanConnectToStunTurn(IceServer server)
        {
            var promise = new Promise<StunTurnConnectionResult>();

            try
            {
                // A fresh IceServer is built from only the host and credentials, so the test uses
                // just those fields.
                var iceServerTest = new IceServerTest(new IceServer(server.Host, server.Username, server.Password));

                iceServerTest.Run().Then(result =>
                {
                    var candidates = result.RelayedCandidates;

                    // Reachability means the test gathered at least one relayed candidate.
                    if (candidates.Any())
                        promise.Resolve(new StunTurnConnectionResult { Result = true });
                    else
                        promise.Reject(new Exception("Could not connect to: " + server.Host));
                }).Fail(exception =>
                {
                    promise.Reject(exception);
                });

                return promise;
            }

            catch (Exception e)
            {
                promise.Reject(e);
                // A synchronous failure both rejects the promise and throws, so the caller gets
                // the exception and never receives the promise.
                throw new Exception(e.Message, e);
            }
        }
        #endregion
    }
}
