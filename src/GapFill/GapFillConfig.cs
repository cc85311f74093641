using System;
using System.Collections.Generic;

namespace DalleRex.GapFill
{
    /// <summary>
    /// What the core keeps of one site: the number of gap fill messages sent per day.
    /// </summary>
    public class GapFillConfig
    {
        public GapFillConfig()
        {
            GapStatistics = new SortedDictionary<DateTime, int>();
        }

        public SortedDictionary<DateTime, int> GapStatistics { get; private set; }
    }
}
