/*
 * News item whose values are all set at construction or by init: id, status, title, body, type,
 * commit hash, author, date and image.
 */
using System;
using TalroRio.Horizon.Domain.Enums;

namespace TalroRio.Horizon.Domain.ServerModels;

public class PrimalNews(int id, string status, string title, string body, NewsType type, string CommitHash, string author, DateTime date, string image)
{
    public int Id { get; init; } = id;
    public string Status { get; init; } = status;
    public string Title { get; init; } = title;
    public string Body { get; init; } = body;
    public NewsType Type { get; init; } = type;
    /// <summary>
    /// The primary constructor parameter has the same name as this property, and the initializer
    /// reads that parameter.
    /// </summary>
    public string CommitHash { get; init; } = CommitHash;
    public string Author { get; init; } = author;
    public DateTime Date { get; init; } = date;
    public string Image { get; init; } = image;
}
