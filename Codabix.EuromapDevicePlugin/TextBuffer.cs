/*
 * Mutable struct describing a span of text with a format, completeness flag and surrounding prefix
 * and suffix. Its fields are hidden from debugger views.
 */
using System.Diagnostics;

internal partial struct TextBuffer
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string m_text;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private TextFormat m_format;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int m_offset;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int m_length;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool m_complete;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string m_prefix;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string m_suffix;

    /// <summary>
    /// Returns what BuildText assembles from these fields rather than the raw text field.
    /// </summary>
    public override string ToString()
    {
        return this.BuildText();
    }
}
