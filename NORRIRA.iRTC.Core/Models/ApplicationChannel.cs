/*
 * An application with its named channels held as a name-to-value dictionary, plus a lookup that
 * returns an empty string instead of null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NORRIRA.iRTC.Core.Models
{
    public class ApplicationChannel
    {
        public string ApplicationId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public Dictionary<string, string> Channels { get; set; }

        public string GetChannelValueFromName(string channelName)
        {
            try
            {
                if (Channels == null || !Channels.Any()) return string.Empty;

                // Matches keys with ordinal ==, not the dictionary's comparer; with no match the
                // default pair's Value is null, which the next line maps to "".
                var channelValue = Channels
                    .FirstOrDefault(a => a.Key == channelName).Value;

                return channelValue ?? "";
            }
            catch (Exception e)
            {
                // Any lookup failure is rewrapped with the original as InnerException.
                throw new Exception("Unable to get Channel Value from Name", e);
            }
        }
    }
}
