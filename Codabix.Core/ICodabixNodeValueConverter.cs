using System;

namespace Codabix
{
    // Please keep this interface for backward compatibility!
    public interface ICodabixNodeValueConverter
    {
        /// <summary>
        /// One method serves both directions; writeFromDevice tells them apart.
        /// </summary>
        public CodabixNodeValue Convert(CodabixNodeValue value, Boolean writeFromDevice);
    }
}
