namespace Codabix.EntityModel
{
	/// <summary>Specifies the CodaBIX storage behavior for the annotated member or type.</summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Parameter | AttributeTargets.ReturnValue, AllowMultiple = false, Inherited = true)]
	public class CodabixEntityHistoryAttribute : Attribute
	{

		/// <summary>Initializes a new instance of the <see cref="CodabixEntityHistoryAttribute" /> class.</summary>
		public CodabixEntityHistoryAttribute()
		{
			// Attribute usages that do not set Options get Active rather than the enum's zero
			// value.
			Options = CodabixNodeHistoryOptions.Active;
		}


		#region Properties - Declaration

		/// <summary>Gets the interval of <see cref="CodabixEntity" /> instances that owns the annotated member in milliseconds.</summary>
		public Int32 Interval
		{
			// An unset interval reads as 0. Use HasInterval to tell "not set" apart from an
			// explicit 0.
			get => _Interval.GetValueOrDefault();
			set => _Interval = value;
		}

		/// <summary>Gets the options used for storing the annotated member or type.</summary>
		public CodabixNodeHistoryOptions Options { get; set; }

		/// <summary>Gets the resolution for values of the annotated property in user-defined units.</summary>
		public Double Resolution
		{
			// An unset resolution reads as 0.0. HasResolution separates that from an explicit 0.0.
			get => _Resolution.GetValueOrDefault();
			set => _Resolution = value;
		}

		#endregion


		#region Properties - Implementation

		/// <summary>Returns a value indicating whether a custom <see cref="Interval" /> value is set.</summary>
		public Boolean HasInterval => _Interval.HasValue;

		/// <summary>Returns a value indicating whether a custom <see cref="Resolution" /> value is set.</summary>
		public Boolean HasResolution => _Resolution.HasValue;

		#endregion


		#region Fields

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private Int32? _Interval;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private Double? _Resolution;

		#endregion

	}
}
