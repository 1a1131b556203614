using System;

namespace Codabix.Engine.Licensing
{
    /// <summary>
    /// The exception that reports that the codabix engine licence is missing or not valid
    /// (<see cref="CodabixEngine.TestLicense"/>, <see cref="CodabixEngine.StartEngine"/>).
    /// </summary>
    public class CodabixEngineLicenseException : Exception
    {
        public CodabixEngineLicenseException(string message)
            : base(message)
        {
        }

        public CodabixEngineLicenseException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
