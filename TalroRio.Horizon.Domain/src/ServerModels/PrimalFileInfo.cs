/*
 * Immutable record of a file's name, publish time and size in bytes.
 */
using System;

namespace TalroRio.Horizon.Domain.ServerModels;

public record PrimalFileInfo(string FileName, DateTime PublishedAt, long FileSize);
