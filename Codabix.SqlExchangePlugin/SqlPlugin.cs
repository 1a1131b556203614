using Codabix.EntityModel;
using Codabix.EntityModel.Modules;
using Codabix.EntityModel.Modules.Exchange;
using Codabix.Plugin;
using System;
using System.Collections.Generic;

namespace Codabix.SqlExchangePlugin
{

  /// <summary>
  /// Represents a plugin module which provides SQL exchange functionality.
  /// </summary>
  [CodabixPlugin("1f7a4594-b8f9-4353-9d9e-b6be5a429b9a")]
  public partial class SqlPlugin : CodabixPlugin, ICodabixExchangeProvider, ICodabixModuleProvider, ICodabixEntityTypeProvider
  {

    /// <summary>
    /// The singleton instance of this plugin.
    /// </summary>
    internal static SqlPlugin? Instance { get; private set; }

    /// <inheritdoc/>
    IEnumerable<Type> ICodabixEntityTypeProvider.GetTypes()
    {
      // This provider registers only SqlExchange as an entity type.
      yield return typeof(SqlExchange);
    }

    /// <inheritdoc/>
    protected override void StartCore()
    {
      // Instance is set before base startup runs, so code reached during startup can already use
      // it.
      Instance = this;
      base.StartCore();
    }
  }
}
