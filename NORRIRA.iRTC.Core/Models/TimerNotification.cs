/*
 * Call timer values: seconds left, call duration, an optional percentage remaining and a
 * description. These are the same four fields as TimerNotificationArgs, without its channels, call
 * id, OnSuccess and OnFailure.
 */
namespace NORRIRA.iRTC.Core.Models
{
    public class TimerNotification
    {
        public int TimeLeftInSeconds { get; set; }
        public int CallDurationTimeInSeconds { get; set; }
        public double? PercentageTimeRemaining { get; set; }
        public string Description { get; set; }

        public TimerNotification()
        {
        }
    }
}
