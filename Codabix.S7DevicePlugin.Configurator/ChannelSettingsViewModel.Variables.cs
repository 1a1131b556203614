using System.Linq;
using Codabix.S7DevicePlugin;
using IPS7Lnk.Advanced;

// The channel's variable commands: each change of the variables goes to the channel settings the file is written from.
internal sealed partial class ChannelSettingsViewModel
{
    public ChannelSettingsViewModel()
        : this(new S7PluginXSettings())
    {
    }

    public ChannelSettingsViewModel(string title)
        : this()
    {
        this.Title = title;
    }

    /// <summary>
    /// Gets the variable of the channel at the address of the type (a data block's object by its name), or adds one.
    /// </summary>
    public VariableViewModel AddOrGetVariableFor(PlcType type)
    {
        var variableType = Ui.TypeExtensions.ToVariableType(type.TypeCode);
        var variable = variableType == Ui.VariableType.Object
            ? this.variables.FirstOrDefault(v => v.IsObject && v.Name == type.Name)
            : this.variables.FirstOrDefault(v => !v.IsObject && v.Settings.Address.Equals(type.Address));

        if (variable == null)
        {
            var settings = new S7PluginDeviceVariableSettings(type.Name, (S7DeviceVariableType)variableType, type.Address?.ToString());
            if (type.Length != -1 && variableType != Ui.VariableType.Object)
            {
                settings.Length = type.Length;
            }

            variable = this.Add(settings);
        }

        return variable;
    }

    private VariableViewModel Add(S7PluginDeviceVariableSettings settings)
    {
        this.settings.Channel.Variables.Add(settings);
        var variable = new VariableViewModel(settings);
        this.variables.Add(variable);
        return variable;
    }

    private void AddVariable()
    {
        this.CurrentVariable = this.Add(new S7PluginDeviceVariableSettings("Variable" + (this.variables.Count + 1), S7DeviceVariableType.Byte, "DB1.DBB 0"));
    }

    private bool CanRemoveVariable(VariableViewModel variable)
    {
        return this.variables.Contains(variable);
    }

    private void RemoveVariable(VariableViewModel variable)
    {
        this.settings.Channel.Variables.Remove(variable.Settings);
        this.variables.Remove(variable);
        this.CurrentVariable = this.variables.FirstOrDefault();
    }

    private bool CanCopyVariable(VariableViewModel variable)
    {
        return this.variables.Contains(variable);
    }

    private void CopyVariable(VariableViewModel variable)
    {
        this.CurrentVariable = this.Add(variable.Settings.Copy(variable.Name + "_Copy"));
    }
}
