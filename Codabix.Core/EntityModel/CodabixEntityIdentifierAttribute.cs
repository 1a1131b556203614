using Lorvirix;

namespace Codabix.EntityModel
{
	/// <summary>Specifies the default <see cref="CodabixEntityBase.Identifier" /> of an annotated <see cref="CodabixEntity" />.</summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
	public class CodabixEntityIdentifierAttribute : Attribute
	{

		/// <summary>Creates a new instance of the <see cref="CodabixEntityIdentifierAttribute" /> class with specified arguments.</summary>
		/// <param name="value">The default value for <see cref="CodabixEntityBase.Identifier" /> as string.</param>
		/// <exception cref="ArgumentNullException"><paramref name="value" /> is null or an empty string.</exception>
		/// <exception cref="FormatException"><paramref name="value" /> has an invalid format.</exception>
		public CodabixEntityIdentifierAttribute(String value)
		{
			// The string is parsed once, here. A malformed value throws FormatException when the
			// attribute is instantiated, e.g. on reflection lookup, not at compile time.
			Guard.DenyNullOrEmpty(value, nameof(value));
			_Value = Guid.Parse(value);
		}


		#region Properties

		/// <summary>Gets the default <see cref="CodabixEntityBase.Identifier" /> identifier.</summary>
		public Guid Value => _Value;

		#endregion


		#region Fields

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private readonly Guid _Value;

		#endregion

	}
}
