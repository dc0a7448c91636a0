/*
 * Static helpers that classify call states, split channel paths into prefix and id, invoke
 * optional callbacks, check request argument objects before use, and format status objects as
 * multi-line text. The validators share one shape: they test fields in a fixed order and return a
 * ValidationResult for the first failed check, with Result false and a Description, or Result true
 * once every check passes. Bad input is therefore reported through the return value, while
 * anything thrown during checking is wrapped in a new Exception whose inner exception is the
 * original. GetChannelParts instead throws on a path it cannot split, and RaiseAction rethrows
 * callback failures wrapped. The two Display methods return an empty string for a null status and
 * otherwise build text with one AppendLine per entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using NORRIRA.iRTC.Core.Enum;
using NORRIRA.iRTC.Core.Models;
using NORRIRA.iRTC.Core.Models.Payloads;

namespace NORRIRA.iRTC.Core.Utilities {
	public static class Utilities {
		/// <summary>
		/// States that IsCallDead treats as over: inactive, declined, ended, expired or timed out.
		/// A state outside both this list and ActiveCallState makes IsCallActive and IsCallDead
		/// both return false.
		/// </summary>
		static readonly IList<CallState> DeadCallState = new List<CallState> {
			CallState.Inactive,
			CallState.Declined,
			CallState.Ended,
			CallState.Expired,
			CallState.Inactive,
			CallState.TimedOut,
			CallState.TimedOutAndHandled
		};

		/// <summary>
		/// States that IsCallActive treats as live. Declining counts as active while Declined
		/// counts as dead, so a call leaves the active set only once its state becomes Declined.
		/// </summary>
		static readonly IList<CallState> ActiveCallState = new List<CallState> {
			CallState.Connecting,
			CallState.Connected,
			CallState.Accepting,
			CallState.Accepted,
			CallState.InProgress,
			CallState.Declining
		};

		/// <summary>
		/// Linear membership test over the six-entry active list; for example Accepting returns
		/// true and Ended returns false.
		/// </summary>
		public static bool IsCallActive(CallState state) => ActiveCallState.Contains(state);

		/// <summary>
		/// Membership test over the dead list; TimedOutAndHandled returns true, InProgress returns
		/// false. No state appears in both lists, so at most one of IsCallActive and IsCallDead is
		/// true for any given state.
		/// </summary>
		public static bool IsCallDead(CallState state) => DeadCallState.Contains(state);

		/// <summary>
		/// Splits on '/' and takes segment 1 as the prefix and segment 2 as the id. For example
		/// "/kiosk/42" splits into "", "kiosk", "42" and yields Prefix "kiosk", Id "42";
		/// "/kiosk/42/x" gives the same result because segments after index 2 are ignored, and
		/// segment 0 is never checked, so "a/kiosk/42" does too.
		/// </summary>
		public static ChannelParts GetChannelParts(string channelPath) {
			// Null and empty paths fail before Split is reached, so Split is never called on null.
			if (string.IsNullOrEmpty(channelPath)) throw new Exception("Empty or invalid Channel Path");
			// A path with fewer than two slashes, such as "kiosk" or "/kiosk", has no prefix and id.
			var channelIdParts = channelPath.Split('/').ToList();
			// Three segments are needed so that indexes 1 and 2 both exist; "kiosk/42" splits into
			// only two segments and throws here.
			if (channelIdParts == null || channelIdParts.Count < 3) throw new Exception("Could not determing Channel Prefix and Id");
			var prefix = channelIdParts[1];
			// An empty prefix comes from two adjacent leading slashes: "//42" splits into "", "",
			// "42" and throws here.
			if (string.IsNullOrEmpty(prefix)) throw new Exception("Could not determing Channel Prefix");
			var id = channelIdParts[2];
			// A trailing slash with no id, as in "/kiosk/", splits into "", "kiosk", "" and fails
			// at this check.
			if (string.IsNullOrEmpty(id)) throw new Exception("Could not determing Channel Id");
			return new ChannelParts { Id = id, Prefix = prefix };
		}

		/// <summary>
		/// Overload for a Channel object: a null channel throws, otherwise the string from
		/// ChannelPath() passes through the same checks and exceptions as the string overload.
		/// </summary>
		public static ChannelParts GetChannelParts(Channel channel) {
			if (channel == null) throw new Exception("Channel is null");
			return GetChannelParts(channel.ChannelPath());
		}

		/// <summary>
		/// Invokes an optional callback synchronously on the caller's thread. A null callback is
		/// skipped without error, and any exception from the callback is rethrown as a new
		/// Exception with the original as InnerException, so callers see one exception type
		/// whatever the callback threw.
		/// </summary>
		public static void RaiseAction<T>(FM.SingleAction<T> callback, T args) {
			try {
				if (callback == null) return;
				callback(args);
			}
			catch (Exception ex) {
				throw new Exception("Failed to raise Action", ex);
			}
		}

		/// <summary>
		/// Requires a non-null object with ApplicationId and WebsyncServerUrl set; only emptiness
		/// is tested, so any non-empty url string passes.
		/// </summary>
		public static ValidationResult ValidateConnectArgs(RtcSdkConnectArgs rtcSdkConnectArgs) {
			try {
				// Checks run top to bottom and the first failure is returned, so an object missing
				// both fields reports only the ApplicationId problem.
				if (rtcSdkConnectArgs == null) return new ValidationResult { Result = false, Description = "Auth Params is null" };
				if (string.IsNullOrEmpty(rtcSdkConnectArgs.ApplicationId)) return new ValidationResult { Result = false, Description = "Application Id is null or empty" };
				if (string.IsNullOrEmpty(rtcSdkConnectArgs.WebsyncServerUrl)) return new ValidationResult { Result = false, Description = "WebSync Server url not specified" };
				return new ValidationResult { Result = true, Description = "Connect Params successfully validated" };
			}
			catch (Exception ex) {
				// Whatever is thrown while reading the properties is wrapped with the original
				// kept as the inner exception; every validator below follows the same pattern.
				throw new Exception("Validation of Connect Args Failed: ", ex);
			}
		}

		/// <summary>
		/// Requires a CallId plus sender and recipient channels that each have a non-empty Id. Each
		/// channel's null check comes before its Id check, so reading Id never dereferences a null
		/// channel.
		/// </summary>
		public static ValidationResult ValidatePlaceCallArgs(PlaceCallArgs placeCallArgs) {
			try {
				if (placeCallArgs == null) return new ValidationResult { Result = false, Description = "PlaceCallArgs is null" };
				if (string.IsNullOrEmpty(placeCallArgs.CallId)) return new ValidationResult { Result = false, Description = "Call Id is null or empty" };
				if (placeCallArgs.FromChannel == null) return new ValidationResult { Result = false, Description = "Sender is null" };
				if (string.IsNullOrEmpty(placeCallArgs.FromChannel.Id)) return new ValidationResult { Result = false, Description = "Sender Id is null or empty" };
				if (placeCallArgs.ToChannel == null) return new ValidationResult { Result = false, Description = "Recipient Channel is null or empty" };
				if (string.IsNullOrEmpty(placeCallArgs.ToChannel.Id)) return new ValidationResult { Result = false, Description = "Recipient Id is null or empty" };
				return new ValidationResult { Result = true, Description = "Place CallArgs successfully validated" };
			}
			catch (Exception ex) {
				throw new Exception("Validation of PlaceCall Args Failed: ", ex);
			}
		}

		/// <summary>
		/// Same call and channel checks as ValidatePlaceCallArgs, then also requires a DeviceId and
		/// a non-null ConferenceChannel; the conference channel's own Id is not tested.
		/// </summary>
		public static ValidationResult ValidateAcceptCallArgs(AcceptCallArgs acceptCallArgs) {
			try {
				if (acceptCallArgs == null) return new ValidationResult { Result = false, Description = "Accept CallArgs is null" };
				if (string.IsNullOrEmpty(acceptCallArgs.CallId)) return new ValidationResult { Result = false, Description = "Call Id is null or empty" };
				if (acceptCallArgs.FromChannel == null) return new ValidationResult { Result = false, Description = "Sender is null" };
				if (string.IsNullOrEmpty(acceptCallArgs.FromChannel.Id)) return new ValidationResult { Result = false, Description = "Sender Id is null or empty" };
				if (acceptCallArgs.ToChannel == null) return new ValidationResult { Result = false, Description = "Recipient Channel is null or empty" };
				if (string.IsNullOrEmpty(acceptCallArgs.ToChannel.Id)) return new ValidationResult { Result = false, Description = "Recipient Id is null or empty" };
				if (string.IsNullOrEmpty(acceptCallArgs.DeviceId)) return new ValidationResult { Result = false, Description = "Device Id is null or empty" };
				if (acceptCallArgs.ConferenceChannel == null) return new ValidationResult { Result = false, Description = "Conference Channel is null or empty" };
				return new ValidationResult { Result = true, Description = "Accept CallArgs successfully validated" };
			}
			catch (Exception ex) {
				throw new Exception("Validation of AcceptCall Args Failed: ", ex);
			}
		}

		/// <summary>
		/// Like ValidateAcceptCallArgs without the ConferenceChannel requirement: CallId, both
		/// channel Ids and DeviceId must all be present.
		/// </summary>
		public static ValidationResult ValidateDeclineCallArgs(DeclineCallArgs declineCallArgs) {
			try {
				if (declineCallArgs == null) return new ValidationResult { Result = false, Description = "Decline CallArgs is null" };
				if (string.IsNullOrEmpty(declineCallArgs.CallId)) return new ValidationResult { Result = false, Description = "Call Id is null or empty" };
				if (declineCallArgs.FromChannel == null) return new ValidationResult { Result = false, Description = "Sender is null" };
				if (string.IsNullOrEmpty(declineCallArgs.FromChannel.Id)) return new ValidationResult { Result = false, Description = "Sender Id is null or empty" };
				if (declineCallArgs.ToChannel == null) return new ValidationResult { Result = false, Description = "Recipient Channel is null or empty" };
				if (string.IsNullOrEmpty(declineCallArgs.ToChannel.Id)) return new ValidationResult { Result = false, Description = "Recipient Id is null or empty" };
				if (string.IsNullOrEmpty(declineCallArgs.DeviceId)) return new ValidationResult { Result = false, Description = "Device Id is null or empty" };
				return new ValidationResult { Result = true, Description = "Decline CallArgs successfully validated" };
			}
			catch (Exception ex) {
				throw new Exception("Validation of DeclineCall Args Failed: ", ex);
			}
		}

		/// <summary>
		/// Only the call and its sender are required; ToChannel is never examined, so an end
		/// request with no recipient passes.
		/// </summary>
		public static ValidationResult ValidateEndCallArgs(EndCallArgs endCallArgs) {
			try {
				if (endCallArgs == null) return new ValidationResult { Result = false, Description = "End CallArgs is null" };
				if (string.IsNullOrEmpty(endCallArgs.CallId)) return new ValidationResult { Result = false, Description = "Call Id is null or empty" };
				if (endCallArgs.FromChannel == null) return new ValidationResult { Result = false, Description = "Sender is null" };
				if (string.IsNullOrEmpty(endCallArgs.FromChannel.Id)) return new ValidationResult { Result = false, Description = "Sender Id is null or empty" };
				return new ValidationResult { Result = true, Description = "End CallArgs successfully validated" };
			}
			catch (Exception ex) {
				throw new Exception("Validation of EndCall Args Failed: ", ex);
			}
		}

		/// <summary>
		/// Same four requirements as ValidatePlaceCallArgs: a CallId, and sender and recipient
		/// channels with non-empty Ids.
		/// </summary>
		public static ValidationResult ValidateTimerNotificationArgs(TimerNotificationArgs timerNotificationArgs) {
			try {
				if (timerNotificationArgs == null) return new ValidationResult { Result = false, Description = "TimerNotification Args is null" };
				if (string.IsNullOrEmpty(timerNotificationArgs.CallId)) return new ValidationResult { Result = false, Description = "Call Id is null or empty" };
				if (timerNotificationArgs.FromChannel == null) return new ValidationResult { Result = false, Description = "Sender is null" };
				if (string.IsNullOrEmpty(timerNotificationArgs.FromChannel.Id)) return new ValidationResult { Result = false, Description = "Sender Id is null or empty" };
				if (timerNotificationArgs.ToChannel == null) return new ValidationResult { Result = false, Description = "Recipient Channel is null or empty" };
				if (string.IsNullOrEmpty(timerNotificationArgs.ToChannel.Id)) return new ValidationResult { Result = false, Description = "Recipient Id is null or empty" };
				return new ValidationResult { Result = true, Description = "TimerNotification Args successfully validated" };
			}
			catch (Exception ex) {
				throw new Exception("Validation of TimerNotification Args Failed: ", ex);
			}
		}

		/// <summary>
		/// No CallId is required here; instead the args must carry both channel Ids and a
		/// timestamp.
		/// </summary>
		public static ValidationResult ValidateProximityNotificationArgs(ProximityNotificationArgs proximityNotificationArgs) {
			try {
				if (proximityNotificationArgs == null) return new ValidationResult { Result = false, Description = "ProximityNotification Args is null" };
				if (proximityNotificationArgs.FromChannel == null) return new ValidationResult { Result = false, Description = "Sender is null" };
				if (string.IsNullOrEmpty(proximityNotificationArgs.FromChannel.Id)) return new ValidationResult { Result = false, Description = "Sender Id is null or empty" };
				if (proximityNotificationArgs.ToChannel == null) return new ValidationResult { Result = false, Description = "Recipient Channel is null or empty" };
				if (string.IsNullOrEmpty(proximityNotificationArgs.ToChannel.Id)) return new ValidationResult { Result = false, Description = "Recipient Id is null or empty" };
				// DateTime is a value type whose default is DateTime.MinValue, so args whose
				// DateTime was never assigned fail this check, while any other value, however old,
				// passes.
				if (proximityNotificationArgs.DateTime == DateTime.MinValue) return new ValidationResult { Result = false, Description = "Missing DateTime Stamp" };
				return new ValidationResult { Result = true, Description = "ProximityNotification Args successfully validated" };
			}
			catch (Exception ex) {
				throw new Exception("Validation of ProximityNotification Args Failed: ", ex);
			}
		}

		/// <summary>
		/// Checks the same fields in the same order as ValidateProximityNotificationArgs: both
		/// channel Ids, then a DateTime other than MinValue.
		/// </summary>
		public static ValidationResult ValidateOpenDoorNotificationArgs(OpenDoorNotificationArgs openDoorNotificationArgs) {
			try {
				if (openDoorNotificationArgs == null) return new ValidationResult { Result = false, Description = "ProximityNotification Args is null" };
				if (openDoorNotificationArgs.FromChannel == null) return new ValidationResult { Result = false, Description = "Sender is null" };
				if (string.IsNullOrEmpty(openDoorNotificationArgs.FromChannel.Id)) return new ValidationResult { Result = false, Description = "Sender Id is null or empty" };
				if (openDoorNotificationArgs.ToChannel == null) return new ValidationResult { Result = false, Description = "Recipient Channel is null or empty" };
				if (string.IsNullOrEmpty(openDoorNotificationArgs.ToChannel.Id)) return new ValidationResult { Result = false, Description = "Recipient Id is null or empty" };
				if (openDoorNotificationArgs.DateTime == DateTime.MinValue) return new ValidationResult { Result = false, Description = "Missing DateTime Stamp" };
				return new ValidationResult { Result = true, Description = "ProximityNotification Args successfully validated" };
			}
			catch (Exception ex) {
				throw new Exception("Validation of ProximityNotification Args Failed: ", ex);
			}
		}

		/// <summary>
		/// Same field rules as the proximity and open-door checks, applied to a reboot request:
		/// sender and recipient Ids plus an assigned DateTime.
		/// </summary>
		public static ValidationResult ValidateRebootDeviceNotificationArgs(RebootDeviceNotificationArgs rebootDeviceNotificationArgs) {
			try {
				if (rebootDeviceNotificationArgs == null) return new ValidationResult { Result = false, Description = "RebootDeviceNotification Args is null" };
				if (rebootDeviceNotificationArgs.FromChannel == null) return new ValidationResult { Result = false, Description = "Sender is null" };
				if (string.IsNullOrEmpty(rebootDeviceNotificationArgs.FromChannel.Id)) return new ValidationResult { Result = false, Description = "Sender Id is null or empty" };
				if (rebootDeviceNotificationArgs.ToChannel == null) return new ValidationResult { Result = false, Description = "Recipient Channel is null or empty" };
				if (string.IsNullOrEmpty(rebootDeviceNotificationArgs.ToChannel.Id)) return new ValidationResult { Result = false, Description = "Recipient Id is null or empty" };
				if (rebootDeviceNotificationArgs.DateTime == DateTime.MinValue) return new ValidationResult { Result = false, Description = "Missing DateTime Stamp" };
				return new ValidationResult { Result = true, Description = "RebootDeviceNotification Args successfully validated" };
			}
			catch (Exception ex) {
				throw new Exception("Validation of RebootDeviceNotification Args Failed: ", ex);
			}
		}

		/// <summary>
		/// Door status args follow the same pattern: both channel Ids and a DateTime other than
		/// MinValue.
		/// </summary>
		public static ValidationResult ValidateDoorStatusNotificationArgs(DoorStatusArgs doorStatusArgs) {
			try {
				if (doorStatusArgs == null) return new ValidationResult { Result = false, Description = "Door Status Notification Args is null" };
				if (doorStatusArgs.FromChannel == null) return new ValidationResult { Result = false, Description = "Sender is null" };
				if (string.IsNullOrEmpty(doorStatusArgs.FromChannel.Id)) return new ValidationResult { Result = false, Description = "Sender Id is null or empty" };
				if (doorStatusArgs.ToChannel == null) return new ValidationResult { Result = false, Description = "Recipient Channel is null or empty" };
				if (string.IsNullOrEmpty(doorStatusArgs.ToChannel.Id)) return new ValidationResult { Result = false, Description = "Recipient Id is null or empty" };
				if (doorStatusArgs.DateTime == DateTime.MinValue) return new ValidationResult { Result = false, Description = "Missing DateTime Stamp" };
				return new ValidationResult { Result = true, Description = "Door Status Notification Args successfully validated" };
			}
			catch (Exception ex) {
				throw new Exception("Validation of Door Status Args Failed: ", ex);
			}
		}

		/// <summary>
		/// Only sender and recipient Ids are checked; unlike the door, reboot and proximity
		/// validators, no timestamp is required.
		/// </summary>
		public static ValidationResult ValidateVideoMuteNotificationArgs(VideoMuteArgs videoMuteArgs) {
			try {
				if (videoMuteArgs == null) return new ValidationResult { Result = false, Description = "Video Mute Notification Args is null" };
				if (videoMuteArgs.FromChannel == null) return new ValidationResult { Result = false, Description = "Sender is null" };
				if (string.IsNullOrEmpty(videoMuteArgs.FromChannel.Id)) return new ValidationResult { Result = false, Description = "Sender Id is null or empty" };
				if (videoMuteArgs.ToChannel == null) return new ValidationResult { Result = false, Description = "Recipient Channel is null or empty" };
				if (string.IsNullOrEmpty(videoMuteArgs.ToChannel.Id)) return new ValidationResult { Result = false, Description = "Recipient Id is null or empty" };
				return new ValidationResult { Result = true, Description = "Video Mute Notification Args successfully validated" };
			}
			catch (Exception ex) {
				throw new Exception("Validation of Door Status Args Failed: ", ex);
			}
		}

		/// <summary>
		/// Requires a sender channel and at least one kiosk; the sender's Id is not tested and the
		/// kiosk entries themselves are not inspected.
		/// </summary>
		public static ValidationResult ValidateKioskRefreshArgs(KioskRefreshArgs kioskRefreshArgs) {
			try {
				if (kioskRefreshArgs == null) return new ValidationResult { Result = false, Description = "Kiosk Refresh Notification Args is null" };
				if (kioskRefreshArgs.FromChannel == null) return new ValidationResult { Result = false, Description = "Sender is null" };
				// Null is tested first so Any() only runs on an existing collection; an empty
				// collection fails with the same Description as a missing one.
				if (kioskRefreshArgs.Kiosks == null || !kioskRefreshArgs.Kiosks.Any()) return new ValidationResult { Result = false, Description = "No Kiosks specified" };
				return new ValidationResult { Result = true, Description = "Kiosk Refresh Notification Args successfully validated" };
			}
			catch (Exception ex) {
				throw new Exception("Validation of Door Status Args Failed: ", ex);
			}
		}

		/// <summary>
		/// All three channels must be non-null, but none of their Ids are examined. OnSuccess and
		/// OnFailure are not checked, so they may be null.
		/// </summary>
		public static ValidationResult ValidateCallMeArgs(CallMeArgs callMeArgs) {
			try {
				if (callMeArgs == null) return new ValidationResult { Result = false, Description = "CallMe Args Notification Args is null" };
				if (callMeArgs.DeviceChannel == null) return new ValidationResult { Result = false, Description = "Device Channel not specified" };
				if (callMeArgs.KioskChannel == null) return new ValidationResult { Result = false, Description = "Kiosk Channel not specified" };
				if (callMeArgs.ApartmentChannel == null) return new ValidationResult { Result = false, Description = "Apartment Channel not specified" };
				return new ValidationResult { Result = true, Description = "CallMe Args Args successfully validated" };
			}
			catch (Exception ex) {
				throw new Exception("Validation of CallMe Args Failed: ", ex);
			}
		}

		/// <summary>
		/// Needs only the device and kiosk channels to be non-null; the callbacks are not checked.
		/// </summary>
		public static ValidationResult ValidateKioskBusyArgs(KioskBusyArgs kioskBusyArgs) {
			try {
				if (kioskBusyArgs == null) return new ValidationResult { Result = false, Description = "Kiosk Busy Args Notification Args is null" };
				if (kioskBusyArgs.DeviceChannel == null) return new ValidationResult { Result = false, Description = "Device Channel not specified" };
				if (kioskBusyArgs.KioskChannel == null) return new ValidationResult { Result = false, Description = "Kiosk Channel not specified" };
				return new ValidationResult { Result = true, Description = "Kiosk Busy Args successfully validated" };
			}
			catch (Exception ex) {
				throw new Exception("Validation of CallMe Args Failed: ", ex);
			}
		}

		/// <summary>
		/// The two channels are checked before the CallId, so args missing both a channel and a
		/// CallId report the channel problem.
		/// </summary>
		public static ValidationResult ValidateDeviceRingingArgs(DeviceRingingArgs deviceRingingArgs) {
			try {
				if (deviceRingingArgs == null) return new ValidationResult { Result = false, Description = "Device Ringing Args Notification Args is null" };
				if (deviceRingingArgs.DeviceChannel == null) return new ValidationResult { Result = false, Description = "Device Channel not specified" };
				if (deviceRingingArgs.KioskChannel == null) return new ValidationResult { Result = false, Description = "Kiosk Channel not specified" };
				if (string.IsNullOrEmpty(deviceRingingArgs.CallId)) return new ValidationResult { Result = false, Description = "CallId not specified" };
				return new ValidationResult { Result = true, Description = "Device Ringing Notification Args successfully validated" };
			}
			catch (Exception ex) {
				throw new Exception("Validation of Door Status Args Failed: ", ex);
			}
		}

		/// <summary>
		/// The lightest check here: only the object and its FromChannel must be non-null, and the
		/// channel's Id is not examined.
		/// </summary>
		public static ValidationResult ValidateSignallingServerStatusArgs(SignallingServerStatusRequestArgs signallingServerStatusRequestArgs) {
			try {
				if (signallingServerStatusRequestArgs == null) return new ValidationResult { Result = false, Description = "Signalling Server Status Args Notification Args is null" };
				if (signallingServerStatusRequestArgs.FromChannel == null) return new ValidationResult { Result = false, Description = "From Channel is null" };
				return new ValidationResult { Result = true, Description = "Signalling Server Status Args successfully validated" };
			}
			catch (Exception ex) {
				throw new Exception("Signalling Server Status Args Args Failed: ", ex);
			}
		}

		/// <summary>
		/// Requires a non-empty ApplicationId and a non-null FromChannel; an empty ApplicationId is
		/// reported with the first Description, "Application Id is null".
		/// </summary>
		public static ValidationResult ValidateApplicationStatusRequestArgs(ApplicationStatusRequestArgs applicationStatusRequestArgs) {
			try {
				if (applicationStatusRequestArgs == null) return new ValidationResult { Result = false, Description = "ApplicationStatusRequestArgs is null" };
				if (string.IsNullOrEmpty(applicationStatusRequestArgs.ApplicationId)) return new ValidationResult { Result = false, Description = "Application Id is null" };
				if (applicationStatusRequestArgs.FromChannel == null) return new ValidationResult { Result = false, Description = "From Channel is null" };
				if (string.IsNullOrEmpty(applicationStatusRequestArgs.ApplicationId)) return new ValidationResult { Result = false, Description = "Application Id is null or empty" };
				return new ValidationResult { Result = true, Description = "ApplicationStatusRequestArgs successfully validated" };
			}
			catch (Exception ex) {
				throw new Exception("Signalling Server Status Args Args Failed: ", ex);
			}
		}

		/// <summary>
		/// Builds a connected line, a type line and a channel heading, then one tab-indented line
		/// per subscribed channel. A status with two channels gives five lines; Type prints through
		/// string.Format, which shows the enum member's name.
		/// </summary>
		public static string DisplayApplicationStatus(ApplicationStatus applicationStatus) {
			try {
				// A null status yields an empty string rather than an exception, so the result can
				// be printed unconditionally.
				if (applicationStatus == null) return "";
				var message = new StringBuilder();
				message.AppendLine(string.Format("Connected: {0}", applicationStatus.Connected));
				message.AppendLine(string.Format("Type: {0}", applicationStatus.Type));
				message.AppendLine("Subscribed Channels:");
				// SubscribedChannels is not null-checked here; the constructor sets an empty list,
				// but if it is later set to null the loop throws and the catch rethrows with the
				// same message. An empty list leaves the heading with nothing beneath it.
				foreach (var subscribedChannel in applicationStatus.SubscribedChannels) {
					message.AppendLine("\t" + subscribedChannel);
				}
				return message.ToString();
			}
			catch (Exception ex) {
				// Rewraps with the same message and keeps the original as the inner exception.
				throw new Exception(ex.Message, ex);
			}
		}

		/// <summary>
		/// Renders the server summary, then, when a Connections list exists, a count line and one
		/// block per connection indented by tab depth: one tab for the application, two for its
		/// client id, type and channel heading, three for each channel.
		/// </summary>
		public static string DisplaySignallingStatus(SignallingServerStatus signallingServerStatus) {
			try {
				if (signallingServerStatus == null) return "";
				var message = new StringBuilder();
				message.AppendLine(string.Format("Connected: {0}", signallingServerStatus.Connected));
				message.AppendLine(string.Format("Requests: {0}", signallingServerStatus.Requests));
				message.AppendLine(string.Format("Active Calls: {0}", signallingServerStatus.ActiveCalls));
				// A null Connections list omits the whole section, count line included; since
				// SignallingServerStatus has no initializer for it, null is its starting value.
				if (signallingServerStatus.Connections != null) {
					// Count includes null entries that the loop below skips, so a list of three
					// with one null reads "Connections: 3" but only two Application blocks follow.
					message.AppendLine(string.Format("Connections: {0}", signallingServerStatus.Connections.Count));
					foreach (var conn in signallingServerStatus.Connections) {
						if (conn == null) continue;
						// A missing ApplicationId or ClientId prints as Unknown instead of leaving
						// the label blank.
						message.AppendLine("\tApplication: " + (conn.ApplicationId ?? "Unknown"));
						message.AppendLine("\t\tClient Id: " + (conn.ClientId ?? "Unknown"));
						message.AppendLine(string.Format("\t\tType: {0}", conn.Type));
						// A null channel list prints a single "Subscribed Channels: None" line,
						// whereas an empty list prints the heading with no entries beneath it.
						if (conn.SubscribedChannels != null) {
							message.AppendLine("\t\tSubscribed Channels:");
							foreach (var subscribedChannel in conn.SubscribedChannels) {
								// Null channel names are skipped rather than printed as blank
								// indented lines.
								if (subscribedChannel == null) continue;
								message.AppendLine("\t\t\t" + subscribedChannel);
							}
						}
						else message.AppendLine("\t\tSubscribed Channels: None");
					}
				}
				return message.ToString();
			}
			catch (Exception ex) {
				// Same rewrap as DisplayApplicationStatus: same message, original kept as inner
				// exception.
				throw new Exception(ex.Message, ex);
			}
		}
	}
}
