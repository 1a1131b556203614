using Lorvirix;

namespace Codabix.EntityModel
{
	/// <summary>Represents the settings used for merging views with nodes.</summary>
	public partial class CodabixEntityMergeSettings
	{

		/// <summary>Creates a new instance of the <see cref="CodabixEntityMergeSettings" /> class merging both the entity and the store.</summary>
		public CodabixEntityMergeSettings() : this(CodabixEntityMergeTargets.Both)
		{
		}

		/// <summary>Creates a new instance of the <see cref="CodabixEntityMergeSettings" /> class with specified options.</summary>
		/// <param name="targets">The <see cref="CodabixEntityMergeTargets" /> enumeration value to set.</param>
		public CodabixEntityMergeSettings(CodabixEntityMergeTargets targets)
		{
			Targets = targets;

			var loads = new CodabixEntityLoadSettings();
			var saves = new CodabixEntitySaveSettings();

			if (IsEnabled(CodabixEntityMergeTargets.Store))
			{
				// default merge behavior for node stores
				if (!saves.IsEnabled(CodabixEntitySaveOptions.UpdateIfExists))
					saves.Options |= CodabixEntitySaveOptions.UpdateIfExists;

				if (!saves.IsEnabled(CodabixEntitySaveOptions.UpdateIfModified))
					saves.Options |= CodabixEntitySaveOptions.UpdateIfModified;
			}

			LoadSettings = loads;
			SaveSettings = saves;
		}

		/// <summary>Creates a new instance of the <see cref="CodabixEntityMergeSettings" /> class as copy of an existing instance. All original settings will be overwritten by the specified <paramref name="original" />.</summary>
		/// <param name="original">The <see cref="CodabixEntityMergeSettings" /> instance used as source.</param>
		/// <exception cref="ArgumentNullException"><paramref name="original" /> is null.</exception>
		public CodabixEntityMergeSettings(CodabixEntityMergeSettings original)
		{
			Guard.DenyNull(original, nameof(original));

			Targets = original.Targets;
			LoadSettings = new CodabixEntityLoadSettings(original.LoadSettings);
			SaveSettings = new CodabixEntitySaveSettings(original.SaveSettings);
		}


		#region Properties

		/// <summary>Gets the default <see cref="CodabixEntityMergeSettings" /> instance.</summary>
		public static readonly CodabixEntityMergeSettings Default = new();

		/// <summary>Gets or sets the <see cref="CodabixEntityLoadSettings" /> instance used for loading nodes.</summary>
		public CodabixEntityLoadSettings LoadSettings { get; set; }

		/// <summary>Gets or sets the <see cref="CodabixEntitySaveSettings" /> instance used for storing nodes.</summary>
		public CodabixEntitySaveSettings SaveSettings { get; set; }

		/// <summary>Gets or sets the <see cref="CodabixEntityMergeTargets" /> enumeration value.</summary>
		public CodabixEntityMergeTargets Targets { get; set; }
		
		#endregion


		// Methods

		/// <summary>Creates and returns a copy of this <see cref="CodabixEntityMergeSettings" /> instance.</summary>
		public CodabixEntityMergeSettings Clone()
		{
			return new(Targets) { LoadSettings = LoadSettings.Clone(), SaveSettings = SaveSettings.Clone() };
		}

		/// <summary>Determines whether the specified <see cref="CodabixEntityLoadOptions" /> value is set.</summary>
		/// <param name="options">The <see cref="CodabixEntityLoadOptions" /> values to check.</param>
		public Boolean IsEnabled(CodabixEntityLoadOptions options)
		{
			return LoadSettings.IsEnabled(options);
		}

		/// <summary>Determines whether the specified <see cref="CodabixEntityMergeTargets" /> value is set.</summary>
		/// <param name="targets">The <see cref="CodabixEntityMergeTargets" /> enumeration value to check.</param>
		public Boolean IsEnabled(CodabixEntityMergeTargets targets)
		{
			return (Targets & targets) == targets;
		}

		/// <summary>Determines whether the specified <see cref="CodabixEntitySaveOptions" /> value is set.</summary>
		/// <param name="options">The <see cref="CodabixEntitySaveOptions" /> value to check.</param>
		public Boolean IsEnabled(CodabixEntitySaveOptions options)
		{
			return SaveSettings.IsEnabled(options);
		}

	}
}
