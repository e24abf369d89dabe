/*
 * Proxy entry with an optional location and address and a one-byte id.
 */
namespace TalroRio.Horizon.Domain.ServerModels;

public class PrimalProxy
{
    public string? Location { get; set; }
    public string? Address { get; set; }
    public byte Id { get; set; }
}
