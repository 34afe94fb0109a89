namespace UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Fireshield;

using UnifiedSDK.Core.RPC.Fireshield;

/// <summary>
/// Represents a fireshield.
/// </summary>
public interface IFireshield
{
    /// <summary>
    /// Enables fireshield.
    /// </summary>
    void Enable();

    /// <summary>
    /// Disables fireshield.
    /// </summary>
    void Disable();

    /// <summary>
    /// Builds fireshield configuration.
    /// </summary>
    /// <param name="request">Fireshield configuration request.</param>
    void BuildFireshieldConfig(BuildFireshieldConfigRequest request);

    /// <summary>
    /// Applies fireshield configuration.
    /// </summary>
    /// <param name="request">Apply custom fireshield configuration request.</param>
    void ApplyCustomFireshieldConfig(ApplyCustomFireshieldConfigRequest request);

    /// <summary>
    /// Creates categories file.
    /// </summary>
    /// <param name="request">Create categories file request.</param>
    void CreateCategoriesFile(CreateCategoriesFileRequest request);

    /// <summary>
    /// Creates category rules file.
    /// </summary>
    /// <param name="request">Create category rules file request.</param>
    void CreateCategoryRulesFile(CreateCategoryRulesFileRequest request);

    /// <summary>
    /// Gets current fireshield configuration.
    /// </summary>
    /// <returns>Current fireshield configuration.</returns>
    GetCurrentFireshieldConfigResponse GetCurrentFireshieldConfig();

    /// <summary>
    /// Deletes the fireshield configuration.
    /// </summary>
    void DeleteFireshieldConfig();
}
