// Stand-in for DalleRex.CommonData, the host's data objects: the object tree of the database
// (network > region > division > office > site > logging function) and the gap fill request.
using System;
using System.Collections.Generic;

namespace DalleRex.CommonData
{
    public enum ObjectType
    {
        eNetwork,
        eRegion,
        eDivision,
        eOffice,
        Logger,
        LoggingFunction,
        ActionTrap,
        CorrosionCoupon,
    }

    public class BasePWObject
    {
        public string Name { get; set; }
        public ObjectType DataObjectType { get; set; }
    }

    /// <summary>An object of the database; a site (Logger) holds the phone number and family.</summary>
    public class PWObject : BasePWObject
    {
        public PWObject()
        {
            Children = new List<PWObject>();
        }

        public PWObject Parent { get; set; }
        public List<PWObject> Children { get; private set; }
        public string PhoneNumber { get; set; }
        public string LoggerFamily { get; set; }

        public bool IsSite()
        {
            return DataObjectType == ObjectType.Logger;
        }

        public bool IsLoggingFunction()
        {
            return DataObjectType == ObjectType.LoggingFunction;
        }
    }

    public delegate bool GapsEventHandler(object sender, GapsEventArgs e);

    /// <summary>The days on which a site's readings are to be requested again.</summary>
    public class GapsEventArgs : EventArgs
    {
        public bool allMessagesSent;

        public GapsEventArgs(PWObject site, List<DateTime> gaps)
        {
            Site = site;
            Gaps = gaps;
        }

        public PWObject Site { get; private set; }
        public List<DateTime> Gaps { get; private set; }
    }
}
