/*
 * Plain data record for one flight, with a one-line summary built from its real times and the
 * flyer's name.
 */
using System;

namespace VShortCut.Connector {
	public class ConnectorFlight {
		public string IDFlight;
		public DateTime PlannedStartTime;
		public TimeSpan PlannedDuration;
		public DateTime RealStartTime;
		public DateTime RealEndTime;
		public string IDFlyer;
		public string FirstName;
		public string LastName;

		/// <summary>
		/// Derived, not stored: a 10:00 start plus 1:30 gives 11:30.
		/// </summary>
		public DateTime PlannedEndTime => PlannedStartTime + PlannedDuration;

		public override string ToString() =>
			$"{IDFlight} {RealStartTime.ToShortDateString()} {RealStartTime.ToShortTimeString()}-{RealEndTime.ToShortTimeString()} {FirstName} {LastName}";


	}
}
