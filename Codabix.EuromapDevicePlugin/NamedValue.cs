using System;

/// <summary>
/// Defines the typical base implementation for a named value.
/// </summary>
internal abstract partial class NamedValue
{
    private readonly string m_name;
    private readonly DateTime? m_time;
    private readonly string m_parameterName;
    private readonly Kind? m_kind;
    private readonly object m_value;

    public abstract string Describe();

    /// <summary>
    /// Creates a new instance with any value.
    /// </summary>
    /// <param name="name">The name of the parameter.</param>
    public NamedValue(string name)
    {
        Lorvirix.Guard.DenyNullOrEmpty(name, nameof(name));

        this.m_name = name;
        this.m_value = null;
        this.m_kind = null;
        this.m_parameterName = null;
        this.m_time = null;
    }

    /// <summary>
    /// Creates a new instance for the specified time.
    /// </summary>
    /// <param name="name">The name of the parameter.</param>
    /// <param name="time">The time of the value.</param>
    public NamedValue(string name, DateTime time) : this(name)
    {
        this.m_time = time;
    }

    /// <summary>
    /// Creates a new instance for the specified value.
    /// </summary>
    /// <param name="name">The name of the parameter.</param>
    /// <param name="parameterName">The name of the parameter compared.</param>
    /// <param name="kind">The kind of the value.</param>
    /// <param name="value">The value of the change request.</param>
    public NamedValue(string name, string parameterName, Kind kind, object value)
        : this(name)
    {
        this.m_value = value;
        this.m_kind = kind;
        this.m_parameterName = parameterName;
        this.m_time = null;
    }
}
