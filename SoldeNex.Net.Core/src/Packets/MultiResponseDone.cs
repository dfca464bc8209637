/*
 * A serializable Response packet whose only value is the inherited Id, set by the int constructor.
 */
namespace SoldeNex.Net.Core.Packets
{
    [System.Serializable]
    public sealed class MultiResponseDone : Response
    {
        public MultiResponseDone()
        {
        }

        public MultiResponseDone(int id)
        {
            Id = id;
        }
    }
}
