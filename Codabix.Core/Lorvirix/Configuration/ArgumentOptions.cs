using System;

namespace Lorvirix.Configuration
{
    /// <summary>
    /// Options of an argument defined by the <see cref="ArgumentOptionsAttribute"/>.
    /// </summary>
    [Flags]
    public enum ArgumentOptions
    {
        /// <summary>
        /// No options: the argument is public.
        /// </summary>
        None = 0,

        /// <summary>
        /// The argument is for internal use and not listed to users.
        /// </summary>
        Internal = 1,
    }
}
