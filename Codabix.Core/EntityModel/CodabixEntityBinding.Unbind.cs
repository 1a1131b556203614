using System;

namespace Codabix.EntityModel;

public partial class CodabixEntityBinding
{
    /// <summary>
    /// Initializes a new instance of the <see cref="CodabixEntityBinding"/> class with the default source and mode.
    /// </summary>
    /// <param name="entity">The <see cref="ICodabixEntity"/> owning this <see cref="CodabixEntityBinding"/>.</param>
    /// <exception cref="ArgumentNullException"><paramref name="entity"/> is <c>null</c>.</exception>
    public CodabixEntityBinding(ICodabixEntity entity)
        : this(entity, CodabixEntityBindingSource.Default, CodabixEntityBindingMode.Default)
    {
    }

    /// <summary>
    /// Unbinds the <see cref="ICodabixEntity"/> owning this <see cref="CodabixEntityBinding"/> from its service and node.
    /// </summary>
    public void Unbind()
    {
        if (!this.IsBound)
        {
            return;
        }

        this.Suspend(true);
        try
        {
            this.TryGetEntity(out ICodabixEntity? entity);
            entity?.BeginInit();
            try
            {
                this.OnUnbound(EventArgs.Empty);
            }
            finally
            {
                entity?.EndInit();

                this.service = null;
                this.node = null;
                this.nodePath = null;
            }
        }
        finally
        {
            this.Resume(true);
        }
    }
}
