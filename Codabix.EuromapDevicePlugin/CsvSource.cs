/*
 * CSV settings bound to a device config. A null encoding falls back to UTF-8, and the separator, a
 * comma by default, is applied through SetSeparator.
 */
using System.Text;

internal sealed partial class CsvSource
{
    private readonly Encoding m_encoding;
    private readonly DeviceConfig m_config;
    private char m_separator;
    private EvaluationContext m_context;
    private JobPriority m_priority;

    public CsvSource(DeviceConfig config, Encoding encoding = null, char separator = ',')
    {
        this.m_config = config;
        this.m_encoding = encoding ?? Encoding.UTF8;
        this.SetSeparator(separator);
    }
}
