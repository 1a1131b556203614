internal sealed partial class ViewSettings
{
    private string version;
    private int annotation;

    private int library;
    private ConfigSection properties;
    private int scheme;

    public ViewSettings()
    {
        version = ResourceStrings.GetString(-1055687900);
        library = 0;
        annotation = 2;
        scheme = 0;
    }

    public ViewSettings(ConfigSection properties) : this()
    {
        LabeledValue property = properties.FindEntry(ResourceStrings.GetString(-1055687885));

        if (property != null)
        {
            if (property.GetValue() is string version)
            {
                this.version = version;
            }
        }
        property = properties.FindEntry(ResourceStrings.GetString(-1055687933));
        if (property != null)
        {
            if (property.GetValue() is int library)
            {
                this.library = library;
            }
        }
        property = properties.FindEntry(ResourceStrings.GetString(-1055687914));
        if (property != null)
        {
            if (property.GetValue() is int annotation)
            {
                this.annotation = annotation;
            }
        }
        property = properties.FindEntry(ResourceStrings.GetString(-1055687827));
        if (property != null)
        {
            if (property.GetValue() is int scheme)
            {
                this.scheme = scheme;
            }
        }
        this.properties = properties;
    }
}
