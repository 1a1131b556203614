namespace Codabix.Engine
{
    /// <summary>
    /// The life-cycle state of the codabix engine (<see cref="CodabixEngine.StartEngine"/>, <see cref="CodabixEngine.StopEngine"/>).
    /// </summary>
    internal enum CodabixEngineStatus
    {
        /// <summary>The engine is not running (the initial state).</summary>
        Disposed = 0,

        /// <summary><see cref="CodabixEngine.StartEngine"/> is running.</summary>
        Starting,

        /// <summary>The engine runs.</summary>
        Started,

        /// <summary><see cref="CodabixEngine.StopEngine"/> is running.</summary>
        Stopping,
    }
}
