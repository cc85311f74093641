using System.Threading;

namespace DalleRex.GapFill
{
    /// <summary>
    /// The work item of one fill: the entry to fill and the event that is set when it is done.
    /// </summary>
    public class GapFillCallback
    {
        public GapFillCallback(AutoGapSettings settings, ManualResetEvent doneEvent)
        {
            Settings = settings;
            DoneEvent = doneEvent;
        }

        public AutoGapSettings Settings { get; private set; }
        public ManualResetEvent DoneEvent { get; private set; }
    }
}
