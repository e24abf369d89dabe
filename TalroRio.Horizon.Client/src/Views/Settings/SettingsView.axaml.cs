/*
 * Builds, in code, the Avalonia controls that SettingsView uses as item templates: a monospace
 * text block for a client name, and a collapsible effect-category panel. The category panel binds
 * its header checkbox, name and enabled count to the item's view model. Its body is a nested list
 * whose items come from BuildEffectCollectionTemplate. The static factories hand back new
 * converter instances on every call.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using TalroRio.Horizon.Client.Converters;
using TalroRio.Horizon.Client.Services;
using TalroRio.Horizon.Client.ViewModels;
using TalroRio.Horizon.Client.Views.Settings;

namespace TalroRio.Horizon.Client.Views.Settings;

public partial class SettingsView : UserControl
{
    /// <summary>
    /// Avalonia tries each family in order: Consolas, then Courier New, then the generic monospace
    /// family. The client name and both category header texts share this list.
    /// </summary>
    private const string MonospaceFontFamily = "Consolas, 'Courier New', monospace";

    /// <summary>
    /// Each call creates a new instance, so callers never share a converter object.
    /// </summary>
    private static ShadowSelectionBorderConverter CreateShadowSelectionBorderConverter()
    {
        return new ShadowSelectionBorderConverter();
    }

    private static FilePathToBitmapConverter CreateFilePathToBitmapConverter()
    {
        return new FilePathToBitmapConverter();
    }

    private static SubtractValueConverter CreateSubtractValueConverter()
    {
        return new SubtractValueConverter();
    }

    /// <summary>
    /// The text comes from the ClientName property of the DataContext the block is given.
    /// </summary>
    private static TextBlock BuildClientNameTemplate()
    {
        var textBlock = new TextBlock
        {
            FontFamily = new FontFamily(MonospaceFontFamily)
        };
        textBlock.Bind(TextBlock.TextProperty, new Binding("ClientName"));
        return textBlock;
    }

    private static Expander BuildEffectCategoryTemplate()
    {
        var expander = new Expander
        {
            Margin = new Thickness(0, 0, 0, 8)
        };
        expander.Classes.Add("settings-expander");
        expander.Bind(Expander.IsExpandedProperty, new Binding("IsExpanded"));
        expander.Width = 350;

        var header = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto")
        };
        expander.Header = header;

        var toggleAll = new CheckBox
        {
            Margin = new Thickness(0, 0, 8, 0),
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(toggleAll, 0);
        toggleAll.Bind(Button.CommandProperty, new Binding("ToggleCategoryCommand"));
        // OneWay stops a click from writing IsChecked back to IsAnyEnabled; the click runs
        // ToggleCategoryCommand instead, and the tick follows the view model's new IsAnyEnabled.
        toggleAll.Bind(CheckBox.IsCheckedProperty, new Binding("IsAnyEnabled") { Mode = BindingMode.OneWay });
        ToolTip.SetTip(toggleAll, "Toggle all effects in this category");
        header.Children.Add(toggleAll);

        var categoryName = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            FontFamily = new FontFamily(MonospaceFontFamily),
            FontSize = 12,
            FontWeight = FontWeight.SemiBold
        };
        Grid.SetColumn(categoryName, 1);
        // A dynamic resource makes the brush update whenever the TextBrush resource changes, for
        // example when the theme switches.
        categoryName.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextBrush"));
        categoryName.Bind(TextBlock.TextProperty, new Binding("CategoryName"));
        header.Children.Add(categoryName);

        var enabledCount = new TextBlock
        {
            Margin = new Thickness(10, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
            FontFamily = new FontFamily(MonospaceFontFamily),
            FontSize = 10
        };
        Grid.SetColumn(enabledCount, 2);
        enabledCount.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextTertiaryBrush"));
        // For example, an EnabledCount of 3 displays "3 enabled".
        enabledCount.Bind(TextBlock.TextProperty, new Binding("EnabledCount") { StringFormat = "{0} enabled" });
        header.Children.Add(enabledCount);

        var collections = new ItemsControl
        {
            Margin = new Thickness(12, 8, 0, 0)
        };
        collections.Bind(ItemsControl.ItemsSourceProperty, new Binding("Collections"));
        // Both template arguments are ignored, so each item in Collections gets a freshly built
        // control, and that item becomes its DataContext.
        collections.ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildEffectCollectionTemplate());
        expander.Content = collections;

        return expander;
    }
}
