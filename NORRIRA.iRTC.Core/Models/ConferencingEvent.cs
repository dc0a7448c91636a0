/*
 * Time-stamped conferencing event with a description and an untyped value.
 */
using System;

namespace NORRIRA.iRTC.Core.Models
{
    public class ConferencingEvent
    {
        public DateTime DateTime { get; set; }
        public string Description { get; set; }
        public object Value { get; set; }
    }
}
