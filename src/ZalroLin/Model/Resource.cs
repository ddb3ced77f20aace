/*
 * Describes one file inside a component: destination, source, destination root, overwrite mode and
 * checksum, all stored as XML attributes. The constants list the values Mode is meant to take and
 * a placeholder that index strings may contain. Nothing in this type checks Mode or substitutes
 * the placeholder. FileToUse is set at run time and is excluded from the XML.
 */
using System.Xml.Serialization;
using ZalroLin.Utils;

namespace ZalroLin.Model
{
    public class Resource
    {
    	//Tipi di valori ammessi per mode
    	public const string MODE_NEVER = "neveroverwrite";
    	public const string MODE_NEWERVERSION = "newerversion";
    	public const string MODE_NEWERDATE = "newerdate";
    	//Stringhe di template utilizzabli nell'index.
    	public const string BOOKMARK_PATH2 = "{PATH2}";
    	
        [XmlAttribute]
		public string Dest { get; set; }
        
        [XmlAttribute]
        public string Source { get; set; }
        
        [XmlAttribute]
        public string DestRoot { get; set; }
        
		[XmlAttribute]
		public string Mode { get; set; }

        [XmlAttribute]
        public string MD5 { get; set; }
		
		[XmlIgnore]
		public string FileToUse { get; set; }
        public Resource()
        {
        }

        /// <summary>
        /// Sets only Dest; the two-argument form also sets Source.
        /// </summary>
        public Resource(string path)
            : this()
        {
            Dest = path;
        }

        public Resource(string path, string source)
            : this()
        {
            Dest = path;
            Source = source;
        }

    }
}
