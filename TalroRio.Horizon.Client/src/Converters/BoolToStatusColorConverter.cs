namespace TalroRio.Horizon.Client.Converters;

/// <summary>
/// The status brushes of ServerStatusToBrushConverter, under the name BoolConverters gives them.
/// </summary>
public class BoolToStatusColorConverter : ServerStatusToBrushConverter;
