/*
 * Plugin entry point that exposes AklanDevice as its only entity type. On start it keeps itself in
 * a static field, so channels can reach its license volume manager through GetInstance. Its
 * license fallback clears the reload-at option for evaluation parameters.
 */
using System;
using System.Collections.Generic;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules.Device;
using Codabix.Plugin;
using Lorvirix.Licensing;

namespace Codabix.AklanDevicePlugin;

[CodabixPlugin("10afbf4d-b047-4959-be9e-7a7c4232e406")]
public class AklanPlugin : CodabixPlugin, ICodabixDeviceProvider
{
    #region Members

    private static AklanPlugin? _Current;

    #endregion

    #region Methods

    /// <summary>
    /// Returns null until StartCore has run, despite the non-null return type.
    /// </summary>
    internal static AklanPlugin GetInstance()
    {
        return _Current!;
    }

    IEnumerable<Type> ICodabixEntityTypeProvider.GetTypes()
    {
        yield return typeof(AklanDevice);
    }

    #endregion

    #region Overridden Methods

    protected override void StartCore()
    {
        _Current = this;

        base.StartCore();
    }

    protected override LicenseCodeParameters? GetFallbackLicenseParameters(Boolean canUseEvaluationParameters)
    {
        var defaultLicenseCodeParameters = base.GetFallbackLicenseParameters(canUseEvaluationParameters);
        if (canUseEvaluationParameters == true)
        {
            // Only a non-null base result is changed; the cast requires Options to be a
            // Dictionary<String, Object?>, or it throws InvalidCastException.
            if (defaultLicenseCodeParameters is not null)
            {
                ((Dictionary<String, Object?>)defaultLicenseCodeParameters.Options)[Constants.LicenseVolumeReloadAtParameterName] = null;
            }
        }

        return defaultLicenseCodeParameters;
    }

    #endregion
}
