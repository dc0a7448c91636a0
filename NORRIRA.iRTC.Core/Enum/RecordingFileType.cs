/*
 * Recording file formats: Unknown is -1, Mkv is 1 and Mp4 is 2.
 */
using System;

namespace NORRIRA.iRTC.Core.Enum
{
    public enum RecordingFileType
    {
        Unknown = -1,
        Mkv = 1,
        Mp4
    }
}
