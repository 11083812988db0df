/*
 * Source of persons for a date range, configured through a name-to-value lookup.
 */
using System;

namespace VShortCut.Connector {
	public interface IConnector {
		ConnectorPerson[] GetPersonsByDate(DateTime firstDay, DateTime lastDay);

		void Init(Func<string, string> argumentOrSetting);
	}
}
