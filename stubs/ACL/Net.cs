// Stand-in for the ACL library (ACL.Net), which can't be had here: a small HTTP listener with only the members that Server calls.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using ACL.Sys;

namespace ACL.Net {
	public class IPAddressAndPort {
		public readonly IPAddress Address;
		public readonly int Port;

		public IPAddressAndPort(string hostAndPort) {
			var i = hostAndPort.LastIndexOf(':');
			var host = hostAndPort.Substring(0, i);
			Address = (host == "*") ? IPAddress.Any : IPAddress.Parse(host);
			Port = int.Parse(hostAndPort.Substring(i + 1));
		}

		public override string ToString() => $"{Address}:{Port}";
	}

	public class ProtocolSocket {
		readonly TcpListener Listener;
		readonly Func<ProtocolRequest, IProtocolResponse> Callback;

		public ProtocolSocket(IPAddressAndPort at, Func<ProtocolRequest, IProtocolResponse> callback) {
			Callback = callback;
			Listener = new TcpListener(at.Address, at.Port);
			Listener.Start();
			Tools.StartBackgroundThread(nameof(ProtocolSocket), () => {
				for (; ; ) {
					var client = Listener.AcceptTcpClient();
					Tools.StartBackgroundThread(nameof(Serve), () => Serve(client));
				}
			});
		}

		void Serve(TcpClient client) {
			try {
				using (client) {
					var stream = client.GetStream();
					var request = new HttpRequest();
					var buffer = new byte[8192];
					IProtocolResponse response = null;
					for (int n; (response == null) && ((n = stream.Read(buffer, 0, buffer.Length)) > 0);) {
						request.Received.Append(Encoding.Latin1.GetString(buffer, 0, n));
						response = Callback(request);
					}
					response?.WriteTo(stream);
				}
			} catch (Exception xc) {
				Trace.WriteLine("protocol socket connection error: " + xc.Message);
			}
		}
	}

	public class ProtocolRequest {
		public readonly StringBuilder Received = new StringBuilder();
	}

	public class HttpRequest : ProtocolRequest {
		public bool Ready => Received.ToString().Contains("\r\n\r\n");

		Dictionary<string, string> Parameters {
			get {
				var result = new Dictionary<string, string>();
				var target = Received.ToString().Split(' ', 3)[1];
				var query = target.IndexOf('?');
				if (query < 0) return result;
				foreach (var pair in target.Substring(query + 1).Split('&', StringSplitOptions.RemoveEmptyEntries)) {
					var p = pair.Split('=', 2);
					result[WebUtility.UrlDecode(p[0])] = (p.Length > 1) ? WebUtility.UrlDecode(p[1]) : "";
				}
				return result;
			}
		}

		public string this[string name] => Parameters.TryGetValue(name, out var value) ? value : null;
	}

	public enum HttpCompressionModes { None }

	public interface IProtocolResponse {
		void WriteTo(Stream stream);
	}

	public class HttpResponse : IProtocolResponse {
		public string Status = "HTTP/1.1 200 OK\r\n";
		public string ContentType = "text/plain";
		readonly string Body;

		public HttpResponse(string body = "", HttpCompressionModes mode = HttpCompressionModes.None) {
			Body = body;
		}

		public void WriteTo(Stream stream) {
			var body = Encoding.UTF8.GetBytes(Body);
			stream.Write(Encoding.ASCII.GetBytes($"{Status}Content-Type: {ContentType}\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n"));
			stream.Write(body);
		}
	}
}
