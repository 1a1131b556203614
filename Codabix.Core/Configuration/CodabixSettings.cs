/*
 * Base for settings objects that carry a change type and a version through a CodabixSettingsData
 * store: Read pulls both in, Write pushes them out, and Apply copies them from another instance.
 * Derived types extend these virtual methods, and Clone throws NotSupportedException unless it is
 * overridden.
 */
using System;
using System.Diagnostics;

namespace Codabix.Configuration
{
    public abstract partial class CodabixSettings
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CodabixSettingsChangeType changeType;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Version? version;

        protected CodabixSettings()
        {
        }

        /// <summary>
        /// Read is virtual, so a derived override runs here before the derived constructor's own
        /// body.
        /// </summary>
        protected CodabixSettings(CodabixSettingsData data) : this()
        {
            Lorvirix.Guard.DenyNull(data, nameof(data));
            Read(data);
        }

        public CodabixSettingsChangeType ChangeType
        {
            get => changeType;
            set => changeType = value;
        }

        public Version? Version
        {
            get => version;
            set => version = value;
        }

        public virtual void Apply(CodabixSettings settings)
        {
            Lorvirix.Guard.DenyNull(settings, nameof(settings));
            changeType = settings.changeType;
            version = settings.version;
        }

        public virtual CodabixSettings Clone()
        {
            throw new NotSupportedException();
        }

        public virtual void Read(CodabixSettingsData data)
        {
            Lorvirix.Guard.DenyNull(data, nameof(data));
            // If ChangeType is missing, the current field value serves as the default and is kept.
            changeType = data.GetValue(nameof(ChangeType), changeType);

            string? versionString = data.GetValue<string?>(nameof(Version), null);
            // If Version is absent, the field is left untouched; if the text is present but cannot
            // be parsed, the field is reset to null.
            if (versionString != null)
            {
                if (!System.Version.TryParse(versionString, out version))
                {
                    version = null;
                }
            }
        }

        public virtual void Write(CodabixSettingsData data)
        {
            Lorvirix.Guard.DenyNull(data, nameof(data));

            // None is not stored: the key is cleared, and Read then keeps the field's existing
            // value.
            if (changeType == CodabixSettingsChangeType.None)
            {
                data.ClearValue(nameof(ChangeType));
            }
            else
            {
                data.SetValue(nameof(ChangeType), changeType);
            }

            if (version == null)
            {
                data.ClearValue(nameof(Version));
            }
            else
            {
                // Only major and minor are written, so 1.2.3 is stored as "1.2" and reads back as
                // 1.2.
                data.SetValue(nameof(Version), version.ToString(2));
            }
        }
    }
}
