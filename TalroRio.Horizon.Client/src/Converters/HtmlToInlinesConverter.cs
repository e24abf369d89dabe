/*
 * Turns a small subset of HTML into a list of styled text runs and line breaks for rich text
 * display. Convert starts ParseHtml with all styles off. ParseHtml decodes a few entities, walks
 * every tag match in order and emits the text between tags through AddTextRun. For a bold, italic
 * or underline opening tag, it finds the closing tag with FindClosingTag and recurses into the
 * enclosed span with that style added. Each recursive call appends to the same list, so runs come
 * out in document order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Avalonia.Controls.Documents;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace TalroRio.Horizon.Client.Converters;

/// <summary>
/// Converts HTML string to Avalonia Inline collection for rich text display
/// Supports: &lt;strong&gt;, &lt;b&gt;, &lt;em&gt;, &lt;i&gt;, &lt;u&gt;, &lt;br&gt;, &lt;p&gt;
/// </summary>
public class HtmlToInlinesConverter : IValueConverter
{
    public static readonly HtmlToInlinesConverter Instance = new();

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is not string html || string.IsNullOrEmpty(html))
            return null;

        var inlines = new List<Inline>();
        ParseHtml(html, inlines, isBold: false, isItalic: false, isUnderline: false);
        return inlines;
    }

    private void ParseHtml(string html, List<Inline> inlines, bool isBold, bool isItalic, bool isUnderline)
    {
        // Remove HTML entities
        html = html.Replace("&nbsp;", " ")
                   .Replace("&amp;", "&")
                   .Replace("&lt;", "<")
                   .Replace("&gt;", ">")
                   .Replace("&quot;", "\"")
                   .Replace("&#39;", "'");

        // Matches an opening or closing tag with optional attributes; group 1 is the slash and
        // group 2 the name, so "<p class=x>" gives the name "p".
        var tagRegex = new Regex(@"<(/?)(\w+)(?:\s[^>]*)?>",  RegexOptions.IgnoreCase);
        var currentPos = 0;

        var matches = tagRegex.Matches(html);
        // Matches are found once up front, so tags inside a span already handled still come up;
        // they are skipped, as the nested call has acted on them.
        foreach (Match match in matches)
        {
            if (match.Index < currentPos) continue;
            // Add text before the tag
            if (match.Index > currentPos)
            {
                var text = html.Substring(currentPos, match.Index - currentPos);
                if (!string.IsNullOrEmpty(text))
                    AddTextRun(inlines, text, isBold, isItalic, isUnderline);
            }

            var isClosingTag = match.Groups[1].Value == "/";
            var tagName = match.Groups[2].Value.ToLowerInvariant();

            switch (tagName)
            {
                case "strong":
                case "b":
                    if (!isClosingTag)
                    {
                        // Find closing tag and process content
                        var closingIndex = FindClosingTag(html, match.Index + match.Length, tagName);
                        // A missing closing tag gives -1; then the switch breaks, the opening tag
                        // is dropped and the following text keeps the outer style.
                        if (closingIndex > 0)
                        {
                            // Example: in "<b>hi</b>" the tag is at 0 with length 3 and the
                            // closing tag at 5, so the content is "hi" and currentPos becomes 5 +
                            // 1 + 3 = 9, just past "</b>".
                            var content = html.Substring(match.Index + match.Length, closingIndex - match.Index - match.Length);
                            // Outer flags are passed on, so "<b><i>x</i></b>" yields one run that
                            // is both bold and italic.
                            ParseHtml(content, inlines, isBold: true, isItalic, isUnderline);
                            currentPos = closingIndex + tagName.Length + 3; // +3 for "</>"
                            continue;
                        }
                    }
                    break;

                case "em":
                case "i":
                    if (!isClosingTag)
                    {
                        var closingIndex = FindClosingTag(html, match.Index + match.Length, tagName);
                        if (closingIndex > 0)
                        {
                            var content = html.Substring(match.Index + match.Length, closingIndex - match.Index - match.Length);
                            ParseHtml(content, inlines, isBold, isItalic: true, isUnderline);
                            currentPos = closingIndex + tagName.Length + 3;
                            continue;
                        }
                    }
                    break;

                case "u":
                    if (!isClosingTag)
                    {
                        var closingIndex = FindClosingTag(html, match.Index + match.Length, tagName);
                        if (closingIndex > 0)
                        {
                            var content = html.Substring(match.Index + match.Length, closingIndex - match.Index - match.Length);
                            ParseHtml(content, inlines, isBold, isItalic, isUnderline: true);
                            currentPos = closingIndex + tagName.Length + 3;
                            continue;
                        }
                    }
                    break;

                case "br":
                    inlines.Add(new LineBreak());
                    break;

                case "p":
                    // A closing paragraph adds a break only once the shared list already holds
                    // something, so an empty leading paragraph adds none.
                    if (isClosingTag && inlines.Count > 0)
                        inlines.Add(new LineBreak());
                    break;
            }

            // Tags not handled above, stray closing tags and unclosed tags are dropped here: their
            // text is skipped and nothing is emitted for them.
            currentPos = match.Index + match.Length;
        }

        // Add remaining text
        if (currentPos < html.Length)
        {
            var text = html.Substring(currentPos);
            if (!string.IsNullOrEmpty(text))
                AddTextRun(inlines, text, isBold, isItalic, isUnderline);
        }
    }

    private int FindClosingTag(string html, int startIndex, string tagName)
    {
        // The first closing tag after the opening one is taken, with no count of nesting, so in
        // "<b>a<b>c</b>d</b>" the span ends after "c".
        var closingTagRegex = new Regex($@"</{tagName}>",  RegexOptions.IgnoreCase);
        var match = closingTagRegex.Match(html, startIndex);
        return match.Success ? match.Index : -1;
    }

    private void AddTextRun(List<Inline> inlines, string text, bool isBold, bool isItalic, bool isUnderline)
    {
        // Clean up extra whitespace
        text = Regex.Replace(text, @"\s+", " ");

        if (string.IsNullOrWhiteSpace(text))
            return;

        var run = new Run(text);

        if (isBold)
            run.FontWeight = Avalonia.Media.FontWeight.Bold;

        if (isItalic)
            run.FontStyle = Avalonia.Media.FontStyle.Italic;

        if (isUnderline)
            run.TextDecorations = TextDecorations.Underline;

        inlines.Add(run);
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
