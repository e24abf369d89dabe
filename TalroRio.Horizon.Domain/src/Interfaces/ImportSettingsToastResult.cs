/*
 * Carries the source client and which setting groups to import, all of them on by default.
 */
using TalroRio.Horizon.Domain.ServerModels;

namespace TalroRio.Horizon.Domain.Interfaces
{
    public record ImportSettingsToastResult(
        PrimalClient SourceClient,
        bool ImportEffects = true,
        bool ImportShadows = true,
        bool ImportDisplayAudio = true
    );
}
