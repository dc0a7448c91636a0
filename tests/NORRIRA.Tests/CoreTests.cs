/*
 * Checks the core library's static helpers and models with no server or shared state: channel path
 * parsing, the argument validators, call state classification, status text formatting, channel
 * lookup by name and the authorization signature. Each test builds its input inline and compares
 * it with exact strings. Changing the wording of a message or the layout of the status text in the
 * core therefore breaks these tests.
 */
using System;
using System.Collections.Generic;
using NORRIRA.iRTC.Core;
using NORRIRA.iRTC.Core.Enum;
using NORRIRA.iRTC.Core.Models;
using NORRIRA.iRTC.Core.Models.Payloads;
using Xunit;
using Utilities = NORRIRA.iRTC.Core.Utilities.Utilities;

namespace NORRIRA.Tests
{
    public class CoreTests
    {
        [Fact]
        public void ChannelPathIsParsedIntoPrefixAndId()
        {
            // The path constructor and the three-argument constructor, which takes id, prefix and
            // type in that order, must agree, so "/kiosk/42" splits into prefix "kiosk" and id
            // "42".
            var channel = new Channel("/kiosk/42");
            var parts = Utilities.GetChannelParts(new Channel("42", "kiosk", ChannelType.Kiosk));

            Assert.Equal("/kiosk/42", channel.ChannelPath());
            Assert.Equal(("kiosk", "42"), (parts.Prefix, parts.Id));
        }

        /// <summary>
        /// Each bad path has to fail the same way in the parser and in the Channel constructor. The
        /// empty path is rejected as a whole, "//42" has an empty prefix and "/kiosk/" has an empty
        /// id.
        /// </summary>
        [Theory]
        [InlineData("", "Empty or invalid Channel Path")]
        [InlineData("//42", "Could not determing Channel Prefix")]
        [InlineData("/kiosk/", "Could not determing Channel Id")]
        public void BadChannelPathIsRejected(string path, string message)
        {
            // ThrowsAny accepts any exception type, so only the message text is pinned down.
            Assert.Equal(message, Assert.ThrowsAny<Exception>(() => Utilities.GetChannelParts(path)).Message);
            Assert.Equal(message, Assert.ThrowsAny<Exception>(() => new Channel(path)).Message);
        }

        /// <summary>
        /// The validators run while the rows are enumerated, so each row carries a ValidationResult
        /// rather than the args. The expected description names the field the validator must report
        /// for that input.
        /// </summary>
        public static IEnumerable<object[]> InvalidArgs()
        {
            var kiosk = new Channel("/kiosk/1");
            // The Id is blanked after construction because the constructor itself throws on an
            // empty id. Only the place-call validator can then catch it.
            var noId = new Channel("/kiosk/1") { Id = "" };
            yield return new object[] { Utilities.ValidateConnectArgs(new RtcSdkConnectArgs { WebsyncServerUrl = "u" }), "Application Id is null or empty" };
            yield return new object[] { Utilities.ValidatePlaceCallArgs(new PlaceCallArgs { CallId = "c", FromChannel = kiosk, ToChannel = noId }), "Recipient Id is null or empty" };
            yield return new object[] { Utilities.ValidateAcceptCallArgs(new AcceptCallArgs { CallId = "c", FromChannel = kiosk, ToChannel = kiosk, DeviceId = "d" }), "Conference Channel is null or empty" };
            yield return new object[] { Utilities.ValidateEndCallArgs(new EndCallArgs { CallId = "c" }), "Sender is null" };
            yield return new object[] { Utilities.ValidateOpenDoorNotificationArgs(new OpenDoorNotificationArgs { FromChannel = kiosk, ToChannel = kiosk }), "Missing DateTime Stamp" };
            yield return new object[] { Utilities.ValidateKioskRefreshArgs(new KioskRefreshArgs { FromChannel = kiosk, Kiosks = new string[0] }), "No Kiosks specified" };
            yield return new object[] { Utilities.ValidateDeviceRingingArgs(new DeviceRingingArgs { DeviceChannel = kiosk, KioskChannel = kiosk }), "CallId not specified" };
            yield return new object[] { Utilities.ValidateApplicationStatusRequestArgs(new ApplicationStatusRequestArgs { ApplicationId = "a" }), "From Channel is null" };
        }

        [Theory]
        [MemberData(nameof(InvalidArgs))]
        public void ValidatorReportsFirstMissingField(ValidationResult result, string description)
        {
            Assert.False(result.Result);
            Assert.Equal(description, result.Description);
        }

        [Fact]
        public void ValidatorAcceptsCompleteArgs()
        {
            var kiosk = new Channel("/kiosk/1");
            // Every required field is set here, so both validators must return a true Result.
            Assert.True(Utilities.ValidatePlaceCallArgs(new PlaceCallArgs { CallId = "c", FromChannel = kiosk, ToChannel = kiosk }).Result);
            Assert.True(Utilities.ValidateDoorStatusNotificationArgs(new DoorStatusArgs { FromChannel = kiosk, ToChannel = kiosk, DateTime = DateTime.UtcNow }).Result);
        }

        /// <summary>
        /// The rows show the two checks are not complements: IncomingCall counts as neither active
        /// nor dead.
        /// </summary>
        [Theory]
        [InlineData(CallState.InProgress, true, false)]
        [InlineData(CallState.TimedOutAndHandled, false, true)]
        [InlineData(CallState.IncomingCall, false, false)]
        public void CallStateIsActiveOrDead(CallState state, bool active, bool dead)
        {
            Assert.Equal(active, Utilities.IsCallActive(state));
            Assert.Equal(dead, Utilities.IsCallDead(state));
        }

        [Fact]
        public void StatusTextListsConnectionsAndChannels()
        {
            // The input mixes a null connection, a null channel entry and a null channel list. The
            // expected text still counts all three connections but lists only two. It skips the
            // null channel and prints "Unknown" for a missing id, "None" for a null list and 0 for
            // the unset type and active calls.
            var status = new SignallingServerStatus
            {
                Connected = true,
                Requests = 3,
                Connections = new List<SignallingServerConnection>
                {
                    null,
                    new SignallingServerConnection { ApplicationId = "app", SubscribedChannels = new List<string> { "/kiosk/1", null } },
                    new SignallingServerConnection { SubscribedChannels = null }
                }
            };
            var application = new ApplicationStatus { Connected = true, Type = SubscriberType.Kiosk, SubscribedChannels = { "/kiosk/1" } };

            // Newlines are normalised to \r\n so the literal expectation holds whatever
            // Environment.NewLine is.
            Assert.Equal("Connected: True\r\nRequests: 3\r\nActive Calls: 0\r\nConnections: 3\r\n" +
                         "\tApplication: app\r\n\t\tClient Id: Unknown\r\n\t\tType: 0\r\n\t\tSubscribed Channels:\r\n\t\t\t/kiosk/1\r\n" +
                         "\tApplication: Unknown\r\n\t\tClient Id: Unknown\r\n\t\tType: 0\r\n\t\tSubscribed Channels: None\r\n",
                Utilities.DisplaySignallingStatus(status).Replace(Environment.NewLine, "\r\n"));
            Assert.Equal("Connected: True\r\nType: Kiosk\r\nSubscribed Channels:\r\n\t/kiosk/1\r\n",
                Utilities.DisplayApplicationStatus(application).Replace(Environment.NewLine, "\r\n"));
            // A null status gives an empty string rather than throwing.
            Assert.Equal("", Utilities.DisplaySignallingStatus(null));
        }

        [Fact]
        public void ChannelValueIsFoundByName()
        {
            var application = new ApplicationChannel { Channels = new Dictionary<string, string> { { "kiosk", "/kiosk/1" } } };

            // An unknown name, and an ApplicationChannel whose Channels was never set, both give
            // "" rather than null or an exception.
            Assert.Equal("/kiosk/1", application.GetChannelValueFromName("kiosk"));
            Assert.Equal("", application.GetChannelValueFromName("device"));
            Assert.Equal("", new ApplicationChannel().GetChannelValueFromName("kiosk"));
        }

        [Fact]
        public void SignatureMatchesOnlyItsOwnFields()
        {
            // The signature is checked against a fixed expected value, so changing the fields that
            // are signed, or their order or encoding, changes it.
            var auth = new AuthorizationParams { ApiKey = "0a1b2c3d", ApplicationId = "app", SessionId = "s", ApartmentId = "a", Expires = "99", Salt = "x" };
            auth.Signature = auth.GenerateSignature();

            Assert.Equal("d098cc6048520f1d5af9b005d293e20d05cd2edcc1c749b2d53a379af1955025", auth.Signature);
            Assert.True(auth.HasMatchingSigature());
            // Equals compares the given string with the signature computed from the fields, so an
            // empty string does not match.
            Assert.True(auth.Equals(auth.Signature));
            Assert.False(auth.Equals(""));
            // A different Salt breaks the match, and restoring Salt and then changing ApartmentId
            // breaks it too, so both fields are part of what is signed.
            auth.Salt = "y";
            Assert.False(auth.HasMatchingSigature());
            auth.Salt = "x";
            auth.ApartmentId = "b";
            Assert.False(auth.Equals(auth.Signature));
        }
    }
}
