using System.Collections.Specialized;
using System.Linq;
using Codabix.S7DevicePlugin;
using Ui;

// The sub variable commands of a variable (of type Object): the sub variables' settings follow the view model's collection.
sealed partial class VariableViewModel
{
    // AddVariableCommand
    private void AddVariable()
    {
        var settings = new S7PluginDeviceVariableSettings("Variable" + (this.variables.Count + 1), S7DeviceVariableType.Byte, "DB1.DBB 0");
        var variable = new VariableViewModel(settings);
        this.variables.Add(variable);
        this.CurrentVariable = variable;
    }

    // CopyVariableCommand
    private void CopyVariable(VariableViewModel variable)
    {
        var copy = new VariableViewModel(variable.settings.Copy(variable.Name + "_Copy"));
        this.variables.Add(copy);
        this.CurrentVariable = copy;
    }

    // RemoveVariableCommand
    private void RemoveVariable(VariableViewModel variable)
    {
        this.variables.Remove(variable);
        this.CurrentVariable = this.variables.FirstOrDefault();
    }

    // only an object holds sub variables
    private bool CanAddVariable()
    {
        return this.IsObject;
    }

    private bool CanRemoveVariable(VariableViewModel variable)
    {
        return this.variables.Contains(variable);
    }

    private bool CanCopyVariable(VariableViewModel variable)
    {
        return this.variables.Contains(variable);
    }

    // the variables' collection changed: the settings take the same change
    private void OnVariablesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        this.settings.Variables.Clear();
        foreach (var variable in this.variables)
        {
            this.settings.Variables.Add(variable.settings);
        }

        base.RaisePropertyChanged(nameof(this.CanChangeType));
    }
}
