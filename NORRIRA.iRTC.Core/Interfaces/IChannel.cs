namespace NORRIRA.iRTC.Core.Interfaces
{
    public interface IChannel
    {
        string Id { get; set; }
        string Name { get; set; }
        string Prefix { get; set; }
        /// <summary>
        /// Returns the channel's path, built from its members.
        /// </summary>
        string ChannelPath();
    }
}
