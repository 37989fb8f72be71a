// Stand-in for the plist helper: reads a plist's top dictionary as strings and writes an XML plist,
// through plist-cil.
using System.Collections;
using System.IO;
using Claunia.PropertyList;

namespace Plist
{
	public static class PListManager
	{
		public static void ParsePListFile(string path, ref Hashtable plist)
		{
			NSDictionary root = (NSDictionary)PropertyListParser.Parse(path);
			foreach (string key in root.Keys)
			{
				plist[key] = root[key].ToString();
			}
		}

		// Makes the file's folder first, as macOS always has it.
		public static void SavePlistToFile(string path, Hashtable plist)
		{
			NSDictionary root = new NSDictionary();
			foreach (DictionaryEntry entry in plist)
			{
				root.Add((string)entry.Key, new NSString((string)entry.Value));
			}
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			PropertyListParser.SaveAsXml(root, new FileInfo(path));
		}
	}
}
