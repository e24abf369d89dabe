/*
 * Records describing a downloadable update file, and the launcher and client version pair.
 */
namespace TalroRio.Horizon.Domain.ClientModels;

public record UpdateInfo(
    string FileName,
    string Version,
    DateTime? PublishedAt,
    long FileSize);

public record SoftwareVersionInfo(
    string LauncherVersion,
    string ClientVersion);
