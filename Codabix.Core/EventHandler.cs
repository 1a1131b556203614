/*
 * Event handler delegate typed by sender, limited to classes, and by EventArgs.
 */
using System;

namespace Codabix
{
    public delegate void EventHandler<in TSender, in TEventArgs>(TSender sender, TEventArgs e) where TSender : class where TEventArgs : EventArgs;
}
