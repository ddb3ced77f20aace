/*
 * A module's reference to a component by name, resolved to the full Component through the owning
 * module's index.
 */
using System.Xml.Serialization;

namespace ZalroLin.Model
{
    public class ComponentItem
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Download { get; set; }

        [XmlIgnore]
        public Module ParentModule;

        public ComponentItem()
        {
        }
        
        public ComponentItem(string name) : this()
        {
            Name = name;
        }
        /// <summary>
        /// Works only after RefreshStructure has set ParentModule and its ParentApplication. It
        /// throws KeyNotFoundException when the name is not among the index's components.
        /// </summary>
        internal Component Component()
        {
            return ParentModule.ParentApplication.ComponentsDictionary[Name];
        }
    }
}
