/*
 * A named group of component references, optionally flagged ForceIndex, that belongs to one index.
 * As with Component, equality and hash code depend only on Name, with null names comparing equal
 * and hashing to 0.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ZalroLin.Model
{
    public class Module 
    {
        [XmlAttribute]
        public string Name { get; set; }
        
        [XmlAttribute]
        public bool ForceIndex { get; set; }

        /// <summary>
        /// Entries hold only names, which ComponentItem.Component resolves against the index after
        /// RefreshStructure has run.
        /// </summary>
        public List<ComponentItem> UsedComponents { get; set; }

        [XmlIgnore]
        public Index ParentApplication;

        public Module()
        {
            UsedComponents = new List<ComponentItem>();
        }

        public Module(string name)
            : this()
        {
            Name = name;
        }

        public override int GetHashCode()
        {
            if (Name == null) return 0;
            return Name.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            // Requires the exact same runtime type, so a subclass never compares equal to a plain
            // Module.
            if (this.GetType() != obj.GetType()) return false;

            Module other = (Module)obj;
            if (!object.Equals(Name, other.Name)) return false;
            return true;
        } 
    }
}
