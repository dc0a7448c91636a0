/*
 * One recording file, described by name, RecordingFileType, size in bytes and creation time.
 */
using System;
using NORRIRA.iRTC.Core.Enum;

namespace NORRIRA.iRTC.Core.Models
{
    public class RecordingFile
    {
        public string Name { get; set; }
        public RecordingFileType Type { get; set; }
        public long SizeBytes { get; set; }
        public DateTime Created { get; set; }
    }
}
