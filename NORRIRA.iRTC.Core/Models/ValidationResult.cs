/*
 * Validation outcome: a pass or fail flag with a description.
 */
namespace NORRIRA.iRTC.Core.Models
{
    public class ValidationResult
    {
        public bool Result { get; set;}
        public string Description { get; set; }
    }
}
