/*
 * Person record exchanged as JSON between connector, server and client, with value equality used
 * to detect list changes. Equals compares eighteen fields but not Weight or the two import paths.
 * GetHashCode mixes only eight of them, which stays consistent because equal objects share those
 * eight.
 */
using System;
using Newtonsoft.Json;

namespace VShortCut.Connector {
	public class ConnectorPerson {
		public string IDPerson;
		public string FirstName;
		public string LastName;
		public string MiddleName;
		public DateTime Birthday;
		public string EMail;
		public string Phone;
		public DateTime Created;
		public string LanguageCode;
		public string IDTandemInstructor;
		public string TandemInstructor;
		public string IDVideoFlyer;
		public string VideoFlyer;
		public bool HandyCamVideo;
		public bool HandyCamPhoto;
		public bool OutsideVideo;
		public bool OutsidePhoto;
		public string Load;
		public decimal Weight;
		public string ImportVideoPath;
		public string ImportPhotoPath;

		/// <summary>
		/// Deserializes a JSON array; the result can be null, which Client replaces with an empty
		/// list.
		/// </summary>
		public static ConnectorPerson[] ListFromJson(string json) => JsonConvert.DeserializeObject<ConnectorPerson[]>(json);

		public override string ToString() {
			// An unset birthday prints as an empty gap instead of the minimum date.
			var b = (Birthday == default) ? String.Empty : Birthday.ToShortDateString();
			return $"#{IDPerson} {FirstName} {LastName} {b} {EMail} @{Load} {TandemInstructor}/{VideoFlyer} {LanguageCode}";
		}

		/// <summary>
		/// Any other object falls back to reference equality from object.
		/// </summary>
		public override bool Equals(object obj) =>
			obj is ConnectorPerson other
				? (IDPerson == other.IDPerson)
					&& (FirstName == other.FirstName)
					&& (LastName == other.LastName)
					&& (MiddleName == other.MiddleName)
					&& (Birthday == other.Birthday)
					&& (EMail == other.EMail)
					&& (Phone == other.Phone)
					&& (Created == other.Created)
					&& (LanguageCode == other.LanguageCode)
					&& (IDTandemInstructor == other.IDTandemInstructor)
					&& (TandemInstructor == other.TandemInstructor)
					&& (IDVideoFlyer == other.IDVideoFlyer)
					&& (VideoFlyer == other.VideoFlyer)
					&& (HandyCamVideo == other.HandyCamVideo)
					&& (HandyCamPhoto == other.HandyCamPhoto)
					&& (OutsideVideo == other.OutsideVideo)
					&& (OutsidePhoto == other.OutsidePhoto)
					&& (Load == other.Load)
				: base.Equals(obj);

		/// <summary>
		/// XOR of the field hashes, where null strings contribute 0.
		/// </summary>
		public override int GetHashCode() => (IDPerson?.GetHashCode() ?? 0)
			^ (FirstName?.GetHashCode() ?? 0)
			^ (LastName?.GetHashCode() ?? 0)
			^ (MiddleName?.GetHashCode() ?? 0)
			^ Birthday.GetHashCode()
			^ (EMail?.GetHashCode() ?? 0)
			^ (Phone?.GetHashCode() ?? 0)
			^ Created.GetHashCode();
	}
}
