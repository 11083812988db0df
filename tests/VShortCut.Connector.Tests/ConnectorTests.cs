/*
 * xUnit tests drive the static Manager, Server and Client together. UseFile writes persons to a
 * temp JSON file and points Manager.Run at it without a connector. Serve polls once and opens a
 * listener on a loopback port, and the tests then read from it over HTTP or through Client.
 * Manager's state is static and shared, so every test that relies on it first sets the file or
 * arguments it needs. Each HTTP test uses its own port.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xunit;

namespace VShortCut.Connector.Tests {
	public class ConnectorTests {
		static readonly HttpClient Http = new HttpClient();
		static readonly ConnectorPerson[] Persons = {
			new ConnectorPerson { IDPerson = "1", FirstName = "Anna", LastName = "Berg", Load = "3", TandemInstructor = "Tom", HandyCamVideo = true },
			new ConnectorPerson { IDPerson = "2", FirstName = "Ben", LastName = "Cole", Load = "3", VideoFlyer = "Vic", OutsidePhoto = true },
		};

		/// <summary>
		/// Serializes the given persons into a fresh temp file and passes its path as the file
		/// argument, with null where Program passes a FileConnector.
		/// </summary>
		static void UseFile(ConnectorPerson[] persons) {
			var file = Path.GetTempFileName();
			File.WriteAllText(file, JsonConvert.SerializeObject(persons));
			Manager.Run(new[] { "file=" + file }, null);
		}

		/// <summary>
		/// Calls Manager.Poll before Server.Listen, then returns the base URL that tests append
		/// their query strings to.
		/// </summary>
		static string Serve(int port) {
			Manager.Poll();
			Server.Listen("127.0.0.1:" + port);
			return $"http://127.0.0.1:{port}/";
		}

		[Fact]
		public async Task ServesPersonsFile() {
			UseFile(Persons);
			var json = await Http.GetStringAsync(Serve(28131) + "?version=00010101000000");
			Assert.Equal(Persons, ConnectorPerson.ListFromJson(json));
		}

		[Fact]
		public async Task AnswersInvalidCallAndStatus() {
			// RefreshTimeout is shortened only around Run and Serve with the missing file, then
			// set back to 60 s so later tests don't inherit the short value.
			Manager.RefreshTimeout = TimeSpan.FromMilliseconds(10);
			Manager.Run(new[] { "file=missing-persons.json" }, null);
			var url = Serve(28132);
			Manager.RefreshTimeout = TimeSpan.FromSeconds(60);
			// A request without parameters gets this plain-text reply, while ?status answers with
			// 500 and a body naming the missing file.
			Assert.Equal("unauthorized/invalid call", await Http.GetStringAsync(url));
			var status = await Http.GetAsync(url + "?status");
			Assert.Equal(500, (int)status.StatusCode);
			Assert.Contains("missing-persons.json", await status.Content.ReadAsStringAsync());
		}

		[Fact]
		public void ClientFollowsServer() {
			UseFile(Persons);
			Client.Connect(Serve(28133));
			// Waits up to 100 × 100 ms = 10 s for the client's list to match Persons in any order.
			for (var i = 0; (i < 100) && Manager.ArraysDiffer(Client.List, Persons); i++) Thread.Sleep(100);
			Assert.Equal(Persons, Client.List);
		}

		[Fact]
		public void PollTellsWhetherTheListChanged() {
			UseFile(Persons);
			Manager.Poll();
			// Shrinking the file to one person makes the next Poll report a change; a second Poll
			// reads the same list and returns false.
			UseFile(new[] { Persons[0] });
			Assert.True(Manager.Poll());
			Assert.False(Manager.Poll());
		}

		[Fact]
		public void ArraysDifferComparesItemsInAnyOrder() {
			// Has the same IDPerson as Persons[1] but a different Load and no VideoFlyer or
			// OutsidePhoto, so it must count as a difference.
			var changed = new ConnectorPerson { IDPerson = "2", FirstName = "Ben", LastName = "Cole", Load = "4" };
			// A null array differs from a filled one, but two nulls count as equal.
			Assert.True(Manager.ArraysDiffer(null, Persons));
			Assert.False(Manager.ArraysDiffer<ConnectorPerson>(null, null));
			Assert.True(Manager.ArraysDiffer(Persons, new[] { Persons[0] }));
			Assert.False(Manager.ArraysDiffer(Persons, new[] { Persons[1], Persons[0] }));
			Assert.True(Manager.ArraysDiffer(Persons, new[] { Persons[0], changed }));
		}

		[Fact]
		public void WaitForUpdateEndsOnChangeOrAtOnceWhenDisabled() {
			UseFile(Persons);
			Manager.Poll();
			UseFile(new[] { Persons[1] });
			var watch = Stopwatch.StartNew();
			// The file already holds only Persons[1], so the Poll 500 ms later finds a change and
			// should end the wait after at least about 0.4 s.
			Task.Delay(500).ContinueWith(_ => Manager.Poll());
			Manager.WaitForUpdate(DateTime.UtcNow);
			Assert.InRange(watch.Elapsed.TotalSeconds, 0.4, 30);
			// With DisableWaitForUpdate in the arguments, WaitForUpdate must return within a
			// second. The flag is reset afterward because Manager is static.
			Manager.Run(new[] { "file=missing-persons.json", "DisableWaitForUpdate" }, null);
			watch.Restart();
			Manager.WaitForUpdate(DateTime.UtcNow);
			Manager.DisableWaitForUpdate = false;
			Assert.InRange(watch.Elapsed.TotalSeconds, 0, 1);
		}
	}
}
