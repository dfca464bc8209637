/*
 * A serializable Response packet that sets only the inherited Id, through its int constructor; the
 * parameterless constructor leaves Id unset.
 */
namespace SoldeNex.Net.Core.Packets
{
    [System.Serializable]
    public sealed class MultiResponseInProgress : Response
    {
        public MultiResponseInProgress()
        {
        }

        public MultiResponseInProgress(int id)
        {
            Id = id;
        }
    }
}
