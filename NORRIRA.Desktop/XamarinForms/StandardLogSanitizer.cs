/*
 * Masks the values of known sensitive fields in a log message by running one case-insensitive
 * regex per entry in SensitiveNames over the text.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace NORRIRA.Desktop.XamarinForms
{
    public class StandardLogSanitizer : ILogSanitizer
    {
        public string GetSanitizedLogMessage(string source)
        {
            // If source is null, Regex.Replace throws, the empty catch swallows it, and null is
            // returned.
            try
            {
                RegexOptions options = RegexOptions.IgnoreCase;
                foreach (var name in SensitiveNames)
                {
                    var quote = "(\\\")?";
                    var colon = "\\s*";
                    // The trailing .+ is greedy, so for "password": "abc" everything after the
                    // colon on that line is replaced by the mask.
                    var pattern = "(" + quote + name + quote + ":" + colon + quote + ").+(" + quote + ")";
                    var replacement = "$1********$2";
                    source = Regex.Replace(source, pattern, replacement, options);
                }
            }
            catch { }

            return source;
        }

        /// <summary>
        /// A name listed twice is just masked a second time.
        /// </summary>
        static List<string> SensitiveNames = new List<string>
        {
            "aws_secret_access_key",
            "ice_link_key",
            "aws_secret_access_key",
            "sip_password",
            "android_push_provider_server_key",
            "aws_access_keyid",
            "password",
            "access_token"
        };
    }
}
