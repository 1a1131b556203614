/*
 * Holds a set of save option flags and, for settings copied from other settings, a link to the
 * source they came from. A new settings object starts from CodabixEntitySaveOptions.Default unless
 * flags are given. Options is read and written freely, and IsEnabled tests it bit by bit.
 */
namespace Codabix.EntityModel
{
    public partial class CodabixEntitySaveSettings
    {
        private CodabixEntitySaveOptions options;

        private CodabixEntitySaveSettings original;

        public CodabixEntitySaveSettings()
            : this(CodabixEntitySaveOptions.Default)
        {
        }

        public CodabixEntitySaveSettings(CodabixEntitySaveOptions options)
        {
            this.Options = options;
        }

        public CodabixEntitySaveSettings(CodabixEntitySaveSettings original)
        {
            Lorvirix.Guard.DenyNull(original, nameof(original));
            // The copy constructor records the passed settings themselves as Original, so a chain
            // of copies can be followed back one step at a time.
            this.SetOriginal(original);
            this.Options = original.Options;
        }

        public static readonly CodabixEntitySaveSettings Default = new();

        public CodabixEntitySaveOptions Options
        {
            get => this.options;
            set => this.options = value;
        }

        public CodabixEntitySaveSettings Original => this.original;

        private void SetOriginal(CodabixEntitySaveSettings original)
        {
            this.original = original;
        }

        public CodabixEntitySaveSettings Clone()
        {
            var clone = new CodabixEntitySaveSettings(this.Options);
            // Unlike the copy constructor, Clone passes on this instance's own Original rather
            // than pointing at this instance, so a clone of a copy shares the copy's source.
            clone.SetOriginal(Original);
            return clone;
        }

        public bool IsEnabled(CodabixEntitySaveOptions options)
        {
            // True only when every bit in the argument is set in Options. With Options A|B, asking
            // for A is true and asking for A|C is false. Asking for no flags (zero) is always
            // true.
            return (this.Options & options) == options;
        }
    }
}
