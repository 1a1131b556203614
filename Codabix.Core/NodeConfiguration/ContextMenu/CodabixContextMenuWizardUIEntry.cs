/*
 * Mutable struct pairing a wizard control with an optional title and a flag saying whether that
 * title is HTML. A default value has a null title and a null control.
 */
using System.Diagnostics;

namespace Codabix.NodeConfiguration.ContextMenu
{
    public struct CodabixContextMenuWizardUIEntry
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string? title;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool titleIsHtml;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CodabixContextMenuWizardUIControl control;

        public string? Title { get => title; set => title = value; }

        public bool TitleIsHtml { get => titleIsHtml; set => titleIsHtml = value; }

        public CodabixContextMenuWizardUIControl Control { get => control; set => control = value; }
    }
}
