using System;
using System.Collections.Generic;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules.Device;
using Codabix.Plugin;

namespace Codabix.S7DevicePlugin
{
    [CodabixPlugin("4a3f7d2c-9b61-4e0f-8c2d-5e7a1b3c9d40")]
    public sealed class S7Plugin : CodabixPlugin, ICodabixDeviceProvider, ICodabixEntityTypeProvider
    {
        private static S7Plugin? instance;

        internal static S7Plugin GetInstance() => instance ?? throw new InvalidOperationException("The S7 plugin is not running.");

        IEnumerable<Type> ICodabixEntityTypeProvider.GetTypes()
        {
            yield return typeof(S7Device);
        }

        protected override void StartCore()
        {
            instance = this;
            base.StartCore();
        }
    }

    [CodabixDevice("S7 Device")]
    [CodabixEntity(Name = "S7 Device")]
    [CodabixEntityIdentifier("b6f0e3a1-2c47-4d8e-9a15-7f3c2e8d4b61")]
    internal sealed class S7Device : CodabixDevice<S7DeviceChannel>
    {
    }

    /// <summary>
    /// The variables of an S7 channel.
    /// </summary>
    internal sealed class S7ChannelSettings : CodabixBasicModuleVariableCollection<S7Variable>
    {
    }
}
