using System;
using System.Collections;
using System.Collections.Generic;
using Codabix.EntityModel.Modules;

internal abstract partial class PluginModuleBase<TModule, TProvider>
{
    /// <summary>
    /// Creates the module service whose modules are the folder nodes below the system node <paramref name="identifier"/>.
    /// </summary>
    protected PluginModuleBase(Guid identifier)
        : base(identifier)
    {
    }

    /// <summary>
    /// The iterator of <see cref="GetPluginTypes"/>: the entity types of every <typeparamref name="TProvider"/> that the plugin host offers.
    /// States: 0 = not started, -3 = in the provider loop, -4 = in the type loop, 1 = suspended after a yield, -1 = done.
    /// </summary>
    private sealed partial class PluginTypeEnumerator
    {
        bool IEnumerator.MoveNext()
        {
            try
            {
                switch (this.state)
                {
                    case 0:
                        this.state = -1;
                        this.providerEnumerator = this.host.GetProviders<TProvider>().GetEnumerator();
                        this.state = -3;
                        goto NextProvider;

                    case 1:
                        this.state = -4;
                        goto NextType;

                    default:
                        return false;
                }

            NextType:
                if (this.typeEnumerator.MoveNext())
                {
                    this.current = this.typeEnumerator.Current;
                    this.state = 1;
                    return true;
                }

                this.DisposeTypeEnumerator();
                this.typeEnumerator = null;

            NextProvider:
                if (this.providerEnumerator.MoveNext())
                {
                    this.typeEnumerator = (this.providerEnumerator.Current.GetTypes() ?? Array.Empty<Type>()).GetEnumerator();
                    this.state = -4;
                    goto NextType;
                }

                this.DisposeProviderEnumerator();
                this.providerEnumerator = null;
                return false;
            }
            catch
            {
                ((IDisposable)this).Dispose();
                throw;
            }
        }

        void IDisposable.Dispose()
        {
            int currentState = this.state;

            if (currentState == -4 || currentState == 1)
            {
                this.DisposeTypeEnumerator();
            }

            if (currentState == -3 || currentState == -4 || currentState == 1)
            {
                this.DisposeProviderEnumerator();
            }

            this.state = -1;
        }
    }
}
