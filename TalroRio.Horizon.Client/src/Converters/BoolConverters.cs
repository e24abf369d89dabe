/*
 * Holds one shared instance of each converter, so bindings can reference them statically instead
 * of building a converter for each use.
 */
namespace TalroRio.Horizon.Client.Converters;

public static class BoolConverters
{
    public static readonly BoolToResumeOrPauseTextConverter ToResumeOrPauseText = new();
    public static readonly BoolToOpacityConverter BoolToOpacity = new();
    public static readonly IntIsSelectedConverter IntIsSelected = new();
    public static readonly BoolToStatusColorConverter BoolToStatusColor = new();
    public static readonly BoolToBlockedOpacityConverter BoolToBlockedOpacity = new();
    public static readonly BoolToSubsetTextMarginConverter BoolToSubsetTextMargin = new();
}
