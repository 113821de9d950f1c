/*
 * A read-only view of the server address, the request URLs, the token, the platform and the unlock
 * code, plus an event tied to unlock code changes. The controller form adds setters for four of
 * these values, while the two list URLs and the request type stay read-only.
 */
namespace belmevel.Internal
{
    public delegate void IServerAuthDelegate(IServerAuth auth);

    public interface IServerAuth
    {
        event IServerAuthDelegate UnlockCodeChangedEvent;

        string ServerURL
            { get; }
        string PageListRequestURL
            { get; }
        string ChannelListURL
            { get; }
        string ChannelListRequestType
            { get; }
        string ApiToken
            { get; }
        string Platform
            { get; }
        string UnlockCode
            { get; }
    }

    public interface IServerAuthController : IServerAuth
    {
        new string ServerURL
            { get; set; }
        new string ApiToken
            { get; set; }
        new string Platform
            { get; set; }
        new string UnlockCode
            { get; set; }
    }
}
