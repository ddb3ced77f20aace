/*
 * Root of the index: a build date plus lists of modules and components that round-trip through
 * XML, and two name-keyed dictionaries built from those lists. RefreshStructure links every
 * component and module back to this index and every component item to its module. It also logs
 * each component item whose name has no matching component. The dictionaries stay empty until
 * RefreshStructure runs.
 */
using System.Xml.Serialization;
using System.Collections.Generic;
using System;
using NLog;

namespace ZalroLin.Model
{
    public class Index
    {
        [XmlAttribute]
		public DateTime BuildDate;
		public List<Module> Modules { get; set; }
		public List<Component> Components { get; set; }
		[XmlIgnore]
        public Dictionary<String, Component> ComponentsDictionary { get; set; }
		[XmlIgnore]
        public Dictionary<String, Module> ModulesDictionary { get; set; }
		[XmlIgnore]
        public bool IsVerified { get; set; }
        private Logger logger = LogManager.GetCurrentClassLogger();
        public Index()
        {
            Modules = new List<Module>();
			Components = new List<Component>();
			ComponentsDictionary = new Dictionary<String,Component>();
			ModulesDictionary = new Dictionary<string, Module>();
        }

        /// <summary>
        /// Clearing first lets the method run again without duplicate-key failures from the
        /// previous run. Duplicate or null names inside the lists still make Add throw.
        /// </summary>
        public void RefreshStructure()
        {
            ComponentsDictionary.Clear();
			ModulesDictionary.Clear();
			
			foreach (Component c in Components)
            {
                c.ParentApplication = this;
				// Components are registered before modules are walked, so the lookup below sees
				// all of them.
				ComponentsDictionary.Add(c.Name, c);
            }

            foreach (Module module in Modules)
            {
                module.ParentApplication = this;
                ModulesDictionary.Add(module.Name, module);
                
                foreach (ComponentItem i in module.UsedComponents)
                {
                    i.ParentModule = module;
                    // A missing component is logged and sets IsVerified to false, and the loop
                    // continues, so every unresolved reference is reported.
                    if (!ComponentsDictionary.ContainsKey(i.Name) || ComponentsDictionary[i.Name] == null)
                    {
                        logger.Error("Impossibile trovare il Componente {0}", i.Name);
                        IsVerified = false;
                    }
                }
            }
        }
    }
}
