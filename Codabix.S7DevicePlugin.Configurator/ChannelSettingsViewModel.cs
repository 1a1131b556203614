/*
 * Exposes one S7 channel's settings to a WPF view. Most properties read and write straight through
 * to Settings.Channel.Settings, raising PropertyChanging before each write and PropertyChanged
 * after it, and only when the value differs. The constructor wraps each configured variable in a
 * VariableViewModel inside Variables, makes the first one CurrentVariable and seeds
 * CurrentVariables with it, then builds the add, remove and copy commands. FilePath and Title live
 * only in this view model, not in the settings, and a non-null FilePath also renames Title.
 */
using System.IO;
using System.Linq;
using System.Windows.Input;
using Codabix.S7DevicePlugin;
using Lorvirix;
using Lorvirix.ComponentModel;

internal sealed partial class ChannelSettingsViewModel : ViewModel
{
    /// <summary>
    /// Null until it is set; it is never read from the settings object.
    /// </summary>
    private string filePath;
    private string title;
    private ICommand addVariableCommand;
    private ICommand copyVariableCommand;
    private VariableViewModel currentVariable;
    private VariableCollection currentVariables;
    private ICommand removeVariableCommand;
    private S7PluginXSettings settings;
    private VariableCollection variables;

    public ChannelSettingsViewModel(S7PluginXSettings settings)
    {
        Guard.DenyNull(settings, nameof(settings), false);
        this.settings = settings;
        // Starting caption until a non-null FilePath replaces it with the file name.
        this.title = "Untitled";

        // Built with the parameterless constructor, so its owner is null and InsertItem sets each
        // variable added here to Parent null.
        this.variables = new VariableCollection();
        foreach (S7PluginDeviceVariableSettings variable in settings.Channel.Variables)
        {
            this.variables.Add(new VariableViewModel(variable));
        }

        // Null when the channel has no variables; CurrentVariables then starts empty instead of
        // holding a null entry.
        this.currentVariable = this.variables.FirstOrDefault();
        this.currentVariables = new VariableCollection();
        if (this.currentVariable != null)
        {
            // CurrentVariables has no owner either, so this second insertion leaves the variable's
            // Parent null.
            this.currentVariables.Add(this.currentVariable);
        }

        this.addVariableCommand = new RelayCommand(AddVariable);
        // Unlike the add command, remove and copy are typed on VariableViewModel, and each is
        // paired with its own CanRemove or CanCopy check.
        this.removeVariableCommand = new GenericRelayCommand<VariableViewModel>(RemoveVariable, CanRemoveVariable);
        this.copyVariableCommand = new GenericRelayCommand<VariableViewModel>(CopyVariable, CanCopyVariable);
    }

    public ICommand AddVariableCommand
    {
        get { return this.addVariableCommand; }
    }

    public string Address
    {
        get { return this.settings.Channel.Settings.Address; }
        set
        {
            if (this.settings.Channel.Settings.Address != value)
            {
                RaisePropertyChanging(nameof(Address));
                this.settings.Channel.Settings.Address = value;
                RaisePropertyChanged(nameof(Address));
            }
        }
    }

    public Ui.ChannelType ChannelType
    {
        // The UI enum and the settings enum are converted by plain casts, so both must keep the
        // same underlying numbers; a value with no matching member passes through unchanged.
        get { return (Ui.ChannelType)this.settings.Channel.Settings.ChannelType; }
        set
        {
            if (this.settings.Channel.Settings.ChannelType != (S7DeviceChannelChannelType)value)
            {
                RaisePropertyChanging(nameof(ChannelType));
                this.settings.Channel.Settings.ChannelType = (S7DeviceChannelChannelType)value;
                RaisePropertyChanged(nameof(ChannelType));
            }
        }
    }

    public ICommand CopyVariableCommand
    {
        get { return this.copyVariableCommand; }
    }

    public VariableViewModel CurrentVariable
    {
        get { return this.currentVariable; }
        set
        {
            // Compares by reference and changes only the field; this setter does not update
            // CurrentVariables.
            if (this.currentVariable != value)
            {
                RaisePropertyChanging(nameof(CurrentVariable));
                this.currentVariable = value;
                RaisePropertyChanged(nameof(CurrentVariable));
            }
        }
    }

    public VariableCollection CurrentVariables
    {
        get { return this.currentVariables; }
    }

    public Ui.DateTimeInterpretation DateTimeInterpretation
    {
        get { return (Ui.DateTimeInterpretation)this.settings.Channel.Settings.DateTimeInterpretation; }
        set
        {
            if (this.settings.Channel.Settings.DateTimeInterpretation != (S7DeviceChannelDateTimeInterpretation)value)
            {
                RaisePropertyChanging(nameof(DateTimeInterpretation));
                this.settings.Channel.Settings.DateTimeInterpretation = (S7DeviceChannelDateTimeInterpretation)value;
                RaisePropertyChanged(nameof(DateTimeInterpretation));
            }
        }
    }

    public Ui.DeviceType DeviceType
    {
        get { return (Ui.DeviceType)this.settings.Channel.Settings.DeviceType; }
        set
        {
            if (this.settings.Channel.Settings.DeviceType != (S7DeviceChannelDeviceType)value)
            {
                RaisePropertyChanging(nameof(DeviceType));
                this.settings.Channel.Settings.DeviceType = (S7DeviceChannelDeviceType)value;
                RaisePropertyChanged(nameof(DeviceType));
            }
        }
    }

    public string FilePath
    {
        get { return this.filePath; }
        set
        {
            if (this.filePath != value)
            {
                RaisePropertyChanging(nameof(FilePath));
                this.filePath = value;
                RaisePropertyChanged(nameof(FilePath));

                // A null path leaves the previous Title in place. Otherwise Title becomes just the
                // file name, so C:\plc\line1.xml gives "line1.xml", and Title's own setter raises
                // its notifications.
                if (value != null)
                {
                    Title = Path.GetFileName(value);
                }
            }
        }
    }

    public string Title
    {
        get { return this.title; }
        set
        {
            // Title is the only string property here that runs a null guard; FilePath and Address
            // accept null.
            Guard.DenyNull(value, nameof(value), false);
            if (this.title != value)
            {
                RaisePropertyChanging(nameof(Title));
                this.title = value;
                RaisePropertyChanged(nameof(Title));
            }
        }
    }

    public bool IsSimulation
    {
        get { return this.settings.Channel.Settings.IsSimulation; }
        set
        {
            if (this.settings.Channel.Settings.IsSimulation != value)
            {
                RaisePropertyChanging(nameof(IsSimulation));
                this.settings.Channel.Settings.IsSimulation = value;
                RaisePropertyChanged(nameof(IsSimulation));
            }
        }
    }

    public int Rack
    {
        get { return this.settings.Channel.Settings.Rack; }
        set
        {
            if (this.settings.Channel.Settings.Rack != value)
            {
                RaisePropertyChanging(nameof(Rack));
                this.settings.Channel.Settings.Rack = value;
                RaisePropertyChanged(nameof(Rack));
            }
        }
    }

    public ICommand RemoveVariableCommand
    {
        get { return this.removeVariableCommand; }
    }

    /// <summary>
    /// Returns the same object the constructor received, so edits made through this view model show
    /// up in it directly.
    /// </summary>
    public S7PluginXSettings Settings
    {
        get { return this.settings; }
    }

    public int Slot
    {
        get { return this.settings.Channel.Settings.Slot; }
        set
        {
            if (this.settings.Channel.Settings.Slot != value)
            {
                RaisePropertyChanging(nameof(Slot));
                this.settings.Channel.Settings.Slot = value;
                RaisePropertyChanged(nameof(Slot));
            }
        }
    }

    public bool SolveSiemensPduBug
    {
        get { return this.settings.Channel.Settings.SolveSiemensPduBug; }
        set
        {
            if (this.settings.Channel.Settings.SolveSiemensPduBug != value)
            {
                RaisePropertyChanging(nameof(SolveSiemensPduBug));
                this.settings.Channel.Settings.SolveSiemensPduBug = value;
                RaisePropertyChanged(nameof(SolveSiemensPduBug));
            }
        }
    }

    /// <summary>
    /// Holds view models created once at construction; this getter does not rebuild them from
    /// Settings.Channel.Variables.
    /// </summary>
    public VariableCollection Variables
    {
        get { return this.variables; }
    }
}
