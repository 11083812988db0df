/*
 * Fetches the person list from a connector server over HTTP on a background thread. Each request
 * carries the time of the last successful fetch as its version, so the server can hold the request
 * until newer data exists. The list is replaced only when it differs.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Net.Http;
using System.Linq;
using System.Collections.Generic;
using ACL.Sys;
using System.Globalization;

namespace VShortCut.Connector {
    public class Client {
		static readonly ConnectorPerson[] EmptyList = Array.Empty<ConnectorPerson>();
		public static ConnectorPerson[] List = EmptyList;

		public static int Port = 2813;

		/// <summary>
		/// Starts at DateTime.MinValue, so the first request predates any server update and is
		/// answered immediately.
		/// </summary>
		static DateTime VersionTimestamp;
		static readonly HttpClient client = new HttpClient();
		public const string TimeStampFormat = "yyyyMMddHHmmss";
		public const string VersionArgName = "version";
		static string CurrentServerUrl;
		static readonly object StaticLock = new object();
		static TimeSpan RefreshTimeout = TimeSpan.FromSeconds(60);

		public static bool ArraysDiffer<T>(T[] a, T[] b) {
			try {
				if ((a == null) || (b == null)) return a != b;
				if (a.Length != b.Length) return true;
				var A = new HashSet<T>(a);
				var aSubOfB = b.All(A.Contains);
				return !aSubOfB;
			} catch (Exception xc) {
				Trace.WriteLine($"error in arraysdiffer: {xc}");
			}
			return true;
		}

		public static void Poll() {
			lock (StaticLock) {
				if (!HasServerUrl) {
					Debug.WriteLine("no currentserverurl to poll");
					return;
				}
				var versionTS = VersionTimestamp.ToString(TimeStampFormat, CultureInfo.InvariantCulture);
				var url = $"{CurrentServerUrl}?{VersionArgName}={versionTS}";
				try {
					// Blocks while holding StaticLock, possibly for the server's whole wait
					// period.
					var json = client.GetStringAsync(url).Result;
					// Stamped in UTC, matching the server's UTC LastUpdateDate comparison.
					VersionTimestamp = DateTime.UtcNow;
					var p = ConnectorPerson.ListFromJson(json) ?? EmptyList;
					if (ArraysDiffer(List, p)) List = p;
				} catch (Exception xc) {
					Trace.WriteLine($"error polling connector data from {url}: " + xc.Message);
				}
			}
		}

		public static bool HasServerUrl => !String.IsNullOrEmpty(CurrentServerUrl);
		public static void Connect(string serverUrl) {
			// Reconnecting to the same URL does nothing.
			if (CurrentServerUrl == serverUrl) return;
			CurrentServerUrl = serverUrl;
			Trace.WriteLine("contact connector server " + CurrentServerUrl);
			Tools.StartBackgroundThread(nameof(Connect), () => {
				for (; ; ) {
					try {
						// A later Connect to another URL makes this loop exit at its next pass.
						if (CurrentServerUrl != serverUrl) return;
						Poll();
					} catch (Exception xc) {
						Trace.WriteLine("connector client exception: " + xc.Message);
					}
					Thread.Sleep(RefreshTimeout);
				}
			});
		}
	}
}
