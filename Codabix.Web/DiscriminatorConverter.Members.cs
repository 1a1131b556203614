// Members of DiscriminatorConverter that its callers use beside the ones declared in DiscriminatorConverter.cs.

internal sealed partial class DiscriminatorConverter
{
    public DiscriminatorConverter(string discriminatorName) : base(discriminatorName)
    {
    }

    private sealed partial class DiscriminatorHolder
    {
        /// <summary>
        /// Whether <paramref name="attribute"/> is the type mapping of <see cref="TargetType"/>.
        /// </summary>
        public bool IsMatch(object attribute) => attribute is TypeMappingAttribute mapping && mapping.MappedType == TargetType;
    }
}
