// Stand-in for the ACL library (ACL.Sys), which can't be had here: only the members that VShortCut.Connector calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Newtonsoft.Json;

namespace ACL.Sys {
	public static class Tools {
		public static void StartBackgroundThread(string name, Action action) =>
			new Thread(() => action()) { Name = name, IsBackground = true }.Start();
	}

	public class AppArguments {
		readonly Dictionary<string, string> Values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public AppArguments(string[] args) {
			foreach (var arg in args) {
				var a = arg.TrimStart('-', '/').Split('=', 2);
				Values[a[0]] = (a.Length > 1) ? a[1] : "";
			}
		}

		public bool IsEmpty => Values.Count == 0;
		public string this[string name] => Values.TryGetValue(name, out var value) ? value : null;
	}

	public static class JsonHelper {
		public static readonly JsonSerializerSettings IgnoreDefaultValuesSettings = new JsonSerializerSettings { DefaultValueHandling = DefaultValueHandling.Ignore };

		public static T[] LoadArray<T>(string file) => JsonConvert.DeserializeObject<T[]>(File.ReadAllText(file));
	}
}
