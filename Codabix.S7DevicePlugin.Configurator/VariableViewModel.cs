using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Lorvirix;
using Lorvirix.ComponentModel;
using IPS7Lnk.Advanced;
using Codabix.S7DevicePlugin;
using Ui;

/// <summary>
///     Setzt eine einzelne Variable eines Geräts in einem Ansichtsmodell um.
/// </summary>
sealed partial class VariableViewModel : ViewModel
{
	ICommand addVariableCommand;
	ICommand copyVariableCommand;
	VariableViewModel currentVariable;
	VariableViewModel parent;
	ICommand removeVariableCommand;
	S7PluginDeviceVariableSettings settings;
	VariableCollection variables;

	/// <summary>
	///     Initialisiert eine neue Instanz der <see cref="VariableViewModel" />-Klasse.
	/// </summary>
	/// <param name="settings">Die Einstellungen der zu repräsentierenden Variable.</param>
	public VariableViewModel(S7PluginDeviceVariableSettings settings)
	{
		Guard.DenyNull(settings, nameof(settings), false);

		this.settings = settings;
		this.variables = new VariableCollection(this);

		foreach (var variableSettings in settings.Variables)
		{
			this.variables.Add(new VariableViewModel(variableSettings));
		}

		this.variables.CollectionChanged += new NotifyCollectionChangedEventHandler(this.OnVariablesCollectionChanged);

		this.currentVariable = this.variables.FirstOrDefault();

		this.addVariableCommand = new RelayCommand(new Action(this.AddVariable), new Func<bool>(this.CanAddVariable));
		this.removeVariableCommand = new GenericRelayCommand<VariableViewModel>(new Action<VariableViewModel>(this.RemoveVariable), new Predicate<VariableViewModel>(this.CanRemoveVariable));
		this.copyVariableCommand = new GenericRelayCommand<VariableViewModel>(new Action<VariableViewModel>(this.CopyVariable), new Predicate<VariableViewModel>(this.CanCopyVariable));
	}

	/// <summary>
	///     Ruft die Adresse ab, an der sich die Variable in der Steuerung befindet, bzw. legt sie
	///     fest.
	/// </summary>
	public string Address
	{
		get
		{
			return this.settings.Address.ToString();
		}
		set
		{
			if (this.settings.Address.ToString() != value)
			{
				base.RaisePropertyChanging(nameof(this.Address));
				this.settings.Address = (PlcAddress)value;
				base.RaisePropertyChanged(nameof(this.Address));
			}
		}
	}

	/// <summary>
	///     Ruft einen Befehl zum Hinzufügen einer Untervariable zu der entsprechenden Variable ab.
	/// </summary>
	public ICommand AddVariableCommand
	{
		get { return this.addVariableCommand; }
	}

	/// <summary>
	///     Ruft einen Wert ab, der bestimmt, ob der Typ der Variable gewechselt werden darf.
	/// </summary>
	public bool CanChangeType
	{
		get
		{
			if (this.IsObject)
			{
				return this.variables.Count == 0;
			}

			return true;
		}
	}

	/// <summary>
	///     Ruft einen Befehl zum Kopieren der entsprechenden Variable ab.
	/// </summary>
	public ICommand CopyVariableCommand
	{
		get { return this.copyVariableCommand; }
	}

	/// <summary>
	///     Ruft die aktuell verwendete Untervariable der entsprechenden Variable ab bzw. legt sie fest.
	/// </summary>
	public VariableViewModel CurrentVariable
	{
		get { return this.currentVariable; }
		set
		{
			if (this.currentVariable != value)
			{
				base.RaisePropertyChanging(nameof(this.CurrentVariable));
				this.currentVariable = value;
				base.RaisePropertyChanged(nameof(this.CurrentVariable));
			}
		}
	}

	/// <summary>
	///     Ruft eine Beschreibung der Variable ab bzw. legt sie fest.
	/// </summary>
	public string Description
	{
		get { return this.settings.Description; }
		set
		{
			if (this.settings.Description != value)
			{
				base.RaisePropertyChanging(nameof(this.Description));
				this.settings.Description = value;
				base.RaisePropertyChanged(nameof(this.Description));
			}
		}
	}

	/// <summary>
	///     Ruft ab, ob die Daten der Variable als Array vorliegen, bzw. legt diese fest.
	/// </summary>
	public bool IsArray
	{
		get
		{
			return this.Length.HasValue && this.SupportsArray;
		}
		set
		{
			if (this.IsArray != value)
			{
				base.RaisePropertyChanging(nameof(this.IsArray));
				base.RaisePropertyChanging(nameof(this.Length));

				if (value)
				{
					this.Length = 0;
				}
				else
				{
					this.Length = null;
				}

				base.RaisePropertyChanged(nameof(this.Length));
				base.RaisePropertyChanged(nameof(this.IsArray));
			}
		}
	}

	/// <summary>
	///     Ruft ab, ob die Variable vom Typ "<see cref="VariableType.Object" />" bzw. ein
	///     Objekt ist.
	/// </summary>
	public bool IsObject
	{
		get { return this.Type == VariableType.Object; }
	}

	/// <summary>
	///     Ruft die Länge der Variable bzw. der einzelnen Array-Elemente ab, bzw. legt sie fest.  Dieser Wert
	///     kann nur den Wert "<c>null</c>" haben, wenn die Variable kein Array ist.
	/// </summary>
	public int? Length
	{
		get { return this.settings.Length; }
		set
		{
			if (this.settings.Length != value)
			{
				base.RaisePropertyChanging(nameof(this.Length));
				this.settings.Length = value;
				base.RaisePropertyChanged(nameof(this.Length));
			}
		}
	}

	/// <summary>
	///     Ruft die maximale Länge der Variable bzw. der einzelnen Array-Elemente ab.
	/// </summary>
	public int MaxLength
	{
		get
		{
			if (this.Type == VariableType.String)
			{
				return 254;
			}

			return 65535;
		}
	}

	/// <summary>
	///     Ruft die minimale Länge der Variable bzw. der einzelnen Array-Elemente ab.
	/// </summary>
	public int MinLength
	{
		get
		{
			if (this.Type == VariableType.String)
			{
				return 0;
			}

			return 0;
		}
	}

	/// <summary>
	///     Ruft den Namen der Variable bzw. legt diesen fest.
	/// </summary>
	public string Name
	{
		get { return this.settings.Name; }
		set
		{
			if (this.settings.Name != value)
			{
				base.RaisePropertyChanging(nameof(this.Name));
				this.settings.Name = value;
				base.RaisePropertyChanged(nameof(this.Name));
			}
		}
	}

	/// <summary>
	///     Ruft die übergeordnete Variable der entsprechenden Variable ab bzw. legt diese fest.
	/// </summary>
	public VariableViewModel Parent
	{
		get { return this.parent; }
		set
		{
			if (this.parent != value)
			{
				base.RaisePropertyChanging(nameof(this.Parent));

				if (this.parent != null)
				{
					if (this.parent.variables.Contains(this))
					{
						this.parent.variables.Remove(this);
					}
				}

				this.parent = value;

				if (this.parent != null)
				{
					if (!this.parent.variables.Contains(this))
					{
						this.parent.variables.Add(this);
					}
				}

				base.RaisePropertyChanged(nameof(this.Parent));
			}
		}
	}

	/// <summary>
	///     Ruft einen Befehl zum Entfernen der entsprechenden Variable ab.
	/// </summary>
	public ICommand RemoveVariableCommand
	{
		get { return this.removeVariableCommand; }
	}

	/// <summary>
	///     Ruft die Einstellungen der Variable ab.
	/// </summary>
	public S7PluginDeviceVariableSettings Settings
	{
		get { return this.settings; }
	}

	/// <summary>
	///     Ruft ab, ob der Typ der Variable Arrays unterstützt.
	/// </summary>
	public bool SupportsArray
	{
		get
		{
			return this.Type.IsSupportedArrayType();
		}
	}

	/// <summary>
	///     Ruft ab, ob der Typ der Variable Längen unterstützt.
	/// </summary>
	public bool SupportsLength
	{
		get
		{
			if (this.IsArray)
			{
				return true;
			}

			if (this.Type == VariableType.String)
			{
				return true;
			}

			if (this.Type == VariableType.S5String)
			{
				return true;
			}

			return false;
		}
	}

	/// <summary>
	///     Ruft den Typ der Variable bzw. legt ihn fest.
	/// </summary>
	public VariableType Type
	{
		get { return (VariableType)this.settings.Type; }
		set
		{
			if ((VariableType)this.settings.Type != value)
			{
				base.RaisePropertyChanging(nameof(this.Type));
				base.RaisePropertyChanging(nameof(this.SupportsLength));
				base.RaisePropertyChanging(nameof(this.Length));
				base.RaisePropertyChanging(nameof(this.SupportsArray));

				if (this.Type == VariableType.String || this.Type == VariableType.S5String)
				{
					this.Length = null;
				}

				if (value == VariableType.String)
				{
					this.IsArray = false;
					this.Length = 254;
				}
				else if (value == VariableType.S5String)
				{
					this.IsArray = false;
					this.Length = 32;
				}

				this.settings.Type = (S7DeviceVariableType)value;

				base.RaisePropertyChanged(nameof(this.Type));
				base.RaisePropertyChanged(nameof(this.SupportsLength));
				base.RaisePropertyChanged(nameof(this.Length));
				base.RaisePropertyChanged(nameof(this.SupportsArray));
			}
		}
	}

	/// <summary>
	///     Ruft die unterstellten Variablen der entsprechenden Variablen ab.
	/// </summary>
	public VariableCollection Variables
	{
		get { return this.variables; }
	}
}
