/*
 * Runs one WPF video session over FM.IceLink and WebSync from a single shared instance.
 * StartLocalMedia builds the camera and microphone media into a canvas layout. JoinConference then
 * connects to WebSync and creates one peer connection per remote client, each wired from that
 * local media to one shared remote media. StartRecording builds its own local media and records
 * audio and video. StopRecording merges the two recordings with ffmpeg into an MKV and converts
 * that to an MP4. The fields _localMedia, _remoteMedia, _layoutManager, _aecContext and _client
 * carry this state between calls, so local media must be started before a join, because each new
 * peer connection reads _localMedia's tracks.
 */
using FM.IceLink;
using FM.IceLink.Wpf;
using FM.IceLink.WebSync4;
using FM.WebSync;
using NORRIRA.iRTC.Core.Models;
using NORRIRA.iRTC.Shared.Audio.Context;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using NORRIRA.iRTC.Core.Enum;

namespace NORRIRA.iRTC.Shared
{
    /// <summary>
    /// Instance creates the object on first read, and the private constructor allows no other
    /// instance. Every public method acts on the media, layout and client that the last start, join
    /// or recording left in the fields.
    /// </summary>
    public class Context
    {
        /// <summary>
        /// Peer events carry a JSON-serialized NorriraPeer (call id plus the peer's bound name).
        /// OnVideoSent carries the call id.
        /// </summary>
        public event EventHandler<string> OnPeerJoined;
        public event EventHandler<string> OnPeerLeft;
        public event EventHandler<string> OnVideoSent;
        public event EventHandler<SourceInput[]> OnVideoInputsAvailable;
        public event EventHandler<SourceInput[]> OnAudioInputsAvailable;
        /// <summary>
        /// Recording events are raised with a SignalEvent whose Description, and for a stop whose
        /// MetaData, describe the outcome.
        /// </summary>
        public event EventHandler OnRecordingStarted;
        public event EventHandler OnRecordingStopped;

        /// <summary>
        /// Created anew by each JoinConference, replacing the previous client in this field.
        /// </summary>
        FM.WebSync.Client _client = null;
        LocalMedia _localMedia = null;
        RemoteMedia _remoteMedia = null;
        LayoutManager<FrameworkElement> _layoutManager = null;
        /// <summary>
        /// Blocks a second StartRecording and makes StopRecording and CancelRecording return early.
        /// Their finally blocks reset it, even on failure.
        /// </summary>
        bool _isRecording = false;
        /// <summary>
        /// Set by StartRecording and read by StopRecording. Both output names share one GUID.
        /// </summary>
        string _recordingPath;
        string _mkvRecordingFileName;
        string _mp4RecordingFileName;
        /// <summary>
        /// Its dispatcher is where StopRecording and CancelRecording tear down the recording media.
        /// </summary>
        Canvas canvasContainer;
        /// <summary>
        /// Passed to every new WpfLocalCameraMedia, so it must be set before local media is started
        /// to take effect.
        /// </summary>
        private Func<VideoConfig, VideoSource> _overrideVideoSource;
        /// <summary>
        /// One echo-cancellation context shared by the local media and the remote media of a join.
        /// It is destroyed and recreated on each start.
        /// </summary>
        private BaseAecContextWithAudioSource _aecContext;
        public static Context Instance => _instance ?? (_instance = new Context());
        private static Context _instance;
        /// <summary>
        /// Read only when CreateAecContext runs, so a change applies from the next start.
        /// </summary>
        public bool DisableDmo { get; set; }

        private Context()
        {
        }

        /// <summary>
        /// Stream-copies the audio and video inputs into one container without re-encoding (-c
        /// copy) and blocks until ffmpeg exits. It then reads the output's creation time and size
        /// to build a Mkv RecordingFile.
        /// </summary>
        private RecordingFile FfmpegFileMerge(string audioFile, string videoFile, string outputFile)
        {
            try
            {
                var startInfo = new ProcessStartInfo
                {
                    FileName = "ffmpeg.exe",
                    Arguments = $"-i \"{audioFile}\" -i \"{videoFile}\"  -c copy \"{outputFile}\"",
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                };
                // Process.Start can return null when no new process is started. The method then
                // returns null instead of a file.
                var process = Process.Start(startInfo);

                if (process != null)
                {
                    // No timeout is set, so the caller blocks for as long as ffmpeg runs. The file
                    // reads below depend on the process having finished writing.
                    process.WaitForExit();

                    process.Dispose();

                    return new RecordingFile
                    {
                        Name = outputFile,
                        Type = RecordingFileType.Mkv,
                        Created = File.GetCreationTimeUtc(outputFile),
                        SizeBytes = new FileInfo(outputFile).Length
                    };
                }
                return null;
            }
            catch (Exception ex)
            {
                // Any failure, including a missing output file when FileInfo.Length is read, is
                // rethrown wrapped with the original as inner exception.
                throw new Exception("Failed to merge audio and video files", ex);
            }
        }

        /// <summary>
        /// Re-encodes the MKV into MP4 at an output rate of 32 frames per second. -y overwrites an
        /// existing file of that name. Like the merge, it blocks until ffmpeg exits and returns
        /// null if no process was started.
        /// </summary>
        private RecordingFile FfmpegConvertToMp4(string mkvFile, string mp4FileName)
        {
            try
            {
                var startInfo = new ProcessStartInfo
                {
                    FileName = "ffmpeg.exe",
                    Arguments = $"-i \"{mkvFile}\" -r 32 -y \"{mp4FileName}\"",
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                };
                var process = Process.Start(startInfo);

                if (process != null)
                {
                    process.WaitForExit();
                    process.Dispose();

                    return new RecordingFile
                    {
                        Name = mp4FileName,
                        Type = RecordingFileType.Mp4,
                        Created = File.GetCreationTimeUtc(mp4FileName),
                        SizeBytes = new FileInfo(mp4FileName).Length
                    };
                }
                return null;
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to merge audio and video files", ex);
            }
        }

        private LocalMedia CreateLocalMedia(VideoConfig videoConfig, BaseAecContextWithAudioSource aecContext) => new WpfLocalCameraMedia(aecContext, videoConfig, _overrideVideoSource);
        /// <summary>
        /// DisableDmo is handed to the creator, which builds the echo-cancellation context.
        /// </summary>
        private BaseAecContextWithAudioSource CreateAecContext() => new DmoWithFailoverAecContextCreator(DisableDmo).Create();
        /// <summary>
        /// StartLocalMedia chains on this future, so the OpenH264 codec is in place before any
        /// media is built.
        /// </summary>
        private Future<object> DownloadOpenH264() => FM.IceLink.OpenH264.Utility.DownloadOpenH264();
        public void OverrideVideoSource(Func<VideoConfig, VideoSource> videoSourceFactory)
        {
            try
            {
                // Only stores the factory. Local media created later picks it up through
                // CreateLocalMedia.
                _overrideVideoSource = videoSourceFactory;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// Does nothing when no local media exists. The inputs to pass come from
        /// OnVideoInputsAvailable.
        /// </summary>
        public void SetVideoSource(SourceInput sourceInput)
        {
            try
            {
                _localMedia?.VideoTrack.Source.ChangeInput(sourceInput);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// Does nothing when no local media exists. The inputs to pass come from
        /// OnAudioInputsAvailable.
        /// </summary>
        public void SetAudioSource(SourceInput sourceInput)
        {
            try
            {
                _localMedia?.AudioTrack.Source.ChangeInput(sourceInput);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// Returns at once with a future. Argument checks, AEC setup and media creation run only
        /// after the OpenH264 download completes. Failures after that point surface through the
        /// returned future rather than as a thrown exception from this call.
        /// </summary>
        public Future<FM.IceLink.LocalMedia> StartLocalMedia(Canvas videoContainer, LayoutPreset layoutPreset, int height, int width, int frameRate, bool muted)
        {           
            try
            {

                return DownloadOpenH264().Then<FM.IceLink.LocalMedia>(o =>
                {
                    if (layoutPreset == null)
                        throw new Exception("Invalid Layout Preset or Layout Preset not specified");

                    if (videoContainer == null)
                        throw new Exception("Invalid container or invalid container type");
                                        
                    // The previous context is destroyed before a new one is made, so the media
                    // built below use the fresh context.
                    _aecContext?.Destroy();
                    _aecContext = CreateAecContext();

                    // Media and layout are built on the container's dispatcher because they create
                    // WPF views. ConfigureAwait(true) keeps the code after the 100 ms delay on
                    // that same UI thread.
                    var mediaStarted = videoContainer.Dispatcher.InvokeAsync(async () =>
                   {
                       await Task.Delay(100).ConfigureAwait(true);

                       _localMedia = CreateLocalMedia(new VideoConfig(width, height, frameRate), _aecContext);

                       // Input lists arrive asynchronously and are reported only through the
                       // events, not through the returned future.
                       _localMedia.AudioTrack.Source.GetInputs().Then(inputs =>
                       {
                           OnAudioInputsAvailable?.Invoke(this, inputs);
                       });

                       _localMedia.VideoTrack.Source.GetInputs().Then(inputs =>
                       {
                           OnVideoInputsAvailable?.Invoke(this, inputs);
                       });

                       _layoutManager = new LayoutManager(videoContainer, layoutPreset);
                       // The mute state is applied before Start, so a muted start never shows
                       // video.
                       _localMedia.VideoMuted = muted;
                       _layoutManager.SetLocalView(_localMedia.View);
                       return _localMedia.Start();
                   });

                    // Turns the dispatcher operation's task into an IceLink future whose value is
                    // the started local media.
                    return mediaStarted.Task.AsPromise().Then<FM.IceLink.LocalMedia>(resultTask => resultTask.Result);
                });
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Clears the fields before stopping, so calls made meanwhile see no media. The cleanup
        /// then works on the captured instances.
        /// </summary>
        public Future<FM.IceLink.LocalMedia> StopLocalMedia(Canvas videoContainer)
        {            
            var currentLocalMedia = _localMedia;
            var currentLayoutManager = _layoutManager;
            _localMedia = null;            
            _layoutManager = null;

            return PromiseBase<FM.IceLink.LocalMedia>.WrapPromise<FM.IceLink.LocalMedia>(() =>
            {
                // With nothing started, this resolves with null, so the layout cleanup below still
                // runs. The null-conditional calls tolerate the missing media.
                if (currentLocalMedia == null)
                    return PromiseBase<FM.IceLink.LocalMedia>.ResolveNow<FM.IceLink.LocalMedia>(null);
                return currentLocalMedia.Stop();
            }).Then((media) => {
                // Remote views are removed as well as the local view, so the layout is emptied
                // even if a conference is still joined.
                currentLayoutManager?.RemoveRemoteViews();
                currentLayoutManager?.UnsetLocalView();
                media?.Destroy();
            });
        }
        
        /// <summary>
        /// Returns the promise immediately. The real work is queued on the container's dispatcher
        /// with BeginInvoke. The promise resolves with the remote media once the WebSync join
        /// succeeds. It rejects on a validation, connect or join failure, or when a peer connection
        /// reaches Failed.
        /// </summary>
        public Future<FM.IceLink.RemoteMedia> JoinConference(Canvas videoContainer, IceServer[] iceServers, Channel conferenceChannel, string applicationId, string websyncUrl, string callId, bool localMediaMuted, bool remoteMediaMuted)
        {
            Promise<FM.IceLink.RemoteMedia> promise = new Promise<FM.IceLink.RemoteMedia>();
            // Captured by every callback of this join, so each cleanup targets this call's media
            // rather than whatever _remoteMedia holds later.
            RemoteMedia currentRemoteMedia = null;
            try
            {
                if (videoContainer == null) throw new Exception("Invalid Video Container");
             if (iceServers == null || !iceServers.Any()) throw new Exception("Ice Servers not specified");
             if (conferenceChannel == null) throw new Exception("Conference Channel not specified");
                if (String.IsNullOrEmpty(applicationId)) throw new Exception("Application Id not specified");
                if (String.IsNullOrEmpty(callId)) throw new Exception("CallId Id is not specified");
                // Bound as this client's "name" record. For example, applicationId "abc" gives
                // "Context_abc", which remote peers read back at PeerId.
                var conferenceUserId = "Context_" + applicationId;

                videoContainer.Dispatcher.BeginInvoke(new Action(() =>
                {
                    currentRemoteMedia = new WpfRemoteMedia(false, false, _aecContext);
                    // Counts the peer connections of this join that have not yet started closing
                    // or failing. Interlocked keeps increments and decrements from different
                    // callbacks atomic.
                    var openConnections = 0;
                    _remoteMedia = currentRemoteMedia;
                    // The same authorization JSON is sent as metadata on both the connect and the
                    // conference join.
                    var conferenceSignallingSubscription = JsonConvert.SerializeObject(new SignallingAuthorization
                    {
                        ApplicationId = applicationId,
                        Token = "",
                        IsConferencingSubsciber = true,
                        OverrideAuthorization = true
                    });

                    _client = new FM.WebSync.Client(websyncUrl);
                    _client.Connect(new ConnectArgs
                    {
                        MetaJson = conferenceSignallingSubscription,
                        OnSuccess = (ConnectSuccessArgs connectSuccessArgs) =>
                        {
                            // Runs once connected. A muted flag of true hides that side, for
                            // example localMediaMuted true unsets the local view.
                            SetVideoLayout(!localMediaMuted, !remoteMediaMuted);
                            _client.Bind(new BindArgs
                            (new Record("name", FM.IceLink.JsonSerializer.SerializeString(conferenceUserId))));

                            _client.JoinConference
                            (new JoinConferenceArgs(conferenceChannel.ChannelPath())
                            {
                                MetaJson = conferenceSignallingSubscription,
                                OnRemoteClient = (remoteClient) =>
                                {
                                    // Runs once per remote client. Each connection gets its own
                                    // audio and video stream, from _localMedia's outputs into the
                                    // shared remote media's inputs. _localMedia must already exist
                                    // here.
                                    var streams = new List<FM.IceLink.Stream>();
                                    var audioStream = new AudioStream
                                    (_localMedia.AudioTrack.Outputs, currentRemoteMedia.AudioTrack.Inputs);
                                    var videoStream = new VideoStream
                                    (_localMedia.VideoTrack.Outputs, currentRemoteMedia.VideoTrack.Inputs);
                                    streams.Add(audioStream);
                                    streams.Add(videoStream);
                                    // Declared as null first so the handler can name itself and
                                    // unsubscribe. OnVideoSent therefore fires once per
                                    // connection, on the first video frame.
                                    Action1<VideoFrame> onRaiseFrame = null;
                                    onRaiseFrame = (frame) =>
                                    {
                                        videoStream.OnRaiseFrame -= onRaiseFrame;
                                        OnVideoSent?.Invoke(this, callId);
                                    };
                                    videoStream.OnRaiseFrame += onRaiseFrame;


                                    var connection = new Connection(streams.ToArray());
                                    System.Threading.Interlocked.Increment(ref openConnections);
                                    // A stream counts as dead after 2000 ms without data. Required
                                    // multiplexing puts audio and video on one transport.
                                    connection.DeadStreamTimeout = 2000;
                                    connection.IceServers = iceServers;
                                    connection.MultiplexPolicy = MultiplexPolicy.Required;
                                    var peerInfo = new NorriraPeer
                                    {
                                        CallId = callId,
                                        PeerId = remoteClient.BoundRecords["name"].ValueJson.Trim('"')
                                    };
                                    connection.OnStateChange += (c) =>
                                    {
                                        switch (c.State)
                                        {
                                            case ConnectionState.Connected:
                                                OnPeerJoined?.Invoke(this, JsonConvert.SerializeObject(peerInfo));
                                                break;
                                            // The last peer's Closing or Failing removes the
                                            // shared remote view and media; the later Closed or
                                            // Failed state is what reports the peer as left.
                                            case ConnectionState.Closing:
                                            case ConnectionState.Failing:
                                                // With two peers the counter is 2. The first closing
                                                // leaves 1 and keeps the shared media. The second
                                                // reaches 0 and cleans it up.
                                                if (System.Threading.Interlocked.Decrement(ref openConnections) == 0)
                                                    CleanRemoteMediaForCall(currentRemoteMedia);
                                                break;
                                            case ConnectionState.Closed:
                                                OnPeerLeft?.Invoke(this, JsonConvert.SerializeObject(peerInfo));
                                                break;
                                            case ConnectionState.Failed:
                                                OnPeerLeft?.Invoke(this, JsonConvert.SerializeObject(peerInfo));
                                                // A failed peer both reports the peer as left and
                                                // rejects the join promise with the connection's
                                                // error details.
                                                promise.Reject(new Exception($"Connection failed: {c.Error}, Code: {c.Error.ErrorCode}, Exception: {c.Error.Exception}"));
                                                break;
                                        }
                                    };
                                    // The connection is handed back to the WebSync conference
                                    // extension, which negotiates it.
                                    return connection;
                                },
                                OnFailure = (joinFailureArgs) =>
                                {
                                    CleanRemoteMediaForCall(currentRemoteMedia);
                                    promise.Reject(joinFailureArgs.Exception);

                                },
                                OnSuccess = (joinSuccessArgs) =>
                                {
                                    promise.Resolve(currentRemoteMedia);
                                }
                            });
                        },
                        OnFailure = (connectFailureArgs) =>
                        {
                            CleanRemoteMediaForCall(currentRemoteMedia);
                            promise.Reject(connectFailureArgs.Exception);
                            // Stops the client from retrying the connection after this failure.
                            connectFailureArgs.Retry = false;
                        }
                    });
                }));

            }
            catch (Exception ex)
            {
                // The null check in CleanRemoteMediaForCall makes this a no-op when the queued
                // action has not yet created the media.
                CleanRemoteMediaForCall(currentRemoteMedia);
                promise.Reject(ex);
            }

            return promise;
        }

        private void CleanRemoteMediaForCall(RemoteMedia remoteMedia)
        {
            // Guards against repeated cleanup, because several callbacks can race to clean the
            // same media: only the media still in the field is cleaned, so a late cleanup from an
            // earlier call leaves the current call's media alone.
            if (remoteMedia == null || remoteMedia != _remoteMedia) return;
            _remoteMedia = null;
            // The view is taken out of the layout first, and then the media is destroyed.
            _layoutManager?.RemoveRemoteView(remoteMedia.Id);
            DestroyRemoteMedia(remoteMedia);
        }
        /// <summary>
        /// Errors from Destroy are logged as warnings and swallowed, so cleanup called from
        /// connection callbacks does not throw.
        /// </summary>
        private void DestroyRemoteMedia(RemoteMedia remoteMedia)
        {
            try
            {
                if (remoteMedia == null) return;

                remoteMedia.Destroy();
            }
            catch (Exception ex)
            {
                Log.Warn($"Problem destroy remote media: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Leaves and disconnects only while the client is connected. The current remote media is
        /// cleaned up either way.
        /// </summary>
        public void LeaveConference(string applicationId, Channel conferenceChannel)
        {
            if (_client?.IsConnected ?? false)
            {
                _client.LeaveConference(new LeaveConferenceArgs(conferenceChannel.ChannelPath()));
                _client.Disconnect();
            }

            CleanRemoteMediaForCall(_remoteMedia);
        }

        /// <summary>
        /// Affects the video only. Audio is not muted.
        /// </summary>
        public void SetLocalMediaMute(bool muted)
        {
            if (_localMedia != null)
                _localMedia.VideoMuted = muted;
        }

        public void SetRemoteMediaMute(bool muted)
        {
            if (_remoteMedia != null)
                _remoteMedia.VideoMuted = muted;
        }

        public void SetVideoLayout(bool showLocalMedia, bool showRemoteMedia)
        {
            try
            {
                UpdateVideoLayout(showLocalMedia, showRemoteMedia);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Takes the dispatcher from the local view, or failing that the remote view. With neither,
        /// there is nothing to lay out and it returns. The fields are read again inside the
        /// dispatched action, when it runs.
        /// </summary>
        private void UpdateVideoLayout(bool showLocalMedia, bool showRemoteMedia)
        {
            var layoutDispatcher = _localMedia?.View.Dispatcher;

            if (layoutDispatcher == null)
            {
                layoutDispatcher = _remoteMedia?.View.Dispatcher;
            }

            if (layoutDispatcher == null) return;

            FM.IceLink.Wpf.Utility.DispatchToMainThread(layoutDispatcher, () =>
            {
                if (_remoteMedia != null)
                    RemoteVideoLayoutUpdate(_remoteMedia, showRemoteMedia);
                if (_localMedia != null)
                    LocalVideoLayoutUpdate(_localMedia, showLocalMedia);
            });
        }

        private void LocalVideoLayoutUpdate(LocalMedia media, bool show)
        {
            // A local view is set only when none is present, so repeated calls do not add it
            // twice.
            if (show)
            {
                if (_layoutManager.GetLocalView() == null)
                    _layoutManager?.SetLocalView(media.View);
            }
            else
                _layoutManager?.UnsetLocalView();
        }

        private void RemoteVideoLayoutUpdate(RemoteMedia media, bool show)
        {
            if (show)
                AddRemoteMediaToLayoutManager(media);
            else _layoutManager?.RemoveRemoteView(media.Id);
        }

        /// <summary>
        /// Adds the remote view only when the layout has none for this media id, so repeated show
        /// calls are harmless.
        /// </summary>
        private void AddRemoteMediaToLayoutManager(RemoteMedia media)
        {
            var remoteView = _layoutManager?.GetRemoteView(media.Id);
            if (remoteView == null)
                _layoutManager?.AddRemoteView(media.Id, media.View);
        }

        /// <summary>
        /// Synchronous: it validates, deletes leftover intermediate files, names the outputs and
        /// builds new local media in a floating layout. It then starts capture and turns on
        /// recording. For example, path "C:\rec" gives "C:\rec\{guid}.mkv" and "C:\rec\{guid}.mp4"
        /// with the same GUID.
        /// </summary>
        public void StartRecording(Canvas videoContainer, int height, int width, int frameRate, string path = "")
        {
            try
            {

                if (_isRecording)
                    throw new Exception("There is already a recording in progress");

                if (videoContainer == null)
                    throw new Exception("A recording Canvas container must be specifed");

                if (!String.IsNullOrEmpty(path) && !Directory.Exists(path))
                    throw new Exception($"The specified directory: {path} does not exist");

                // Relative names resolve against the process's current directory. StopRecording
                // and CancelRecording use the same names.
                var audioRecordingFile = "audio.mkv";
                var videoRecordingFile = "video.mkv";

                if (File.Exists(audioRecordingFile))
                {
                    File.Delete(audioRecordingFile);
                }

                if (File.Exists(videoRecordingFile))
                {
                    File.Delete(videoRecordingFile);
                }

                canvasContainer = videoContainer;
                // An empty path falls back to the application's base directory.
                _recordingPath = !String.IsNullOrEmpty(path) ? path : (AppDomain.CurrentDomain.BaseDirectory ?? "");
                var guid = Guid.NewGuid();
                _mkvRecordingFileName = $@"{_recordingPath}\{guid}.mkv";
                _mp4RecordingFileName = $@"{_recordingPath}\{guid}.mp4";
                // Floats the local view at the bottom right, sized at 25% of the container's width
                // and height, with no margins.
                var layoutPreset = new LayoutPreset
                {
                   Mode = LayoutMode.Float,
                    Alignment = LayoutAlignment.BottomRight,
                    FloatHeight = 0, FloatWidth = 0,
                    FloatWidthPercent = 0.25,
                    FloatHeightPercent = 0.25,
                    FloatMarginX = 0, FloatMarginY = 0
                };


                _aecContext?.Destroy();
                _aecContext = CreateAecContext();

                // Local media is created on the container's UI thread. Invoke runs the action
                // there and returns only after it, because the lines after this block read the new
                // _localMedia straight away.
                videoContainer.Dispatcher.Invoke(new Action(() =>
                {
                    _localMedia = CreateLocalMedia(new VideoConfig(width, height, frameRate), _aecContext);
                    _localMedia.AudioTrack.Source.GetInputs().Then(inputs =>
                    {
                        OnAudioInputsAvailable?.Invoke(this, inputs);
                    });
                    
                    _localMedia.VideoTrack.Source.GetInputs().Then(inputs =>
                   {
                       OnVideoInputsAvailable?.Invoke(this, inputs);
                   });                    
                }));

                _layoutManager = new LayoutManager(canvasContainer);
                _layoutManager.ApplyPreset(layoutPreset);
                _layoutManager.SetLocalView(_localMedia.View);
                // The Start future is not awaited, and recording is turned on right after it.
                _localMedia.Start();
                // These calls toggle, so StopRecording and CancelRecording call them again to
                // switch recording off.
                _localMedia.ToggleVideoRecording();
                _localMedia.ToggleAudioRecording();                  

                _isRecording = true;
                OnRecordingStarted?.Invoke(this, new SignalEvent()
                {
                    Description = "Successfully started a recording"
                });
            }
            catch (Exception ex)
            {
                
                // If anything above fails, _isRecording was never set, so a new start is allowed.
                throw new Exception("Failed to start Recording",ex);
            }

        }

        /// <summary>
        /// Does nothing unless a recording is active. After teardown it merges the intermediates
        /// into the MKV, converts that to MP4 and reports both files. The finally block removes the
        /// intermediates and clears the flag whether or not this succeeds.
        /// </summary>
        public void StopRecording()
        {
            try
            {
                if (!_isRecording)
                {
                    return;
                }

                // The recording toggles and Stop run on the UI thread, and Invoke returns only after
                // them, so the file checks and the external merge below read closed files. The merge
                // runs on the calling thread.
                canvasContainer.Dispatcher.Invoke(new Action(() =>
                {
                    _localMedia.ToggleAudioRecording();
                    _localMedia.ToggleVideoRecording();
                    _localMedia.Stop();
                    canvasContainer.Children.Clear();
                    _aecContext?.Destroy();
                }));
                var audioRecordingFile = "audio.mkv";
                var videoRecordingFile = "video.mkv";

                // Check if the files exist
                if (!File.Exists(audioRecordingFile))
                    throw new Exception("Audio recording file: " + audioRecordingFile + " not found");
                if (!File.Exists(videoRecordingFile))
                    throw new Exception("Video recording file: " + videoRecordingFile + " not found");

                // Get the fully qualified paths
                var fullPathAudio = Path.GetFullPath(audioRecordingFile);
                var fullPathVideo = Path.GetFullPath(videoRecordingFile);

                var mergedFile = FfmpegFileMerge(fullPathAudio, fullPathVideo, _mkvRecordingFileName);
                // The conversion reads the merged MKV, so it must follow the merge. Both outputs
                // are kept.
                var mp4File = FfmpegConvertToMp4(_mkvRecordingFileName, _mp4RecordingFileName);

                // MetaData is a JSON array of the two RecordingFile entries. An entry is null when
                // its ffmpeg process could not be started.
                OnRecordingStopped?.Invoke(this, new SignalEvent
                {
                    Description = "Successfully ended a recording, MKV File: " + _mkvRecordingFileName + ", MP4 File: " + _mp4RecordingFileName,
                    MetaData = JsonConvert.SerializeObject(new List<RecordingFile>
                    {
                        mergedFile,
                        mp4File
                    })
                });
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to stop Recording", ex);
            }
            finally
            {
                if (File.Exists("audio.mkv")) File.Delete("audio.mkv");
                if (File.Exists("video.mkv")) File.Delete("video.mkv");
                _isRecording = false;
            }
        }
        /// <summary>
        /// Tears down the recording like StopRecording but produces no output file and raises no
        /// event. Only the intermediate files are removed.
        /// </summary>
        public void CancelRecording()
        {
            try
            {
                if (!_isRecording)
                {
                    return;
                }

                // This teardown matches StopRecording but skips the merge; Invoke lets it close the
                // files before the finally block removes the partial intermediate files.
                canvasContainer.Dispatcher.Invoke(new Action(() =>
                {
                    _localMedia.ToggleAudioRecording();
                    _localMedia.ToggleVideoRecording();
                    _localMedia.Stop();
                    canvasContainer.Children.Clear();
                    _aecContext?.Destroy();
                }));
                
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to Cancel Recording", ex);
            }
            finally
            {
                if (File.Exists("audio.mkv")) File.Delete("audio.mkv");
                if (File.Exists("video.mkv")) File.Delete("video.mkv");
                _isRecording = false;
            }
        }



    }
}
