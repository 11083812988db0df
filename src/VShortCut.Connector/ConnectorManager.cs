/*
 * Keeps the shared person list that the server hands out, refreshed from the active IConnector.
 * Run picks the connector, starts Server listening or Client connecting, then blocks. Poll, looped
 * by PollInBackground, swaps _List only when ArraysDiffer sees a change. It then stamps
 * LastUpdateDate and pulses LockObject, which wakes request threads parked in WaitForUpdate.
 */
using System;
using System.Threading;
using ACL.Net;
using ACL.Sys;
using System.Diagnostics;
using ConsoleTraceListener = System.Diagnostics.ConsoleTraceListener;
using System.Linq;
using System.Collections.Generic;

namespace VShortCut.Connector {
	public class Manager {
		static IConnector _Instance;
		public static IConnector Instance {
			get {
				return _Instance;
			}
			set {
				_Instance = value;
			}
		}

		public const int DefaultConnectorPort = 2812;
		public static string LastError {
			get => _LastError;
			set {
				// Every error message is stamped with the UTC time, which the server's status page
				// shows.
				_LastError = value;
				_ErrorTime = DateTime.UtcNow;
			}
		}
		public static DateTime ErrorTime => _ErrorTime;

		static bool Polling = false;
		static string _LastError = "";
		static DateTime _ErrorTime = DateTime.Now;
		static int DaysInThePast = 0;
		public static TimeSpan RefreshTimeout = TimeSpan.FromSeconds(60);
		public static bool DisableWaitForUpdate = false;
		public static int ConnectorPort = DefaultConnectorPort;

		public static void PollInBackground() {
			lock (LockObject) {
				// Checked under the lock so that repeated Listen calls start only one polling
				// thread.
				if (Polling) return;
				Polling = true;
				Tools.StartBackgroundThread(nameof(PollInBackground), () => {
					Trace.WriteLine($"start polling for {DaysInThePast} days with timeout {RefreshTimeout}");
					for (; ; ) {
						try {
							Poll();
							Thread.Sleep(RefreshTimeout);
						} catch (Exception xc) {
							LastError = "poll in background exception: " + xc.Message;
							Trace.WriteLine(LastError);
							Thread.Sleep(60000);
						}
					}
				});
			}
		}

		public static void Run(string[] args, IConnector connector) {
			Trace.Listeners.Add(new ConsoleTraceListener());
			var arguments = new AppArguments(args);
			var file = arguments["file"];
			// A file argument overrides the connector passed in, so persons are served from a JSON
			// file instead.
			if (file != null) connector = new FileConnector(file);
			connector.Init(arg => arguments[arg]);
			Instance = connector;
			var hasWaitOptions = false;
			if (arguments["DisableWaitForUpdate"] != null) {
				DisableWaitForUpdate = true;
				Debug.WriteLine("DisableWaitForUpdate");
			}
			var listen = arguments["listen"];
			// With no arguments at all the manager still listens; a blank listen value means
			// Server's default address.
			if ((listen != null) || arguments.IsEmpty) {
				VShortCut.Connector.Server.Listen(String.IsNullOrWhiteSpace(listen) ? null : listen);
				hasWaitOptions = true;
			};
			var connectTo = arguments["connect"];
			if (connectTo != null) {
				VShortCut.Connector.Client.Connect(connectTo);
				hasWaitOptions = true;
			}
			var runAsService = arguments["runAsService"];
			if ( runAsService != null) {
				Trace.WriteLine("running as service");
				// Blocks this thread forever so the process keeps running the listener and polling
				// threads.
				Thread.Sleep(Timeout.Infinite);
			} else if (hasWaitOptions) {
				Trace.WriteLine("press enter to exit");
				Console.ReadLine();			
			}
			Trace.WriteLine("connector manager exit");
		}

		public static void WaitForUpdate(DateTime date = default) {
			if (DisableWaitForUpdate) return;
			// A caller whose version is older than the last list change lacks newer data, so it
			// returns at once. Otherwise it waits, releasing the lock, until Poll pulses or
			// RefreshTimeout passes.
			if (date < LastUpdateDate) return;
			lock (LockObject) {
				Monitor.Wait(LockObject, RefreshTimeout);
			}
		}

		static readonly object LockObject = new object();
		static DateTime LastUpdateDate = new DateTime(1900, 1, 1);

		static ConnectorPerson[] EmptyList = Array.Empty<ConnectorPerson>();

		public static ConnectorPerson[] _List = EmptyList;
		
		public static string GetJsonForList() => Newtonsoft.Json.JsonConvert.SerializeObject(List, JsonHelper.IgnoreDefaultValuesSettings);

		public static bool Poll() {
			try {
				lock (LockObject) {
					var today = DateTime.Today;
					// With DaysInThePast at 0 the range is just today to today.
					var started = today.AddDays(-DaysInThePast);
					var p = Instance.GetPersonsByDate(started, today);
					if (p != null) {
						if (ArraysDiffer(List, p)) {
							_List = p;
							LastUpdateDate = DateTime.UtcNow;
							Trace.WriteLine($"poll new list count {List.Length}");
							Monitor.PulseAll(LockObject);
							return true;
						}
					}
					Trace.WriteLine("poll no change");
				}
			} catch (Exception xc) {
				LastError = "error getting persons from connector: " + xc.Message;
				Trace.WriteLine(LastError);
				// This sleep runs after the lock has been released, so waiting requests are not
				// held up by the back-off.
				Thread.Sleep(RefreshTimeout);
			}
			return false;
		}

		private static void PollConnectorInLoop() {

		}

		public static bool ArraysDiffer<T>(T[] a, T[] b) {
			try {
				// Two nulls count as equal, one null as different.
				if ((a == null) || (b == null)) return a != b;
				if (a.Length != b.Length) return true;
				// Membership uses T's Equals and GetHashCode, so order is ignored: {x,y} versus
				// {y,x} reports no difference.
				var A = new HashSet<T>(a);
				var aSubOfB = b.All(A.Contains);
				return !aSubOfB;
			} catch (Exception xc) {
				LastError = $"error in arraysdiffer: {xc}";
				Trace.WriteLine(LastError);
			}
			// Any exception is treated as a change.
			return true;
		}

		public static ConnectorPerson[] List { 
			get => _List;
			set {
				// Assigning null stores the empty array.
				if (ArraysDiffer(_List, value)) _List = value ?? EmptyList;
			}
		}
	}
}
