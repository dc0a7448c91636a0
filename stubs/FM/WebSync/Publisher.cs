// Stand-in for the FM.WebSync publisher: publishes synchronously to the signalling server whose
// host and port the URL gives.
using System;

namespace FM.WebSync
{
    public class Publisher
    {
        private const int RequestTimeout = 15000;
        private readonly string _requestUrl;

        public Publisher(string requestUrl)
        {
            _requestUrl = requestUrl;
        }

        /// <summary>
        /// Returns the same publication with Successful and Error set from the server's answer.
        /// </summary>
        public Publication Publish(Publication publication)
        {
            try
            {
                using (var wire = Wire.Open(_requestUrl, RequestTimeout))
                {
                    wire.Send(new Message
                    {
                        Op = "publish",
                        Channel = publication.Channel,
                        MetaJson = publication.MetaJson,
                        DataJson = publication.DataJson
                    });
                    var reply = wire.Receive() ?? throw new Exception("The server closed the link");
                    publication.Successful = reply.Successful;
                    publication.Error = reply.Error;
                }
            }
            catch (Exception e)
            {
                publication.Successful = false;
                publication.Error = e.Message;
            }
            return publication;
        }
    }
}
