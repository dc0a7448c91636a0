/*
 * Pair of a message name and body; both setters are private, so the values are fixed once the
 * constructor has run.
 */
namespace NORRIRA.iRTC.Core.Models.Payloads
{
    public class MessageReceivedArgs
    {
        public string Name { get; private set; }

        public string Message { get; private set; }

        public MessageReceivedArgs(string name, string message)
        {
            Name = name;
            Message = message;
        }
    }

}
