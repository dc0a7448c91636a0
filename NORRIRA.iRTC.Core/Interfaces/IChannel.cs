namespace NORRIRA.iRTC.Core.Interfaces
{
    public interface IChannel
    {
        string Id { get; set; }
        string Name { get; set; }
        string Prefix { get; set; }
        /// <summary>
        /// Returns a path string, presumably built from the channel's members.
        /// </summary>
        string ChannelPath();
    }
}
