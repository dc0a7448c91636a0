/*
 * Outcome of a publish: a success flag, an ErrorCode, a description, any exception and a metadata
 * string.
 */
using System;
using NORRIRA.iRTC.Core.Enum;

namespace NORRIRA.iRTC.Core.Models
{
    public class PublishResult
    {
        public bool Result { get; set; }
        public ErrorCode ErrorCode { get; set; }
        public string Description { get; set; }
        public Exception Exception { get; set; }
        public string MetaData { get; set; }
    }
}
