namespace Codabix.EntityModel.Modules
{
    /// <summary>
    /// Defines the different control sequences that a module channel can pass through during the execution of a
    /// control action.
    /// </summary>
    [CodabixType(Name = "ChannelControlSequence", DisplayName = "Channel Control Sequence",
        Description = "Defines the different control sequences that a module channel can pass through during " +
                      "the execution of a control action.")]
    public enum CodabixModuleChannelControlSequence
    {
        /// <summary>
        /// The module channel has performed the Stop action.
        /// </summary>
        [CodabixTypeValue(Name = "Stopped", DisplayName = "Stopped",
            Description = "The module channel has performed the Stop action.")]
        Stopped = 0,

        /// <summary>
        /// The module channel is about to perform the Stop action.
        /// </summary>
        [CodabixTypeValue(Name = "Stopping", DisplayName = "Stopping",
            Description = "The module channel is about to perform the Stop action.")]
        Stopping = 1,

        /// <summary>
        /// The module channel has performed the Start action.
        /// </summary>
        [CodabixTypeValue(Name = "Started", DisplayName = "Started",
            Description = "The module channel has performed the Start action.")]
        Started = 2,

        /// <summary>
        /// The module channel is about to perform the Start action.
        /// </summary>
        [CodabixTypeValue(Name = "Starting", DisplayName = "Starting",
            Description = "The module channel is about to perform the Start action.")]
        Starting = 3
    }
}
