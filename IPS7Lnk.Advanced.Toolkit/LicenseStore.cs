/*
 * Holds the terms of a license: optional dates and limits kept as nullable values, a machine code,
 * a 2040-bit feature set and three string-keyed dictionaries. The constructor creates the readonly
 * bit array and dictionaries, while the nullable fields start as null. LicenseDocument and
 * LicenseUserData are data-contract shapes for serialized license data. In them, dates and the
 * machine code travel as strings, features as an object array, and user details as a nested
 * record.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

[Preserve]
internal sealed class LicenseStore
{
	private DateTime? expiryDate;

	private readonly BitArray features;

	private bool? isEvaluation;

	private bool? isSubscription;

	private short? maxExecutions;

	private short? maxInstances;

	private short? maxRuntime;

	private short? maxCumulativeRuntime;

	private short? maxUsageDays;

	private short? maxUniqueUsageDays;

	private byte[] machineCode;

	private short? numberOfUsers;

	private DateTime? supportExpiryDate;

	private readonly Dictionary<string, object> customData;

	private readonly Dictionary<string, object> featureData;

	private readonly Dictionary<string, object> userData;

	public LicenseStore()
	{
		// A new BitArray has every bit false, so all 2040 features start cleared.
		features = new BitArray(2040);
		customData = new Dictionary<string, object>();
		featureData = new Dictionary<string, object>();
		userData = new Dictionary<string, object>();
	}

	[DataContract]
	private sealed class LicenseDocument
	{
		[DataMember]
		public string id;

		[DataMember]
		public string dateGenerated;

		[DataMember]
		public string dateExpires;

		[DataMember]
		public string supportExpiryDate;

		[DataMember]
		public bool? isEvaluation;

		[DataMember]
		public bool? isSubscription;

		[DataMember]
		public short? maxExecutions;

		[DataMember]
		public short? maxInstances;

		[DataMember]
		public short? maxRuntime;

		[DataMember]
		public short? maxCumulativeRuntime;

		[DataMember]
		public short? maxUsageDays;

		[DataMember]
		public short? maxUniqueUsageDays;

		[DataMember]
		public string machineCode;

		[DataMember]
		public short? numberOfUsers;

		[DataMember]
		public object[] features;

		[DataMember]
		public LicenseUserData userData;

		/// <summary>
		/// The constructor is private because data contract serializers create these objects
		/// without calling any constructor, so only deserialization fills their fields.
		/// </summary>
		private LicenseDocument()
		{
		}
	}

	[DataContract]
	private sealed class LicenseUserData
	{
		[DataMember]
		public string CompanyName;

		[DataMember]
		public string FirstName;

		[DataMember]
		public string LastName;

		[DataMember]
		public string Email;

		[DataMember]
		public string CountryName;

		[DataMember]
		public string CityName;

		[DataMember]
		public string ZipCode;

		[DataMember]
		public string StreetName;

		[DataMember]
		public string StreetNumber;

		[DataMember]
		public string RetailerName;

		[DataMember]
		public string Volume;

		[DataMember]
		public string ContactFirstName;

		[DataMember]
		public string ContactLastName;

		private LicenseUserData()
		{
		}
	}
}
