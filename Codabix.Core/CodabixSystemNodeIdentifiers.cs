/*
 * Holds the fixed Guid identifiers of eight well-known system nodes. Each is parsed once from
 * constant text when the type is initialized and exposed through a static read-only property.
 */
using System;

namespace Codabix
{
    public class CodabixSystemNodeIdentifiers
    {
        /// <summary>
        /// Guid is a value type, so each property returns a copy and callers cannot change these
        /// stored identifiers.
        /// </summary>
        private static readonly Guid nodeSystem = Guid.Parse("f94c1b71-2396-4f5d-ab49-279e4b443974");
        private static readonly Guid nodeMain = Guid.Parse("5a2f9628-1b99-44de-9b4c-697fc2d03285");
        private static readonly Guid nodeDevices = Guid.Parse("c2f09a9b-ac2c-4f87-a8e5-28800394d057");
        private static readonly Guid nodeExtensions = Guid.Parse("dcc2b9e2-ff4c-4e9f-a08a-0bbfeb8c8b4c");
        private static readonly Guid nodeExchange = Guid.Parse("156a8ce6-c009-479a-85d8-501ab987d40c");
        private static readonly Guid nodeInterfaces = Guid.Parse("47c5e21a-bf78-44bf-acfc-92ddf51c76a7");
        private static readonly Guid nodePlugins = Guid.Parse("85ffba6b-5d46-4193-b68b-9b5fee782cfa");
        private static readonly Guid nodeEnvironment = Guid.Parse("0bc88ef2-5a85-4fb5-97ac-c0eae639ac35");

        public static Guid SystemNode => nodeSystem;

        public static Guid MainNode => nodeMain;

        public static Guid DevicesNode => nodeDevices;

        public static Guid ExtensionsNode => nodeExtensions;

        public static Guid ExchangeNode => nodeExchange;

        public static Guid InterfacesNode => nodeInterfaces;

        public static Guid PluginsNode => nodePlugins;

        public static Guid EnvironmentNode => nodeEnvironment;
    }
}
