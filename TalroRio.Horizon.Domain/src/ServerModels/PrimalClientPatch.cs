/*
 * Patch descriptor whose id and path are fixed at construction and whose target client type can
 * still be replaced by an init.
 */
using TalroRio.Horizon.Domain.Enums;

namespace TalroRio.Horizon.Domain.ServerModels;

public class PrimalClientPatch(string patchId, string patchPath, ClientType clientType)
{
    public string PatchId { get; } = patchId;
    public string PatchPath { get; } = patchPath;
    public ClientType ClientType { get; init; } = clientType;
}
