using Lorvirix;

namespace Codabix.EntityModel
{
	/// <summary>Represents the settings used for loading node hierarchies as <see cref="CodabixEntity" /> instances.</summary>
	public partial class CodabixEntityLoadSettings
	{

		/// <summary>Creates a new instance of the <see cref="CodabixEntityLoadSettings" /> class with the default options.</summary>
		public CodabixEntityLoadSettings() : this(CodabixEntityLoadOptions.Default)
		{
		}

		/// <summary>Creates a new instance of the <see cref="CodabixEntityLoadSettings" /> class with specified options.</summary>
		/// <param name="options">A valid combination of the <see cref="CodabixEntityLoadOptions" /> enumeration.</param>
		public CodabixEntityLoadSettings(CodabixEntityLoadOptions options)
		{
			Options = options;
		}

		/// <summary>Creates a new instance of the <see cref="CodabixEntityLoadSettings" /> class as copy of an existing instance.</summary>
		/// <param name="original">The <see cref="CodabixEntityLoadSettings" /> instance used as source.</param>
		/// <exception cref="ArgumentNullException"><paramref name="original" /> is null.</exception>
		public CodabixEntityLoadSettings(CodabixEntityLoadSettings original)
		{
			Guard.DenyNull(original, nameof(original));

			Original = original;
			Options = original.Options;
		}


		#region Properties

		/// <summary>Gets the default <see cref="CodabixEntityLoadSettings" /> instance.</summary>
		public static readonly CodabixEntityLoadSettings Default = new();

		/// <summary>Gets or sets a valid combination of the <see cref="CodabixEntityLoadOptions" /> enumeration.</summary>
		public CodabixEntityLoadOptions Options { get; set; }

		/// <summary>Gets an optional reference to the original <see cref="CodabixEntityLoadSettings" /> instance.</summary>
		public CodabixEntityLoadSettings? Original { get; private set; }

		#endregion


		// Methods

		/// <summary>Creates and returns a copy of this <see cref="CodabixEntityLoadSettings" /> instance.</summary>
		public CodabixEntityLoadSettings Clone()
		{
			return new(Options) { Original = Original };
		}

		/// <summary>Determines whether the specified <see cref="CodabixEntityLoadOptions" /> value is set.</summary>
		/// <param name="options">The <see cref="CodabixEntityLoadOptions" /> values to check.</param>
		public Boolean IsEnabled(CodabixEntityLoadOptions options)
		{
			return (Options & options) == options;
		}

	}
}
