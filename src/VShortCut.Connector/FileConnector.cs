/*
 * Connector that rereads a JSON array of persons from a file on every call, ignoring the date
 * range and settings.
 */
using System;
using ACL.Sys;

namespace VShortCut.Connector {
	class FileConnector : IConnector {
		readonly string File;

		public FileConnector(string file) {
			File = file;
		}

		public ConnectorPerson[] GetPersonsByDate(DateTime firstDay, DateTime lastDay) => JsonHelper.LoadArray<ConnectorPerson>(File);

		public void Init(Func<string, string> argumentOrSetting) {
		}
	}
}
