/*
 * Lowercase news kinds numbered 0 to 3, with unknown pinned to 99.
 */
namespace TalroRio.Horizon.Domain.Enums;
public enum NewsType
{
    changelog,
    news,
    feature,
    launcher,
    unknown = 99,
}
