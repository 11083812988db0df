/*
 * Exposes Manager's list over HTTP. Listen starts background polling and a socket whose callback
 * answers each request with a status report, a refusal or the JSON list.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using ACL.Net;

namespace VShortCut.Connector {
	public class Server {
		public static string DefaultListenAddr = "*:2813";
		public static bool VersionRequired = true;

		public static void Listen(string listen = null) {		
			Manager.PollInBackground();
			var listenAt = new IPAddressAndPort(listen ?? DefaultListenAddr);
			Trace.WriteLine($"listen on {listenAt} for http connector calls");
			new ProtocolSocket(listenAt, RequestCallback);
		}

		static IProtocolResponse RequestCallback(ProtocolRequest req) {
			var h = (HttpRequest)req;
			// No response while the request is not Ready.
			if (!h.Ready) return null;
			try {
				var st = h["status"];
				// A status parameter yields the last error and its time, always with a 500 status.
				if (st != null) {
					const string fmt = "yyyy-MM-dd HH:mm:ss";
					return new HttpResponse("Last error (" + Manager.ErrorTime.ToString(fmt) + "): " + Manager.LastError, HttpCompressionModes.None) {
						Status = "HTTP/1.1 500 Internal Server Error\r\n"
					};
				}
				var version = h[Client.VersionArgName];
				if (version == null) {
					return new HttpResponse("unauthorized/invalid call", HttpCompressionModes.None);
				}
				// An unparsable version skips the wait and returns the current list at once; a
				// parsed one long-polls.
				if (DateTime.TryParseExact(version, Client.TimeStampFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime waitFrom)) {
					Manager.WaitForUpdate(waitFrom);
				}
				return new HttpResponse(Manager.GetJsonForList(), HttpCompressionModes.None) { ContentType = "application/json" };
			} catch (Exception xc) {
				Trace.WriteLine("error handling request: " + xc.Message);
				// Failures yield an empty 500 response.
				return new HttpResponse {
					Status = "HTTP/1.1 500 Internal Server Error\r\n"
				};
			}
		}
	}
}
