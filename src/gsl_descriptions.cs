/*
 * Loads a table of function descriptions from a JSON resource embedded in this assembly. The file
 * is chosen by the host's three-letter language code, falling back to the ENG file and then to an
 * empty table. get looks up a key; if the key is absent, it returns the table's no_description
 * entry, or an empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Collections;
using TinyJson;
using SMath.Manager;

public class gsl_descriptions
{
	/// <summary>
	/// Filled once, by the static initializer, when the class is first used.
	/// </summary>
	private static Dictionary<string, string> items = _initializer();
	private static string _no_description = null;
	
	private static Dictionary<string, string> _initializer()
	{
		SessionOptions options = null;
		new AppSettings();
		AppSettings.Load(ref options);
		Assembly assembly = Assembly.GetExecutingAssembly();
		IList resource_names = assembly.GetManifestResourceNames();
		// An English setting, for example, gives descriptions.ENG.json.
		string file_name = $"descriptions.{options.Lang3Letter}.json";
		Stream file = null;
		if(resource_names.Contains(file_name))
		{
			file = assembly.GetManifestResourceStream(file_name);
		} else
		{
			file_name = "descriptions.ENG.json";
			if(resource_names.Contains(file_name))
			{
				file = assembly.GetManifestResourceStream(file_name);
			}
		}
		if(file == null)
		{
			return new Dictionary<string, string>();
		} else
		{
			using(StreamReader reader = new StreamReader(file))
			{
				return reader.ReadToEnd().FromJson<Dictionary<string, string>>();
			}
		}
	}
	public static string get(string key)
	{
		// Cached on the first call. Once set, even to an empty string, it is never looked up
		// again, since only null triggers the lookup.
		if(_no_description == null)
		{
			_no_description = items.ContainsKey("no_description") ? items["no_description"] : "";
		}
		return items.Count > 0 && items.ContainsKey(key) ? items[key] : _no_description;
	}
}
