/*
 * Adds an Inlines attached property to TextBlock that accepts any sequence of Inline. Setting it
 * triggers OnInlinesChanged through the handler hooked in the static constructor. That handler
 * clears the TextBlock's own Inlines and copies each new item in order. A null new value leaves
 * the text block empty.
 */
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;

namespace TalroRio.Horizon.Client.Helpers;

public static class TextBlockHelper
{
    public static readonly AttachedProperty<IEnumerable<Inline>> InlinesProperty =
        AvaloniaProperty.RegisterAttached<TextBlock, IEnumerable<Inline>>(
            "Inlines", typeof(TextBlockHelper), null);

    static TextBlockHelper()
    {
        InlinesProperty.Changed.AddClassHandler<TextBlock>(OnInlinesChanged);
    }

    public static IEnumerable<Inline> GetInlines(TextBlock textBlock)
    {
        return textBlock.GetValue(InlinesProperty);
    }

    public static void SetInlines(TextBlock textBlock, IEnumerable<Inline> value)
    {
        textBlock.SetValue(InlinesProperty, value);
    }

    private static void OnInlinesChanged(TextBlock textBlock, AvaloniaPropertyChangedEventArgs e)
    {
        // Clears first, so setting a new sequence replaces the old content instead of appending to
        // it.
        textBlock.Inlines?.Clear();

        if (e.NewValue is IEnumerable<Inline> inlines)
        {
            foreach (var inline in inlines)
            {
                textBlock.Inlines?.Add(inline);
            }
        }
    }
}
