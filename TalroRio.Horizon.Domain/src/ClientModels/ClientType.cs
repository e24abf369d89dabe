/*
 * Holds a client type's name and icon string, both defaulting to empty.
 */
namespace TalroRio.Horizon.Domain.ClientModels;

public class ClientType
{
    public string Name { get; set; } = string.Empty;
    public string Icon { get; set; } = string.Empty;
}
