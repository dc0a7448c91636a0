/*
 * Initialization input: the authorization parameters, OnSuccess typed over OutgoingCallResponse
 * and OnFailure typed over FailureArgs.
 */
using FM;

namespace NORRIRA.iRTC.Core.Models.Payloads
{
    public class InitializeArgs
    {
        public AuthorizationParams AuthorizationParams { get; set; }
        public SingleAction<OutgoingCallResponse> OnSuccess { get; set; }
        public SingleAction<FailureArgs> OnFailure { get; set; }
    }

}
