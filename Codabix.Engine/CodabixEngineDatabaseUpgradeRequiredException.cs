using System;

namespace Codabix.Engine;

/// <summary>
/// Derives from InvalidOperationException, so handlers catching that type also catch this one.
/// </summary>
public class CodabixEngineDatabaseUpgradeRequiredException : InvalidOperationException {
    private readonly string m_newMinCodabixVer;
    private readonly string m_prevMinCodabixVer;

    /// <summary>
    /// Internal, so only this assembly can create it; both version strings are stored as given,
    /// without null checks.
    /// </summary>
    internal CodabixEngineDatabaseUpgradeRequiredException(
        string message,
        string newMinCodabixVer,
        string prevMinCodabixVer
    ) : base(message) {
        m_newMinCodabixVer     = newMinCodabixVer;
        m_prevMinCodabixVer = prevMinCodabixVer;
    }

    /// <summary>
    /// Returns the minimum Codabix version required for the server to start.
    /// </summary>
    public string NewMinimumCodabixVersion {
        get => m_newMinCodabixVer;
    }

    /// <summary>
    /// Returns the minimum Codabix version previously required for the server to start.
    /// </summary>
    public string PreviousCompatibleCodabixVersions {
        get => m_prevMinCodabixVer;
    }
}
