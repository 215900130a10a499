/*
 * Pairs a Uid with a RemoteId; the constructor sets both, and both stay settable.
 */
namespace Talreren.App.Core.Caching
{
    public class UidHash
    {
        public UidHash(string uid, string remoteId)
        {
            Uid = uid;
            RemoteId = remoteId;
        }

        public string Uid { get; set; }

        public string RemoteId { get; set; }
    }
}
