// Compile-only stand-in for System.Windows.Interactivity (Blend's behaviours for WPF), which no package registry serves here:
// a behaviour attached to an element of type T (Attach/Detach call OnAttached/OnDetaching). Only what the S7 configurator (Codabix.S7DevicePlugin.Configurator) calls.
namespace System.Windows.Interactivity
{
    public abstract class Behavior<T> : DependencyObject where T : DependencyObject
    {
        protected T AssociatedObject { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            this.AssociatedObject = (T)dependencyObject;
            this.OnAttached();
        }

        public void Detach()
        {
            this.OnDetaching();
            this.AssociatedObject = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }
    }
}
