namespace Codabix.NodeConfiguration
{
    public enum CodabixNodeConfigurationType
    {
        Unknown = 0,

        Textbox = 1,

        PasswordTextbox = 2,

        NumericTextbox = 3,

        Combobox = 4,

        Checkbox = 5,

        // Names under which the engine asks for the same types.
        String = Textbox,

        Password = PasswordTextbox,

        Number = NumericTextbox,

        Enum = Combobox,

        Boolean = Checkbox,
    }
}
