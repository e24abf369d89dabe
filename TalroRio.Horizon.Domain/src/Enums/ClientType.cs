/*
 * Four client kinds, where Unknown is the last value and numbered three.
 */
namespace TalroRio.Horizon.Domain.Enums;
public enum ClientType
{
    Classic,
    Modern,
    Beta,
    Unknown
}
