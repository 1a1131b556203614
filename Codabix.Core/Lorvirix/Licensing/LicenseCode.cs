using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Cryptography;

namespace Lorvirix.Licensing;

/// <summary>
/// Represents a license code.
/// </summary>
/// <devdoc>
/// <para>
/// In contrast to <see cref="LicenseData"/>, an instance of this class can be updated at runtime and thus does not
/// have a constant <see cref="ID"/>. This allows -- amongst other things -- to apply updates to a license code, or to
/// dynamically evaluate a license.
/// </para>
/// <para>
/// Call <see cref="EvaluateStatus"/> to dynamically evaluate the license code status.<br/>
/// Call <see cref="Change(string,bool,bool)"/> to update the value.<br/>
/// Call <see cref="Refresh"/> to evaluate all properties (mainly <see cref="Status"/>).<br/>
/// Call <see cref="Reset"/> to re-assign the initial value set in this instance's constructor.
/// </para>
/// <para>
/// The <see cref="Status"/> get cached and needs a call to <see cref="Refresh"/> to refresh it (<see cref="Change(string,bool,bool)"/>
/// will do a <see cref="Refresh"/> automatically).
/// </para>
/// </devdoc>
[DebuggerDisplay("Name = [{Name}]")]
[Preserve]
public partial class LicenseCode : LicenseDataSource
{
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private static readonly byte[] exponent = { 1, 0, 1 };

  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private static readonly Stopwatch runtimeWatch = Stopwatch.StartNew();

  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private static readonly DateTime startDate = DateTime.UtcNow;

  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private readonly Guid productId;

  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private readonly byte[] validationKey;

  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private readonly string evaluationValue;

  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private readonly LicenseCodeData? evaluationDataValue;

  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private readonly ILicenseCodeStore store;

  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private readonly string name;

  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private readonly bool isSandboxed;

  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private readonly RSAParameters validationParameters;

  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private readonly Func<string, bool> valueValidator;

  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private LicenseCode.CodeInfo codeInfo;

  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private RSA rsa;

  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private DateTime? firstUsageDate;

  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private LicenseStatus? cachedStatus;

  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private LicenseCodeUser user;

  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private string currentValue;

  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private bool isDataValue;

  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private bool valueIsStored;

  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private EventHandler<LicenseCodeEvaluateStatusEventArgs> evaluateStatus;

  /// <summary>
  /// Initializes a new instance of the <see cref="LicenseCode"/> class.
  /// </summary>
  /// <param name="productId">
  /// The ID of the product this <see cref="LicenseCode"/> is issued for.
  /// </param>
  /// <param name="validationKey">
  /// The public validation key used to validate the signature in the license code.
  /// </param>
  /// <param name="evaluationValue">
  /// The license code's value.
  /// </param>
  /// <param name="evaluationDataValue">
  /// The license code's underlying data value.
  /// </param>
  /// <param name="store">
  /// The license code's store.
  /// </param>
  /// <param name="name">
  /// The license code's name.
  /// </param>
  /// <param name="isSandboxed">
  /// <see langword="true" /> when the the license value is signed by a sandboxed Lorvirix Licensing Builder API instance,
  /// <see langword="false" /> otherwise.
  /// </param>
  /// <exception cref="ArgumentException">
  /// Thrown, when neither <paramref name="evaluationValue"/> nor <paramref name="evaluationDataValue"/> is <see langword="null" />.
  /// </exception>
  public LicenseCode(
    Guid productId = default,
    byte[] validationKey = null,
    string evaluationValue = null,
    LicenseCodeData? evaluationDataValue = null,
    ILicenseCodeStore store = null,
    string name = null,
    bool isSandboxed = false)
  {
    // The value and the data value are mutually exclusive. Supplying neither is allowed and
    // results in Change(null), i.e. a code without parsed info.
    if (evaluationDataValue.HasValue && evaluationValue != null)
    {
      throw new ArgumentException(Strings.LC_EVALUATIONVALUE_OR_DATAEVALUATIONVALUE);
    }
    this.productId = productId;
    this.validationKey = validationKey;
    this.evaluationValue = evaluationValue;
    this.evaluationDataValue = evaluationDataValue;
    this.store = store;
    this.name = name;
    this.isSandboxed = isSandboxed;
    this.valueValidator = this.IsValidValue;
    // Exponent bytes 1, 0, 1 are the common RSA public exponent 65537 in the big-endian form
    // RSAParameters expects. The validation key serves as the modulus.
    this.validationParameters = new RSAParameters
    {
      Exponent = exponent,
      Modulus = validationKey
    };
    // Must run after all fields are assigned, because Change reads validationKey,
    // validationParameters and productId.
    this.Reset();
  }

  public event EventHandler<LicenseCodeEvaluateStatusEventArgs> EvaluateStatus
  {
    // The status is recomputed on subscribe and unsubscribe so the handler's contribution takes
    // effect at once. Adding a handler therefore also invokes it immediately.
    add
    {
      this.evaluateStatus += value;
      this.ComputeStatus();
    }
    remove
    {
      this.evaluateStatus -= value;
      this.ComputeStatus();
    }
  }

  /// <summary>
  /// Gets the current date (<see cref="DateTimeKind.Utc"/>).
  /// </summary>
  /// <devdoc>
  /// Based on a <see cref="Stopwatch"/> to avoid client date modifications; never returns values going back
  /// (like changing the local system date using other means than this library).
  /// </devdoc>
  public static DateTime CurrentRuntimeDate => new DateTime((startDate.Ticks + (runtimeWatch.ElapsedMilliseconds * 10000L)), DateTimeKind.Utc);

  /// <summary>
  /// Gets the cumulative runtime in minutes: <c>Int16.MaxValue</c> when <see cref="HasMaxCumulativeRuntime"/>
  /// is <see langword="true"/>, otherwise 0.
  /// </summary>
  public short CurrentCumulativeRuntime
  {
    get
    {
      // Pinning the value to Int16.MaxValue makes RemainingCumulativeRuntime 0 whenever a limit
      // exists.
      return this.HasMaxCumulativeRuntime ? unchecked((short)32767) : ((short)0);
    }
  }

  /// <summary>
  /// Gets the current number of executions: <c>Int16.MaxValue</c> when <see cref="HasMaxExecutions"/>
  /// is <see langword="true"/>, otherwise 0.
  /// </summary>
  public short CurrentExecutions
  {
    get
    {
      return this.HasMaxExecutions ? unchecked((short)32767) : ((short)0);
    }
  }

  /// <summary>
  /// Gets the current number of instances installed and running.
  /// </summary>
  public override short CurrentInstances => unchecked((short)(this.HasMaxInstances ? 1 : 0));

  /// <summary>
  /// Gets the runtime in minutes that has passed since the application was started.
  /// </summary>
  public override short CurrentRuntime => this.HasMaxRuntime ? unchecked((short)Math.Min(32767, (runtimeWatch.ElapsedMilliseconds / 60000L))) : ((short)0);

  /// <summary>
  /// Gets the count of unique usage days that has been used.
  /// </summary>
  /// <devdoc>
  /// Returns <c>Int16.MaxValue</c> when
  /// <see cref="HasMaxUniqueUsageDays"/> is <see langword="true"/>, otherwise 0.
  /// </devdoc>
  public short CurrentUniqueUsageDays
  {
    get
    {
      return this.HasMaxUniqueUsageDays ? unchecked((short)32767) : ((short)0);
    }
  }

  /// <summary>
  /// Gets the count of usage days that has been used.
  /// </summary>
  /// <devdoc>
  /// Returns the number of calendar days since the first usage (at least 1) when
  /// <see cref="HasMaxUsageDays"/> is <see langword="true"/>, otherwise 0.
  /// </devdoc>
  public override short CurrentUsageDays
  {
    get
    {
      if (!HasMaxUsageDays)
      {
        return 0;
      }
      // Counts calendar days inclusively. Used first today gives 1; used first yesterday gives 2.
      // The lower bound of 1 covers a first-usage date later than the current date, and the upper
      // bound keeps the short cast from wrapping.
      DateTime now = CurrentRuntimeDate;
      // ApplyValue sets firstUsageDate whenever HasMaxUsageDays is true, so Value is present here.
      DateTime lastSeen = this.firstUsageDate.Value;
      TimeSpan diff = now.Date - lastSeen.Date;
      long numDays = diff.Ticks / TimeSpan.TicksPerDay + 1;
      return unchecked((short)Math.Max(1, Math.Min(32767, numDays)));
    }
  }

  /// <summary>
  /// Gets the date this code expires or <see cref="DateTime.MaxValue" /> when this code has no expiry date.
  /// </summary>
  public override DateTime DateExpires
  {
    get
    {
      return this.codeInfo.cjc().DateExpires ?? DateTime.MaxValue;
    }
  }

  /// <summary>
  /// Gets the date when the license code was generated (<see cref="DateTimeKind.Utc"/>).
  /// </summary>
  public override DateTime DateGenerated => this.codeInfo.cjf();

  /// <inheritdoc />
  public override DateTime DateLastUsed => DateTime.Now;

  /// <summary>
  /// Gets the license code's value or <see langword="null" /> when no such value has been supplied.
  /// </summary>
  public string EvaluationValue => this.evaluationValue;

  /// <summary>
  /// Gets a value indicating whether the license code has an expiry date.
  /// </summary>
  public override bool HasDateExpires => this.codeInfo.cjc().DateExpires != null;

  /// <summary>
  /// Gets a value indicating whether the license code has information about evaluation status.
  /// </summary>
  public override bool HasIsEvaluation => this.codeInfo.cjc().IsEvaluation != null;

  /// <summary>
  /// Gets a value indicating whether the license code has information about its subscription status.
  /// </summary>
  public override bool HasIsSubscription => this.codeInfo.cjc().IsSubscription != null;

  /// <summary>
  /// Gets a value indicating whether the license code is machine-dependent, i.e. its validity depends on the machine in use.
  /// </summary>
  public override bool HasMachineCode => this.codeInfo.cjc().MachineCode != null;

  /// <summary>
  /// Gets a value indicating whether the license code has an limited amount of cumulated runtime.
  /// </summary>
  public bool HasMaxCumulativeRuntime => this.codeInfo.cjc().MaxCumulativeRuntime != null;

  /// <summary>
  /// Gets a value indicating whether the license code has an limited amount of installed instances.
  /// </summary>
  public override bool HasMaxInstances => this.codeInfo.cjc().MaxInstances != null;

  /// <summary>
  /// Gets a value indicating whether the license code has a limited amount of executions.
  /// </summary>
  public bool HasMaxExecutions => this.codeInfo.cjc().MaxExecutions != null;

  /// <summary>
  /// Gets a value indicating whether the license code has an limited amount of runtime.
  /// </summary>
  public override bool HasMaxRuntime => this.codeInfo.cjc().MaxRuntime != null;

  /// <summary>
  /// Gets a value indicating whether the license code has an limited amount of unique usage days.
  /// </summary>
  public bool HasMaxUniqueUsageDays => this.codeInfo.cjc().MaxUniqueUsageDays != null;

  /// <summary>
  /// Gets a value indicating whether the license code has an limited amount of usage days.
  /// </summary>
  public override bool HasMaxUsageDays => this.codeInfo.cjc().MaxUsageDays != null;

  /// <summary>
  /// Gets a value indicating whether the license code has a limited number of users.
  /// </summary>
  public bool HasNumberOfUsers => this.codeInfo.cjc().NumberOfUsers != null;

  /// <summary>
  /// Gets a value indicating whether the license code has a support expiry date.
  /// </summary>
  public override bool HasSupportExpiryDate => this.codeInfo.cjc().SupportExpiryDate != null;

  /// <summary>
  /// Gets a value indicating whether the license code references a <see cref="User"/>.
  /// </summary>
  public bool HasUser => this.codeInfo.cjc().UserData != null;

  /// <summary>
  /// Gets the license code's unique ID.
  /// </summary>
  /// <devdoc>
  /// This is derived by the signature in the license code value, which thus need to be known before by this type.
  /// </devdoc>
  public override long ID => this.codeInfo.cje();

  /// <summary>
  /// Gets a value indicting whether this license code has expired.
  /// </summary>
  public override bool IsExpired
  {
    get
    {
      LicenseStatus status = this.Status;
      return (status & LicenseStatus.Expired) == LicenseStatus.Expired
          || (status & LicenseStatus.RuntimeExceeded) == LicenseStatus.RuntimeExceeded
          || (status & LicenseStatus.CumulativeRuntimeExceeded) == LicenseStatus.CumulativeRuntimeExceeded
          || (status & LicenseStatus.UsageDaysExceeded) == LicenseStatus.UsageDaysExceeded
          || (status & LicenseStatus.UniqueUsageDaysExceeded) == LicenseStatus.UniqueUsageDaysExceeded
          || (status & LicenseStatus.ExecutionsExceeded) == LicenseStatus.ExecutionsExceeded;
    }
  }

  /// <summary>
  /// Gets whether this license code is used for evaluation.
  /// </summary>
  /// <devdoc>
  /// When <see cref="HasIsEvaluation"/> returns <see langword="true" />, this flag is directly usable; when
  /// <see cref="HasIsEvaluation"/> returns <see langword="false" />, <see langword="true" /> will be returned when
  /// any evaluation limits (<see cref="HasMaxRuntime"/>, <see cref="HasDateExpires"/>, <see cref="HasMaxUsageDays"/>,
  /// ...) are set.
  /// </devdoc>
  public override bool IsEvaluation
  {
    get
    {
      var isEvaluation = this.codeInfo.cjc().IsEvaluation;
      if (isEvaluation == null)
      {
        // When the flag is absent, any evaluation-style limit implies evaluation. MaxInstances and
        // MachineCode do not count as such limits.
        return this.HasMaxRuntime || this.HasMaxCumulativeRuntime || this.HasDateExpires || this.HasMaxUsageDays
            || this.HasMaxUniqueUsageDays || this.HasMaxExecutions;
      }
      return isEvaluation.GetValueOrDefault();
    }
  }

  /// <summary>
  /// Gets whether this license code is used for a subscription.
  /// </summary>
  public override bool IsSubscription => this.codeInfo.cjc().IsSubscription ?? false;

  /// <summary>
  /// Gets whether this license code is valid, i.e. its software signature is valid and its status
  /// (<see cref="Status"/>) does not indicate any evaluation limitations.
  /// </summary>
  public override bool IsValid => (this.Status & ~LicenseStatus.SupportExpired) == 0;

  /// <summary>
  /// Gets the machine code the license code is locked to.
  /// </summary>
  public override byte[] MachineCode => this.codeInfo.cjc().MachineCode;

  /// <summary>
  /// Gets the machine code the license code is locked to as Base64 string or <see langword="null" /> when
  /// <see cref="HasMachineCode"/> is <see langword="false" />. It is recommended to store this
  /// string representation, not a binary representation of the machine code.
  /// </summary>
  public override string MachineCodeAsString => this.codeInfo.cjc().MachineCode == null ? null : Convert.ToBase64String(this.codeInfo.cjc().MachineCode);

  /// <summary>
  /// Gets the max. amount of cumulated runtime the license code can be used or <c>Int16.MaxValue</c> when <see cref="HasMaxCumulativeRuntime"/>
  /// returns <see langword="false" />.
  /// </summary>
  public short MaxCumulativeRuntime => this.codeInfo.cjc().MaxCumulativeRuntime ?? Int16.MaxValue;

  /// <summary>
  /// Gets the max. amount of executions the license code can be used or <c>Int16.MaxValue</c> when
  /// <see cref="HasMaxExecutions"/> returns <see langword="false" />.
  /// </summary>
  public short MaxExecutions => this.codeInfo.cjc().MaxExecutions ?? Int16.MaxValue;

  /// <summary>
  /// Gets the max. amount of instances the license code can be installed on or <c>Int16.MaxValue</c> when
  /// <see cref="HasMaxInstances"/> returns <see langword="false" />.
  /// </summary>
  public override short MaxInstances => this.codeInfo.cjc().MaxInstances ?? Int16.MaxValue;

  /// <summary>
  /// Gets the max. amount of runtime in minutes the license code can be used or <c>Int16.MaxValue</c> when
  /// <see cref="HasMaxRuntime"/> returns <see langword="false" />.
  /// </summary>
  public override short MaxRuntime => this.codeInfo.cjc().MaxRuntime ?? Int16.MaxValue;

  /// <summary>
  /// Gets the max. amount of unique usage days the license code can be used or <c>Int16.MaxValue</c> when
  /// <see cref="HasMaxUniqueUsageDays"/> returns <see langword="false" />.
  /// </summary>
  public short MaxUniqueUsageDays => this.codeInfo.cjc().MaxUniqueUsageDays ?? Int16.MaxValue;

  /// <summary>
  /// Gets the max. amount of usage days the license code can be used or <c>Int16.MaxValue</c> when
  /// <see cref="HasMaxUsageDays"/> returns <see langword="false" />.
  /// </summary>
  public override short MaxUsageDays => this.codeInfo.cjc().MaxUsageDays ?? Int16.MaxValue;

  /// <summary>
  /// Gets the license code's custom metadata.
  /// </summary>
  public override IReadOnlyDictionary<string, object> Metadata => this.codeInfo.cjc().Metadata;

  /// <summary>
  /// Gets the licnese code's name.
  /// </summary>
  public override string Name => this.name;

  /// <summary>
  /// Gets the number of users the license code can be used or <c>Int16.MaxValue</c> when
  /// <see cref="HasNumberOfUsers"/> returns <see langword="false" />.
  /// </summary>
  public short NumberOfUsers => this.codeInfo.cjc().NumberOfUsers ?? Int16.MaxValue;

  /// <summary>
  /// Gets the license code's custom options.
  /// </summary>
  public override IReadOnlyDictionary<string, object> Options => this.codeInfo.cjc().Options;

  /// <summary>
  /// Gets the product ID.
  /// </summary>
  public Guid ProductId => this.productId;

  /// <summary>
  /// Gets the remaining amount of cumulated runtime the license code can be used or <c>Int16.MaxValue</c>
  /// when <see cref="HasMaxCumulativeRuntime"/> returns <see langword="false" />.
  /// </summary>
  public short RemainingCumulativeRuntime => (Int16)Math.Max(0, this.MaxCumulativeRuntime - this.CurrentCumulativeRuntime);

  /// <summary>
  /// Gets the remaining amount of executions the license code can be used or <c>Int16.MaxValue</c>
  /// when <see cref="HasMaxExecutions"/> returns <see langword="false" />.
  /// </summary>
  public short RemainingExecutions => (Int16)Math.Max(0, this.MaxExecutions - this.CurrentExecutions);

  /// <summary>
  /// Gets the remaining amount of instances the license code can be installed on or <c>Int16.MaxValue</c>
  /// when <see cref="HasMaxInstances"/> returns <see langword="false" />.
  /// </summary>
  public override short RemainingInstances => (Int16)Math.Max(0, this.MaxInstances - this.CurrentInstances);

  /// <summary>
  /// Gets the remaining amount of runtime in minutes the license code can be used or <c>Int16.MaxValue</c> when
  /// <see cref="HasMaxRuntime"/> returns <see langword="false" />.
  /// </summary>
  public override short RemainingRuntime => (Int16)Math.Max(0, this.MaxRuntime - this.CurrentRuntime);

  /// <summary>
  /// Gets the remaining amount of unique usage days the license code can be used or <c>Int16.MaxValue</c> when
  /// <see cref="HasMaxUniqueUsageDays"/> returns <see langword="false" />.
  /// </summary>
  public short RemainingUniqueUsageDays => (Int16)Math.Max(0, this.MaxUniqueUsageDays - this.CurrentUniqueUsageDays);

  /// <summary>
  /// Gets the remaining amount of usage days the license code can be used or <c>Int16.MaxValue</c> when
  /// <see cref="HasMaxUsageDays"/> returns <see langword="false" />.
  /// </summary>
  public override short RemainingUsageDays => (Int16)Math.Max(0, this.MaxUsageDays - this.CurrentUsageDays);

  /// <summary>
  /// Gets the license code's serial number.
  /// </summary>
  public override string SerialNumber
  {
    get
    {
      // The user is read under SyncRoot, the same lock UseNoBranding uses.
      lock (this.SyncRoot)
      {
        return this.user.SerialNumber;
      }
    }
  }

  /// <summary>
  /// Returns a <see cref="LicenseStatus" /> object summarizing the license code's validity as shown below.
  /// </summary>
  /// <devdoc>
  /// The flags <see cref="LicenseStatus.Revoked"/> and <see cref="LicenseStatus.SubscriptionExpired"/> are never set
  /// because telephone and/or Internet access with use of Lorvirix Licensing's Builder API would be required and
  /// thus violate the rule that (after installation of this library) no further Internet/telephone access be required.
  /// </devdoc>
  public override LicenseStatus Status
  {
    get
    {
      return this.ComputeStatus();
    }
  }

  /// <summary>
  /// Gets the license code's store or <see langword="null" /> when the license code has not associated such a
  /// store object (<see cref="LicenseCode(Guid,byte[],string,LicenseCodeData?,ILicenseCodeStore,string,bool)"/>).
  /// </summary>
  public ILicenseCodeStore Store => this.store;

  /// <summary>
  /// Gets the date support expires of <see cref="DateTime.MaxValue" /> when this code has no expiry date.
  /// </summary>
  public override DateTime SupportExpiryDate => this.codeInfo.cjc().SupportExpiryDate ?? DateTime.MaxValue;

  /// <summary>
  /// Gets a value indicating whether no branding is to be used.
  /// </summary>
  public override bool UseNoBranding
  {
    get
    {
      lock (this.SyncRoot)
      {
        return this.user.UseNoBranding;
      }
    }
  }
  /// <summary>
  /// Gets the user associated with this code.
  /// </summary>
  /// <value>
  /// The user associated with this code or <see langword="null" />.
  /// </value>
  public override LicenseUser User => this.user;

  /// <summary>
  /// Gets the license products public key.
  /// </summary>
  public byte[] ValidationKey => this.validationKey;

  /// <summary>
  /// Gets the license code's value or <see langword="null" /> when the code has been set from a
  /// <see cref="LicenseCodeData"/> (<see cref="Change(LicenseCodeData)"/>).
  /// </summary>
  public string Value => !this.isDataValue ? this.currentValue : null;

  /// <summary>
  /// Gets a value indicating whether the license code's value must be stored (<see cref="Store"/>).
  /// </summary>
  /// <devdoc>
  /// Treat a value as <c>Read-Only</c>, it gets modified by various methods in this type.
  /// </devdoc>
  public bool ValueIsStored => this.valueIsStored;

  /// <summary>
  /// Gets the volume this license code is valid for. Volume is used to update previous release of your product,
  /// always increase this number.
  /// </summary>
  public override int Volume => this.user.Volume;

  /// <summary>
  /// Returns a reductive license data which is intended to be used when the installed license code status
  /// is invalid for too long to prevent complete invalid evaluation of the applications' features.
  /// </summary>
  /// <param name="code">
  /// A license code whose product ID, validation key and sandbox setting are used for the fallback license codes.
  /// </param>
  /// <param name="fallbackEvaluationData">
  /// Multiple license data candidates from which one is to be selected. The first license data that reflects the
  /// software signature of the specified <paramref name="code"/> will be returned.
  /// </param>
  /// <param name="requiredRemainingUsageDays">
  /// The minimum number of usage days that is required until the <paramref name="fallbackEvaluationData"/> license
  /// expires (<see cref="LicenseCodeData.MaxUsageDays" />).
  /// </param>
  /// <returns>
  /// A license code that holds the first data of <paramref name="fallbackEvaluationData"/> that is valid and that
  /// has at least <paramref name="requiredRemainingUsageDays"/> remaining usage days or the last license code that is valid
  /// but has not at least <paramref name="requiredRemainingUsageDays"/> remaining usage days or
  /// <see langword="null" /> when both checks fail.
  /// </returns>
  /// <devdoc>
  /// Just using normal code functions to determine the valid reductive license data looks cumbersome. A dedicated
  /// function seems to be a clean solution.
  /// </devdoc>
  public static LicenseCode GetFallbackEvaluationLicenseCode(
    LicenseCode code,
    LicenseCodeData[] fallbackEvaluationData,
    int requiredRemainingUsageDays = 5)
  {
    // Holds the last valid candidate that lacked enough remaining usage days. Later valid
    // candidates overwrite earlier ones, so with no fully suitable candidate the last valid one
    // wins. An empty array returns null.
    LicenseCode licenseCode = null;
    foreach (var data in fallbackEvaluationData)
    {
      // Fallback codes get no store and no name, so nothing they do is saved.
      var fallbackLicenseCode = new LicenseCode(code.productId, code.validationKey, null, data, null, null, code.isSandboxed);
      if (fallbackLicenseCode.IsValid)
      {
        // The first valid candidate with enough remaining usage days is returned immediately,
        // without examining the rest.
        if (fallbackLicenseCode.RemainingUsageDays >= requiredRemainingUsageDays)
        {
          return fallbackLicenseCode;
        }
        licenseCode = fallbackLicenseCode;
      }
    }
    return licenseCode;
  }

  internal static T ParseJson<T>(string json, JsonLoadSettings settings, Func<JsonTextReader, JsonLoadSettings, T> load) where T : JToken
  {
    // Without a loader, one can only be inferred for JObject and JArray; any other token type
    // throws.
    if (load == null)
    {
      if (typeof(T) == typeof(JObject))
      {
        load = (reader, loadSettings) => (T)(JToken)JObject.Load(reader, loadSettings);
      }
      else if (typeof(T) == typeof(JArray))
      {
        load = (reader, loadSettings) => (T)(JToken)JArray.Load(reader, loadSettings);
      }
      else
      {
        throw new ArgumentNullException(Strings.OOPS);
      }
    }
    // DateParseHandling.None keeps date-like strings as string tokens instead of letting the
    // reader convert them to DateTime.
    using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
    {
      // A null settings argument falls back to default JsonLoadSettings.
      return load(reader, settings ?? new JsonLoadSettings());
    }
  }

  /// <summary>
  /// Every user-data value is stored as its string form, and null values stay null.
  /// </summary>
  private static LicenseCodeUser CreateUser(LicenseCodeParameters codeParameters)
  {
    var parameters = new Dictionary<string, string>();
    foreach (var item in codeParameters.UserData)
    {
      var key = item.Key;
      var value = item.Value;
      parameters.Add(key, value == null ? null : value.ToString());
    }
    return new LicenseCodeUser(parameters);
  }

  /// <summary>
  /// Changes this <see cref="LicenseCode"/> to use a new license code value and optionally saves changes to the
  /// store associated with this instance.
  /// </summary>
  /// <param name="value">
  /// The new license code's value. A value that cannot be validated results in a license code without a valid signature.
  /// </param>
  /// <param name="save">
  /// Whether the new license code's value should be saved to the store associated with this instance (<see cref="Store"/>).
  /// </param>
  /// <param name="setValueIsStored">
  /// The value <see cref="ValueIsStored"/> should be explicitly set to; this parameter has only an effect
  /// when <paramref name="save"/> is <see langword="false" />.
  /// </param>
  /// <exception cref="InvalidOperationException">
  /// Thrown, when <paramref name="save"/> is <see langword="true" /> while <see cref="Store"/> returns
  /// <see langword="null" />.
  /// </exception>
  public void Change(string value, bool save = false, bool setValueIsStored = false)
  {
    // The previous state is captured so a failing Save can put the instance back exactly as it was
    // before this call.
    var previousValue = currentValue;
    var previousIsDataValue = isDataValue;
    var previousCodeInfo = codeInfo;
    currentValue = value;
    isDataValue = false;
    // The code info is reset before parsing. A value that fails to parse, or that was signed for
    // another product ID, therefore never keeps the previous code's info.
    codeInfo = CodeInfo.cjb();
    if (value != null && validationKey != null)
    {
      try
      {
        CreateRsa();
        try
        {
          // The signature is only accepted for this instance's product ID. A correctly signed
          // value for a different product leaves the empty code info.
          CodeInfo.cjb(validationParameters, rsa, ref currentValue, out CodeInfo parsedCodeInfo, out Guid parsedProductId);
          if (parsedCodeInfo != null && parsedProductId == productId)
          {
            codeInfo = parsedCodeInfo;
          }
        }
        finally
        {
          // The finally guarantees rsa is disposed and nulled even when parsing throws. Without
          // it, the next Change would hit the InvalidOperationException in CreateRsa.
          DisposeRsa();
        }
      }
      catch
      {
        // An invalid value keeps the empty code info.
      }
    }
    if (save)
    {
      try
      {
        Save();
      }
      catch
      {
        // The save failed, so the old value, flag and code info are restored and the exception is
        // rethrown. ApplyValue is not reached, and valueIsStored keeps its old value.
        currentValue = previousValue;
        isDataValue = previousIsDataValue;
        codeInfo = previousCodeInfo;
        throw;
      }
    }
    else
    {
      valueIsStored = setValueIsStored;
    }
    ApplyValue();
  }

  /// <summary>
  /// Changes this <see cref="LicenseCode"/> to use a new license code parameter set. This change is not
  /// signature-checked, i.e. no exception is thrown when the parameters are generated insecurely; this call will
  /// succeed in any case.
  /// </summary>
  /// <param name="dataValue">
  /// Supplying a <paramref name="dataValue"/> will set <see cref="Value"/> to <see langword="null" />
  /// and <see cref="ValueIsStored"/> to <see langword="false" />.
  /// </param>
  /// <exception cref="ArgumentException">
  /// Thrown, when <see cref="LicenseCodeData.Parameters"/> of <paramref name="dataValue"/> is
  /// <see langword="null" /> or <see cref="LicenseCodeData.ValuePlaceholder"/> of <paramref name="dataValue"/>
  /// is <see langword="null" />.
  /// </exception>
  public void Change(LicenseCodeData dataValue)
  {
    // Both members are required because the placeholder becomes the current value and the
    // parameters become the code info.
    if (dataValue.Parameters == null || dataValue.ValuePlaceholder == null)
    {
      throw new ArgumentException(Strings.EC_INCOMPLETE);
    }
    // The code info is built directly from the parameters with ID 0, without any signature check.
    codeInfo = CodeInfo.cjb(dataValue.Parameters, 0L, dataValue.DateGenerated);
    currentValue = dataValue.ValuePlaceholder;
    // Marks the value as data-derived, so Value returns null even though the placeholder is kept
    // internally.
    isDataValue = true;
    valueIsStored = false;
    ApplyValue();
  }

  /// <summary>
  /// Validates <paramref name="value"/> and returns the related <see cref="LicenseStatus" />; supplying
  /// <see langword="null" /> will return <see cref="LicenseStatus.Valid"/>.
  /// </summary>
  /// <param name="value">
  /// A license code value.
  /// </param>
  public LicenseStatus Evaluate(string value)
  {
    // Status is evaluated on a throwaway instance without a store, so this instance's value, cache
    // and events are unaffected.
    return new LicenseCode(this.productId, this.validationKey, value, null, null, null, this.isSandboxed).Status;
  }

  /// <summary>
  /// Gets all local machine codes. The list gets created for every get so it is alright to add/remove items
  /// after every invokation of this method.
  /// </summary>
  /// <devdoc>
  /// This function has been added to support the use case when a machine code needs to be generated during runtime
  /// instead of install-time. The Builder API does support generation of machine codes at runtime but does not
  /// check uniqueness at runtime due to restrictions of the Microsoft CLR.
  /// </devdoc>
  public override IEnumerable<byte[]> GetLocalMachineCodes()
  {
    return Machine.GetLocalMachineCodes();
  }

  /// <summary>
  /// Returns a value indicating whether the license code has the specified feature activated.
  /// </summary>
  /// <param name="feature">
  /// The 1-based feature number.
  /// </param>
  /// <returns>
  /// <see langword="true" /> when <paramref name="feature"/> is bigger than or equal to 1 and no more than the
  /// number of available features and that feature is activated by the license code, <see langword="false" />
  /// otherwise.
  /// </returns>
  /// <exception cref="ArgumentOutOfRangeException">
  /// Thrown, where <paramref name="feature"/> is smaller than 1.
  /// </exception>
  public override bool IsFeaturePresent(int feature)
  {
    if (feature < 1)
    {
      throw new ArgumentOutOfRangeException(nameof(feature));
    }
    // Converted to a 0-based index, so feature 1 checks Features[0]. When Features is null, the
    // comparison with a null count is false, which returns false and skips the indexer.
    feature--;
    int? count = this.codeInfo.cjc().Features?.Count;
    return feature < count && codeInfo.cjc().Features[feature];
  }

  /// <summary>
  /// Returns a value indicating whether the license code's <see cref="MachineCode"/> is valid. When
  /// <see cref="HasMachineCode"/> returns <see langword="false" />, this function returns <see langword="true"/>
  /// (<see cref="MachineCode"/> is <see langword="null" />).
  /// </summary>
  /// <devdoc>
  /// This function has been added to support the use case when a machine code needs to be generated during runtime
  /// instead of install-time. The Builder API does support generation of machine codes at runtime but does not
  /// check uniqueness at runtime due to restrictions of the Microsoft CLR.
  /// </devdoc>
  public override bool IsMachineCodeValid()
  {
    // Any exception while checking the machine code counts as invalid, so ComputeStatus flags
    // MachineCodeInvalid instead of throwing.
    try
    {
      return Machine.IsMachineCodeValid(this.MachineCode);
    }
    catch
    {
      return false;
    }
  }

  /// <summary>
  /// Re-evaluates the status of this license; the event <see cref="EvaluateStatus"/> gets fired.
  /// </summary>
  public override void Refresh()
  {
    base.Refresh();
    // Raises EvaluateStatus, and StatusChanged when flags are added.
    this.ComputeStatus();
  }

  /// <summary>
  /// Re-initializes this instance to use the initial code value and parameters set in the constructor.
  /// </summary>
  /// <devdoc>
  /// <para>
  /// This function gets called at the end of the constructor and the code value supplied to the constructor
  /// gets not saved AND may at that time be an invalid code, i.e. no exception is thrown. All validity
  /// exceptions (<see cref="FormatException"/>, <see cref="JsonException"/>, and <see cref="CryptographicException"/>)
  /// get ignored so user code is working with a clean state.
  /// </para>
  /// </devdoc>
  public void Reset()
  {
    // The constructor guarantees at most one of the two initial values is set. The data value
    // takes precedence when present.
    if (this.evaluationDataValue.HasValue)
    {
      this.Change(this.evaluationDataValue.Value);
    }
    else
    {
      this.Change(this.evaluationValue);
    }
  }

  /// <summary>
  /// Called on each status evaluation; raises <see cref="EvaluateStatus"/>.
  /// </summary>
  protected virtual void OnEvaluateStatus(LicenseCodeEvaluateStatusEventArgs e)
  {
    this.evaluateStatus?.Invoke(this, e);
  }

  /// <summary>
  /// rsa is non-null only between CreateRsa and DisposeRsa inside Change. These guards throw if
  /// that pairing is broken.
  /// </summary>
  private void CreateRsa()
  {
    if (this.rsa != null)
    {
      throw new InvalidOperationException();
    }
    this.rsa = RSA.Create(this.validationParameters);
  }

  private void DisposeRsa()
  {
    if (this.rsa == null)
    {
      throw new InvalidOperationException();
    }
    this.rsa.Dispose();
    this.rsa = null;
  }

  private LicenseStatus ComputeStatus()
  {
    var b = LicenseStatus.Valid;
    if (this.codeInfo.cjd())
    {
      b |= LicenseStatus.SignatureInvalid;
    }
    if (this.HasMachineCode && !this.IsMachineCodeValid())
    {
      b |= LicenseStatus.MachineCodeInvalid;
    }
    if (this.HasDateExpires && LicenseCode.CurrentRuntimeDate > this.DateExpires.ToUniversalTime())
    {
      b |= LicenseStatus.Expired;
    }
    if (this.HasMaxExecutions && this.CurrentExecutions > this.MaxExecutions)
    {
      b |= LicenseStatus.ExecutionsExceeded;
    }
    if (this.HasMaxInstances && this.CurrentInstances > this.MaxInstances)
    {
      b |= LicenseStatus.InstancesExceeded;
    }
    // Runtime limits count as exceeded once they are reached, while the other limits need to be
    // passed. With a MaxRuntime of 10, minute 10 already sets the flag; with a MaxUsageDays of 30,
    // only day 31 does.
    if (this.HasMaxRuntime && this.CurrentRuntime >= this.MaxRuntime)
    {
      b |= LicenseStatus.RuntimeExceeded;
    }
    // CurrentCumulativeRuntime is pinned to Int16.MaxValue whenever a limit exists, so any
    // cumulative-runtime limit is reported as reached.
    if (this.HasMaxCumulativeRuntime && this.CurrentCumulativeRuntime >= this.MaxCumulativeRuntime)
    {
      b |= LicenseStatus.CumulativeRuntimeExceeded;
    }
    if (this.HasMaxUsageDays && this.CurrentUsageDays > this.MaxUsageDays)
    {
      b |= LicenseStatus.UsageDaysExceeded;
    }
    if (this.HasMaxUniqueUsageDays && this.CurrentUniqueUsageDays > this.MaxUniqueUsageDays)
    {
      b |= LicenseStatus.UniqueUsageDaysExceeded;
    }
    // Handlers can add flags through e.Status but cannot clear flags computed above, because the
    // result is OR-ed back in.
    var e = new LicenseCodeEvaluateStatusEventArgs(b);
    this.OnEvaluateStatus(e);
    b |= e.Status;
    // The new flags are OR-ed onto the cached ones, so a flag stays set once raised until
    // ApplyValue clears the cache. StatusChanged fires on the first computation after a clear and
    // whenever this adds flags.
    var num = this.cachedStatus;
    var licenseStatus = num.GetValueOrDefault() | b;
    this.cachedStatus = licenseStatus;
    if (!num.HasValue || num.Value != licenseStatus)
    {
      this.OnStatusChanged(EventArgs.Empty);
    }
    return licenseStatus;
  }

  private void ApplyValue()
  {
    // firstUsageDate and user must be set before Refresh, because the status computation reads
    // CurrentUsageDays, which dereferences firstUsageDate.
    this.firstUsageDate = this.HasMaxUsageDays ? new DateTime?(this.cik()) : null;
    this.user = CreateUser(this.codeInfo.cjc());
    // Clearing the cache drops flags accumulated for the previous value; otherwise ComputeStatus
    // would carry them over to the new value.
    this.cachedStatus = null;
    this.Refresh();
    // Raised last so Changed listeners already see the refreshed status.
    this.OnChanged(EventArgs.Empty);
  }

  private bool IsValidValue(string value)
  {
    try
    {
      CodeInfo.cjb(this.validationParameters, this.rsa, ref value, out ArraySegment<byte>? payload, out ArraySegment<byte>? _);
      var result = payload != null && CodeInfo.cjb(payload.Value) == this.productId;
      return result;
    }
    catch
    {
      return false;
    }
  }

  /// <summary>
  /// Produces 64 bytes: 24 random salt bytes (Math.Max(8, 24)), then the 8 big-endian tick bytes of
  /// the current runtime date XOR-ed with salt bytes 0 to 7, then 32 random padding bytes.
  /// ReadTimestamp depends on exactly these offsets.
  /// </summary>
  internal static ArraySegment<byte> CreateTimestamp(DateTime date)
  {
    DateTime now = CurrentRuntimeDate;
    byte[] array = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(now.Ticks));
    byte[] salt = new byte[Math.Max(array.Length, 24)];
    byte[] padding = new byte[32];
    RandomNumberGenerator.Fill(salt);
    RandomNumberGenerator.Fill(padding);
    for (int num = 0; num < array.Length; num++)
    {
      array[num] ^= salt[num];
    }
    using (MemoryStream memoryStream = new MemoryStream())
    {
      memoryStream.Write(salt, 0, salt.Length);
      memoryStream.Write(array, 0, array.Length);
      memoryStream.Write(padding, 0, padding.Length);
      ArraySegment<byte> result;
      // A MemoryStream built with the parameterless constructor exposes its buffer, so this
      // succeeds. The buffer's capacity can exceed 64, so callers must use the segment's Count
      // rather than the array length.
      if (!memoryStream.TryGetBuffer(out result))
      {
        throw new InvalidOperationException();
      }
      return result;
    }
  }

  /// <summary>
  /// Reads the 64-byte layout written by CreateTimestamp. Stream.Read may return fewer bytes than
  /// asked for, so it loops until 64 bytes are in or the stream ends. A shorter stream throws
  /// EndOfStreamException instead of decoding a partial timestamp.
  /// </summary>
  internal static DateTime? ReadTimestamp(Stream b)
  {
    byte[] array = new byte[64];
    int num = 0;
    int num2;
    while (num < 64 && (num2 = b.Read(array, num, 64 - num)) > 0)
    {
      num += num2;
    }
    if (num < 64)
    {
      throw new EndOfStreamException();
    }
    // Bytes 24 to 31 hold the masked ticks, and bytes 0 to 7 of the salt are the mask. XOR-ing
    // again with the same salt bytes restores the big-endian tick value.
    ArraySegment<byte> arraySegment = new ArraySegment<byte>(array, 24, 8);
    for (int num3 = 0; num3 < arraySegment.Count; num3++)
    {
      arraySegment.Array[arraySegment.Offset + num3] ^= array[num3];
    }
    DateTime dateTime = new DateTime(IPAddress.NetworkToHostOrder(BitConverter.ToInt64(arraySegment.Array, arraySegment.Offset)), DateTimeKind.Utc);
    // A timestamp later than the stopwatch-based current date is treated as unreadable and yields
    // null.
    return dateTime <= CurrentRuntimeDate ? dateTime : null;
  }

  [Preserve]
  private sealed partial class CodeInfo
  {
    private LicenseCodeParameters parameters;

    private bool signatureInvalid;

    private long id;

    private DateTime dateGenerated;
  }
}
