using TalroRio.Horizon.Domain.ServerModels;

namespace TalroRio.Horizon.Client.Views.Components;

/// <summary>
///     Represents parameters for importing settings into a selected client, including options for specific configuration
///     categories.
/// </summary>
/// <param name="SelectedClient">The target client for settings import.</param>
/// <param name="Cancel">Indicates whether to cancel the import process.</param>
/// <param name="ImportEffects">Specifies whether to import effects settings.</param>
/// <param name="ImportShadows">Specifies whether to import shadows settings.</param>
/// <param name="ImportDisplayAudio">Specifies whether to import display audio settings.</param>
public record ImportSettingsToastParams(
    PrimalClient SelectedClient,
    bool Cancel = false,
    bool ImportEffects = true,
    bool ImportShadows = true,
    bool ImportDisplayAudio = true
);
