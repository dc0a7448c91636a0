/*
 * Addresses a channel by prefix and id. A channel is built either from explicit parts or by
 * parsing a "/prefix/id" path, and ChannelPath turns it back into that path. Both constructors
 * reject an empty prefix or id, though the properties stay publicly settable afterwards. Name is
 * set by neither constructor.
 */
using System;
using System.Linq;
using NORRIRA.iRTC.Core.Enum;
using Newtonsoft.Json;

namespace NORRIRA.iRTC.Core.Models
{
    public class Channel
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Prefix { get; set; }

        public ChannelType Type { get; set; }

        /// <summary>
        /// Newtonsoft deserializes through this constructor, so a payload missing id or prefix
        /// throws instead of producing a half-filled channel.
        /// </summary>
        [JsonConstructor]
        public Channel(string id, string prefix, ChannelType type)
        {
            if (string.IsNullOrEmpty(id)) throw new Exception("Channel Id must be specified");
            if (string.IsNullOrEmpty(prefix)) throw new Exception("Channel Prefix must be specified");
            Id = id;
            Prefix = prefix;
            Type = type;
        }

        /// <summary>
        /// For "/kiosk/K1", Split gives ["", "kiosk", "K1"], so segment 1 is the prefix and segment
        /// 2 the id. Segments beyond the third are ignored, and so is the text before the first
        /// slash: "kiosk/K1/x" yields prefix "K1" and id "x".
        /// </summary>
        public Channel(string channelPath)
        {
            if (string.IsNullOrEmpty(channelPath)) throw new Exception("Empty or invalid Channel Path");

            var channelSegments = channelPath.Split('/').ToList();

            // The count test rejects inputs like "/kiosk" that give only two segments.
            if (channelSegments == null || channelSegments.Count < 3) throw new Exception("Could not determing Channel Prefix and Id");

            var prefix = channelSegments[1];
            if (string.IsNullOrEmpty(prefix)) throw new Exception("Could not determing Channel Prefix");

            var id = channelSegments[2];
            if (string.IsNullOrEmpty(id)) throw new Exception("Could not determing Channel Id");

            Id = id;
            Prefix = prefix;
            // "Kiosk" and "kiosk" both give ChannelType.Kiosk; an unmatched prefix such as "room"
            // gives Unknown rather than throwing.
            Type = System.Enum.TryParse(prefix, true, out ChannelType type) ? type : ChannelType.Unknown;
        }

        /// <summary>
        /// Prefix "kiosk" with Id "K1" gives "/kiosk/K1", which the path constructor parses back to
        /// the same prefix and id.
        /// </summary>
        public string ChannelPath()
        {
            const string separator = "/";
            var path = separator + Prefix + separator + Id;

            return path;
        }
    }
}
