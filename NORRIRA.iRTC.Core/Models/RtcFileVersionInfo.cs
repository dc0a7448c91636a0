using System;

namespace NORRIRA.iRTC.Core.Models
{
    /// <summary>
    /// Immutable version details for one module file; every property is get-only and set only in
    /// the constructor.
    /// </summary>
    public class RtcFileVersionInfo
    {
        /// <summary>Module type</summary>
        public RtcModuleType ModuleType { get; }

        /// <summary>File name without path</summary>
        public string FileName { get; }

        /// <summary>Full file name with path</summary>
        public string FullFileName { get; }

        /// <summary>Directory name</summary>
        public string Path { get; }

        /// <summary>Company name</summary>
        public string CompanyName { get;  }

        /// <summary>File version description</summary>
        public string Description { get; }

        /// <summary>File version string</summary>
        public string Version { get; }

        /// <summary>Internal file name without path</summary>
        public string InternalName { get; }

        /// <summary>Copyright info</summary>
        public string Copyright { get; }

        /// <summary>Trademark</summary>
        public string TradeMark { get; }

        /// <summary>Original file name</summary>
        public string OriginalFilename { get; }

        /// <summary>Product name</summary>
        public string ProductName { get; }

        /// <summary>Product comments</summary>
        public string Comments { get; }

        /// <summary>Language info</summary>
        public string Language { get; }

        /// <param name="moduleType">Module type</param>
        /// <param name="fullFileName">File name with path</param>
        /// <param name="companyName">Company name</param>
        /// <param name="description">File version description</param>
        /// <param name="version">Version string</param>
        /// <param name="internalName">File internal name</param>
        /// <param name="copyright">Copyright info</param>
        /// <param name="trademark">Trademark</param>
        /// <param name="originalFilename">Original file name</param>
        /// <param name="productName">Product name</param>
        /// <param name="comments">Comments</param>
        /// <param name="language">Language</param>
        public RtcFileVersionInfo(
            RtcModuleType moduleType,
            string fullFileName,
            string companyName,
            string description,
            string version,
            string internalName,
            string copyright,
            string trademark,
            string originalFilename,
            string productName,
            string comments,
            string language)
        {
            ModuleType = moduleType;

            // System.IO is spelled out because the Path property shadows the Path class inside
            // this type. "C:\app\rtc.dll" gives FileName "rtc.dll" and Path "C:\app".
            FileName = System.IO.Path.GetFileName(fullFileName);
            FullFileName = fullFileName;
            // A root such as "C:\" gives a null Path, and a bare "rtc.dll" gives an empty one. A
            // null fullFileName leaves all three name fields null.
            Path = System.IO.Path.GetDirectoryName(fullFileName);

            CompanyName = companyName;
            Description = description;
            Version = version;
            InternalName = internalName;
            Copyright = copyright;
            TradeMark = trademark;
            OriginalFilename = originalFilename;
            ProductName = productName;
            Comments = comments;
            Language = language;
        }
    }
}
