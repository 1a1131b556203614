/*
 * Wizard control offering a fixed list of string entries and an optional placeholder text.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace Codabix.NodeConfiguration.ContextMenu
{
    public sealed class CodabixContextMenuWizardUIComboboxControl : CodabixContextMenuWizardUIControl
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string? placeholder;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IReadOnlyList<string> entries;

        public string? Placeholder => placeholder;

        public IReadOnlyList<string> Entries => entries;

        public CodabixContextMenuWizardUIComboboxControl(IReadOnlyList<string> entries, string? placeholder = null)
        {
            // The list reference is kept exactly as passed, with no null check.
            this.entries = entries;
            this.placeholder = placeholder;
        }
    }
}
