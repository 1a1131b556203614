namespace System.Reflection
{
	using Lorvirix;
	/// <summary>
	/// 어셈블리의 빌드 정보를 정의합니다.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false, Inherited = false)]
	internal sealed class AssemblyBuildInfoAttribute : Attribute
	{
		readonly DateTime buildDate;
		readonly int buildNumber;
		/// <summary>
		/// Remains null when the two-argument constructor is used.
		/// </summary>
		readonly string buildId;

		/// <summary>
		/// 어셈블리의 빌드 정보를 새로 초기화합니다.
		/// </summary>
		/// <param name="buildDate">빌드 날짜입니다.</param>
		/// <param name="buildNumber">빌드 번호입니다.</param>
		public AssemblyBuildInfoAttribute(string buildDate, int buildNumber)
		{
			// The string must match this format exactly, or FormatException is thrown when the
			// attribute is instantiated through reflection. RoundtripKind keeps the trailing Z, so
			// the result has DateTimeKind.Utc rather than local time.
			this.buildDate = DateTime.ParseExact(buildDate, "yyyy-MM-ddTHH:mm:ss.fffZ", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind);
			this.buildNumber = buildNumber;
		}

		/// <summary>
		/// 어셈블리의 빌드 정보를 새로 초기화합니다.
		/// </summary>
		/// <param name="buildDate">빌드 날짜입니다.</param>
		/// <param name="buildNumber">빌드 번호입니다.</param>
		/// <param name="buildId">계측 빌드 ID입니다.</param>
		public AssemblyBuildInfoAttribute(string buildDate, int buildNumber, string buildId)
			: this(buildDate, buildNumber)
		{
			// The chained constructor has already parsed the date, so a malformed date throws
			// before this line.
			this.buildId = buildId;
		}

		/// <summary>
		/// 빌드 날짜를 가져옵니다.
		/// </summary>
		public DateTime BuildDate { get { return this.buildDate; } }

		/// <summary>
		/// 빌드 번호를 가져옵니다.
		/// </summary>
		public int BuildNumber { get { return this.buildNumber; } }

		/// <summary>
		/// 계측 빌드 ID를 가져옵니다.
		/// </summary>
		public string BuildId { get { return this.buildId; } }
	}
}
