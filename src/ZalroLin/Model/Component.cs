/*
 * Describes one downloadable component by name, checksum and download location, together with the
 * resources it contains. Equality and hashing use Name alone, so two instances with the same name
 * count as one component in sets and dictionaries. The XmlIgnore members hold the owning index and
 * paths that are set at run time and are not part of the XML.
 */
using System.Xml.Serialization;
using System.Collections.Generic;

namespace ZalroLin.Model
{
    public class Component
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string MD5 { get; set; }

        [XmlAttribute]
        public string Download { get; set; }

        public List<Resource> Resources { get; set; }

        /// <summary>
        /// Set by Index.RefreshStructure and null until that runs.
        /// </summary>
        [XmlIgnore]
        public Index ParentApplication;

        /*Fields valorizzati esclusivamente dalle configurazioni*/
        [XmlIgnore]
        public string PathServer { get; set; }

        [XmlIgnore]
        public string PathDeploy { get; set; }

        [XmlIgnore]
        public string PathClient { get; set; }
      public Component()
        {
            Resources = new List<Resource>();
        }

        public Component(string name)
            : this()
        {
            Name = name;
        }

        public ComponentItem CreateComponentItem()
        {
            return new ComponentItem(Name);   
        }

        public override int GetHashCode()
        {
            // A null Name hashes to 0, which matches Equals treating two null names as equal.
            if (Name == null) return 0;
            return Name.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            // Requires the exact same runtime type, so a subclass instance never equals a plain
            // Component with the same name.
            if (this.GetType() != obj.GetType()) return false;

            Component other = (Component)obj;
            if (!object.Equals(Name, other.Name)) return false;
            return true;
        }
    }
}
