/*
 * Holds the parts of a signed authorization request and checks its signature by recomputing an
 * HMAC-SHA256. The hex ApiKey is decoded into the HMAC key, while ApplicationId, SessionId,
 * ApartmentId, Expires and Salt are joined with colons as the message. The digest is rendered as
 * lowercase hex and compared either with the stored Signature or with a supplied string.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace NORRIRA.iRTC.Core.Models
{
    public class AuthorizationParams
    {
        public string AppId { get; set; }
        public string ApiKey { get; set; }
        public string ApplicationId { get; set; }
        public string SessionId { get; set; }
        public string ApartmentId { get; set; }
        public string Expires { get; set; }
        public string Salt { get; set; }
        public string Signature { get; set; }

        /// <summary>
        /// Checks a supplied signature rather than the stored Signature; the comparison is ordinal,
        /// so an uppercase hex string never matches.
        /// </summary>
        public bool Equals(string signature)
        {
            var authSignature = GenerateSignature(ApiKey, ApplicationId, SessionId, ApartmentId, Expires, Salt);

            return signature == authSignature;
        }

        public bool HasMatchingSigature()
        {
            var generatedSignature = GenerateSignature(ApiKey, ApplicationId, SessionId, ApartmentId, Expires, Salt);

            return Signature == generatedSignature;
        }

        public string GenerateSignature()
        {
            return GenerateSignature(ApiKey, ApplicationId, SessionId, ApartmentId, Expires, Salt);
        }

        /// <summary>
        /// The message is "appId:scopeId:userId:expires:salt" in UTF-8, e.g. "a:s:u:10:x"; the
        /// 32-byte digest becomes 64 lowercase hex characters once BitConverter's dashes are
        /// stripped.
        /// </summary>
        public static string GenerateSignature(string apiKey, string appId, string scopeId, string userId, string expires, string salt)
        {
            using (var hmac = new HMACSHA256(HexStringToByteArray(apiKey)))
            {
                var hash = hmac.ComputeHash(Encoding.UTF8.GetBytes($"{appId}:{scopeId}:{userId}:{expires}:{salt}"));
                return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
            }
        }

        /// <summary>
        /// Reads two hex digits per byte. An odd length throws when the last Substring runs past
        /// the end, a non-hex pair throws FormatException, and a null key throws on Length.
        /// </summary>
        private static byte[] HexStringToByteArray(string hex)
        {
            var len = hex.Length;
            var bytes = new byte[len / 2];
            for (var i = 0; i < len; i += 2)
            {
                bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            }
            return bytes;
        }
    }

}
