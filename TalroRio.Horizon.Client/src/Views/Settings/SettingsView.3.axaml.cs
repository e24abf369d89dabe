/*
 * Builds, in code, the visuals for one shadow preset on the settings page: a clickable preview
 * card and a plain name text. Both take the preset item as their data context. The card also
 * reaches up to the enclosing UserControl's DataContext for ShadowsSettings. Its two converters
 * are looked up in this view's resources each time a card is built.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;

namespace TalroRio.Horizon.Client.Views.Settings;

/// <summary>
/// Settings page.
/// </summary>
public partial class SettingsView : UserControl
{
    /// <summary>
    /// Font list tried in order: Consolas, then Courier New, then the generic monospace family.
    /// </summary>
    private const string MonospaceFont = "Consolas, 'Courier New', monospace";

    /// <summary>
    /// Builds the selectable card for one shadow preset: preview image and name.
    /// </summary>
    private Control BuildShadowCard()
    {
        var button = new Button
        {
            Margin = new Thickness(6),
            Padding = new Thickness(0),
        };
        button.Classes.Add("shadow-card");
        // The path climbs to the nearest UserControl because the card's own DataContext is the
        // preset item. The empty Binding below makes that item the CommandParameter, so the
        // clicked preset is what the command receives.
        button.Bind(Button.CommandProperty,
            new Binding("$parent[UserControl].DataContext.ShadowsSettings.SelectShadowCommand"));
        button.Bind(Button.CommandParameterProperty, new Binding());
        // The brush is recomputed whenever the item, SelectedShadow or ActiveShadow changes, and
        // the converter gets them in that order.
        button.Bind(TemplatedControl.BorderBrushProperty, new MultiBinding
        {
            Converter = (IMultiValueConverter?)this.FindResource("ShadowSelectionBorderConverter"),
            Bindings =
            {
                new Binding("."),
                new Binding("$parent[UserControl].DataContext.ShadowsSettings.SelectedShadow"),
                new Binding("$parent[UserControl].DataContext.ShadowsSettings.ActiveShadow"),
            },
        });

        var image = new Image
        {
            Width = 100,
            Stretch = Stretch.Uniform,
        };
        RenderOptions.SetBitmapInterpolationMode(image, BitmapInterpolationMode.HighQuality);
        // PreviewPath holds a file path, and the converter turns it into the bitmap.
        image.Bind(Image.SourceProperty, new Binding("PreviewPath")
        {
            Converter = (IValueConverter?)this.FindResource("FilePathToBitmapConverter"),
        });

        var previewGrid = new Grid
        {
            Width = 140,
            Height = 140,
            Margin = new Thickness(5),
        };
        previewGrid.Children.Add(image);

        var nameText = new TextBlock
        {
            Margin = new Thickness(5, 4, 5, 4),
            HorizontalAlignment = HorizontalAlignment.Center,
            FontFamily = new FontFamily(MonospaceFont),
            FontSize = 11,
            TextAlignment = TextAlignment.Center,
            TextWrapping = TextWrapping.Wrap,
        };
        // Bound to a resource observable so the brush follows later changes to that resource.
        nameText.Bind(TextBlock.ForegroundProperty, nameText.GetResourceObservable("TextSecondaryBrush"));
        nameText.Bind(TextBlock.TextProperty, new Binding("DisplayName"));

        // 150 is the 140-wide preview grid plus its 5 margin on each side.
        var panel = new StackPanel
        {
            Width = 150,
        };
        panel.Children.Add(previewGrid);
        panel.Children.Add(nameText);

        button.Content = panel;
        return button;
    }

    /// <summary>
    /// Builds a plain monospace text showing a preset's name.
    /// </summary>
    private static Control BuildDisplayNameText()
    {
        var text = new TextBlock
        {
            FontFamily = new FontFamily(MonospaceFont),
        };
        text.Bind(TextBlock.TextProperty, new Binding("DisplayName"));
        return text;
    }
}
