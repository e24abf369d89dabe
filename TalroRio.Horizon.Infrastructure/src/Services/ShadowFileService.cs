using System.IO.Compression;
using TalroRio.Horizon.Domain.Interfaces.Launcher;

namespace TalroRio.Horizon.Infrastructure.Services;

/// <summary>
/// Shadow presets are zip files in the client's data/pic/shadow/ShadowsPak folder. Each holds the
/// game's shadow texture simpleShadow.dds and a preview picture (.png/.jpg/.bmp). Applying a preset
/// copies its texture over data/pic/shadow/simpleShadow.dds; previews are unpacked into a temporary
/// folder that CleanupTempShadows removes.
/// </summary>
public class ShadowFileService : IShadowFileService
{
    private const string TextureName = "simpleShadow.dds";
    private static readonly string[] PreviewExtensions = [ ".png", ".jpg", ".jpeg", ".bmp" ];
    private readonly string _tempRoot = Path.Combine(Path.GetTempPath(), $"TalroRio_Shadows_{Environment.ProcessId}");

    public string GetShadowDirectory(string clientPath) => Path.Combine(clientPath, "data", "pic", "shadow");

    public string GetActiveShadowPath(string clientPath) => Path.Combine(GetShadowDirectory(clientPath), TextureName);

    public IReadOnlyList<string> GetAvailableShadowZips(string clientPath)
    {
        var folder = Path.Combine(GetShadowDirectory(clientPath), "ShadowsPak");
        return Directory.Exists(folder)
            ? Directory.GetFiles(folder, "*.zip").Order(StringComparer.OrdinalIgnoreCase).ToList()
            : [ ];
    }

    /// <summary>
    /// Returns the unpacked preview picture, or the unpacked texture when the zip has no picture.
    /// </summary>
    public string ExtractShadowToTemp(string zipFilePath)
    {
        var target = Path.Combine(_tempRoot, Path.GetFileNameWithoutExtension(zipFilePath));
        Directory.CreateDirectory(target);
        ZipFile.ExtractToDirectory(zipFilePath, target, overwriteFiles: true);
        var files = Directory.GetFiles(target, "*", SearchOption.AllDirectories);
        return files.FirstOrDefault(f => PreviewExtensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
               ?? files.FirstOrDefault(f => Path.GetFileName(f).Equals(TextureName, StringComparison.OrdinalIgnoreCase))
               ?? throw new InvalidDataException($"No preview or {TextureName} in {zipFilePath}");
    }

    /// <summary>
    /// Keyed by the zip's name without extension; zips that fail to unpack are left out.
    /// </summary>
    public IReadOnlyDictionary<string, string> ExtractAllShadowsToTemp(string clientPath)
    {
        var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var zip in GetAvailableShadowZips(clientPath))
        {
            try
            {
                result[Path.GetFileNameWithoutExtension(zip)] = ExtractShadowToTemp(zip);
            }
            catch (Exception ex) when (ex is IOException or InvalidDataException or UnauthorizedAccessException) { }
        }
        return result;
    }

    public bool ApplyShadow(string clientPath, string zipFilePath)
    {
        try
        {
            using var zip = ZipFile.OpenRead(zipFilePath);
            var texture = FindTexture(zip);
            if (texture == null)
                return false;
            Directory.CreateDirectory(GetShadowDirectory(clientPath));
            texture.ExtractToFile(GetActiveShadowPath(clientPath), overwrite: true);
            return true;
        }
        catch (Exception ex) when (ex is IOException or InvalidDataException or UnauthorizedAccessException)
        {
            return false;
        }
    }

    /// <summary>
    /// True when the client's texture has the same bytes as the zip's texture.
    /// </summary>
    public bool IsActiveShadow(string clientPath, string zipFilePath)
    {
        var activePath = GetActiveShadowPath(clientPath);
        if (!File.Exists(activePath))
            return false;
        using var zip = ZipFile.OpenRead(zipFilePath);
        var texture = FindTexture(zip);
        if (texture == null || texture.Length != new FileInfo(activePath).Length)
            return false;
        using var stream = texture.Open();
        using var copy = new MemoryStream();
        stream.CopyTo(copy);
        return copy.ToArray().AsSpan().SequenceEqual(File.ReadAllBytes(activePath));
    }

    public void CleanupTempShadows()
    {
        if (Directory.Exists(_tempRoot))
            Directory.Delete(_tempRoot, recursive: true);
    }

    private static ZipArchiveEntry? FindTexture(ZipArchive zip)
        => zip.Entries.FirstOrDefault(e => e.Name.Equals(TextureName, StringComparison.OrdinalIgnoreCase));
}
