// Stand-in for DalleRex.DataBaseLibrary, the host's database: it loads the object tree and the
// days with stored readings of each logging function from a small XML file (format in README),
// and raises the build, rename and remove events when the host builds, renames or removes.
using System;
using System.Collections.Generic;
using System.Xml;
using DalleRex.CommonData;

namespace DalleRex.DataBaseLibrary
{
    public delegate void BuildDatabaseFinishEventHandler(object sender, DataBaseBuildEventArgs e);
    public delegate void RenamePWObjectEventHandler(object sender, RenamePWObjectEventArgs e);
    public delegate void RemovePWObjectEventHandler(object sender, PWObjectEventArgs e);

    public class PWObjectEventArgs : EventArgs
    {
        public PWObjectEventArgs(PWObject obj)
        {
            PWObject = obj;
        }

        public PWObject PWObject { get; private set; }
    }

    public class DataBaseBuildEventArgs : PWObjectEventArgs
    {
        public DataBaseBuildEventArgs(PWObject root) : base(root) { }
    }

    public class RenamePWObjectEventArgs : PWObjectEventArgs
    {
        public RenamePWObjectEventArgs(PWObject obj) : base(obj) { }
    }

    public class DataBase
    {
        private readonly Dictionary<PWObject, HashSet<DateTime>> m_Readings = new Dictionary<PWObject, HashSet<DateTime>>();

        public event BuildDatabaseFinishEventHandler OnBuildDatabaseFinishEventHandler;
        public event RenamePWObjectEventHandler OnRenamePWObjectEventHandler;
        public event RemovePWObjectEventHandler OnRemovePWObjectEventHandler;

        /// <summary>Loads the database file; readings="1-3 5" lists the days before today with readings.</summary>
        public DataBase(string location)
        {
            DataBaseLocation = location;
            XmlDocument document = new XmlDocument();
            document.Load(location);
            RootPWObject = Load((XmlElement)document.DocumentElement.SelectSingleNode("*"), null);
        }

        public string DataBaseLocation { get; private set; }
        public PWObject RootPWObject { get; private set; }

        private PWObject Load(XmlElement element, PWObject parent)
        {
            PWObject obj = new PWObject
            {
                Name = element.GetAttribute("name"),
                DataObjectType = (ObjectType)Enum.Parse(typeof(ObjectType), element.Name),
                PhoneNumber = element.GetAttribute("phone"),
                LoggerFamily = element.GetAttribute("family"),
                Parent = parent,
            };
            HashSet<DateTime> days = new HashSet<DateTime>();
            foreach (string range in element.GetAttribute("readings").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] bounds = range.Split('-');
                for (int day = int.Parse(bounds[0]); day <= int.Parse(bounds[bounds.Length - 1]); day++)
                    days.Add(DateTime.Today.AddDays(-day));
            }
            m_Readings[obj] = days;
            foreach (XmlElement child in element.SelectNodes("*"))
                obj.Children.Add(Load(child, obj));
            return obj;
        }

        /// <summary>The days on which the logging function has stored readings.</summary>
        public ICollection<DateTime> GetReadingDays(PWObject loggingFunction)
        {
            return m_Readings[loggingFunction];
        }

        /// <summary>The first object of that name and type below parent (or anywhere).</summary>
        public PWObject FindObject(string name, ObjectType type, PWObject parent, bool ignoreCase)
        {
            foreach (PWObject child in parent == null ? new List<PWObject> { RootPWObject } : parent.Children)
            {
                if (child.DataObjectType == type && string.Equals(child.Name, name, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal))
                    return child;
                PWObject found = FindObject(name, type, child, ignoreCase);
                if (found != null)
                    return found;
            }
            return null;
        }

        public void Build()
        {
            if (OnBuildDatabaseFinishEventHandler != null)
                OnBuildDatabaseFinishEventHandler(this, new DataBaseBuildEventArgs(RootPWObject));
        }

        public void Rename(PWObject obj, string name)
        {
            obj.Name = name;
            if (OnRenamePWObjectEventHandler != null)
                OnRenamePWObjectEventHandler(this, new RenamePWObjectEventArgs(obj));
        }

        public void Remove(PWObject obj)
        {
            obj.Parent.Children.Remove(obj);
            if (OnRemovePWObjectEventHandler != null)
                OnRemovePWObjectEventHandler(this, new PWObjectEventArgs(obj));
        }
    }
}
