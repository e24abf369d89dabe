/*
 * Builds two pieces of the settings view in code. Build_6 returns one row with a checkbox in the
 * auto-sized column, and a marker icon plus a monospace name in the star column, all bound to the
 * row's own data context. The checkbox's command is the exception: it is read from the enclosing
 * UserControl's DataContext. Build_7 returns a UniformGrid fixed at four columns. Each call
 * creates a new control tree.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Lucide.Avalonia;
using TalroRio.Horizon.Client.Converters;

namespace TalroRio.Horizon.Client.Views.Settings
{
    public partial class SettingsView : UserControl
    {
        private partial class XamlClosure_34
        {
            public static object Build_6(IServiceProvider serviceProvider)
            {
                Grid grid = new Grid
                {
                    Margin = new Thickness(0.0, 2.0, 0.0, 2.0),
                    ColumnDefinitions = new ColumnDefinitions
                    {
                        new ColumnDefinition(GridLength.Auto),
                        new ColumnDefinition(new GridLength(1.0, GridUnitType.Star))
                    }
                };
                // The bound result replaces the fixed margin above once the binding yields a
                // value, so the row's indent follows IsSubset through SubsetIndentConverter.
                grid.Bind(Layoutable.MarginProperty, new MultiBinding
                {
                    Converter = new SubsetIndentConverter(),
                    Bindings = { new Binding("IsSubset") }
                });

                CheckBox checkBox = new CheckBox();
                grid.Children.Add(checkBox);
                Grid.SetColumn(checkBox, 0);
                checkBox.Classes.Add("effect-checkbox");
                // The row's DataContext is the item, so the binding walks up to the nearest
                // UserControl ancestor and reads EffectsSettings from that control's DataContext.
                checkBox.Bind(Button.CommandProperty, new Binding("DataContext.EffectsSettings.ToggleCollectionCommand")
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                    {
                        AncestorType = typeof(UserControl)
                    }
                });
                // An empty path binds the item itself, so the toggle command receives the row that
                // was clicked.
                checkBox.Bind(Button.CommandParameterProperty, new Binding());
                // OneWay means a click never writes IsEnabled back; the state changes only through
                // the command.
                checkBox.Bind(ToggleButton.IsCheckedProperty, new Binding("IsEnabled")
                {
                    Mode = BindingMode.OneWay
                });
                // The leading "!" negates IsBlocked, so blocked rows cannot be toggled.
                checkBox.Bind(InputElement.IsEnabledProperty, new Binding("!IsBlocked"));
                // For example, a ParentCollectionName of "Glow" gives the tooltip "Disable Glow
                // first".
                checkBox.Bind(ToolTip.TipProperty, new Binding("ParentCollectionName")
                {
                    StringFormat = "Disable {0} first"
                });
                ToolTip.SetShowDelay(checkBox, 200);

                StackPanel stackPanel = new StackPanel
                {
                    Margin = new Thickness(8.0, 0.0, 0.0, 0.0),
                    VerticalAlignment = VerticalAlignment.Center,
                    Orientation = Orientation.Horizontal,
                    Spacing = 6.0
                };
                grid.Children.Add(stackPanel);
                Grid.SetColumn(stackPanel, 1);

                Viewbox viewbox = new Viewbox
                {
                    Width = 10.0,
                    Height = 10.0,
                    VerticalAlignment = VerticalAlignment.Center
                };
                stackPanel.Children.Add(viewbox);
                // The marker shows only on subset rows, and the text margin below is also keyed on
                // IsSubset.
                viewbox.Bind(Visual.IsVisibleProperty, new Binding("IsSubset"));

                LucideIcon icon = new LucideIcon();
                viewbox.Child = icon;
                icon.Bind(LucideIcon.ForegroundProperty, icon.GetResourceObservable("TextTertiaryBrush"));
                icon.Kind = (LucideIconKind)323;

                TextBlock textBlock = new TextBlock
                {
                    VerticalAlignment = VerticalAlignment.Center
                };
                stackPanel.Children.Add(textBlock);
                textBlock.Bind(Layoutable.MarginProperty, new Binding("IsSubset")
                {
                    Converter = BoolConverters.BoolToSubsetTextMargin
                });
                textBlock.FontFamily = new FontFamily("Consolas, 'Courier New', monospace");
                textBlock.FontSize = 11.0;
                textBlock.Bind(TextBlock.ForegroundProperty, textBlock.GetResourceObservable("TextSecondaryBrush"));
                // Blocked rows stay visible but are dimmed through BoolToBlockedOpacity.
                textBlock.Bind(Visual.OpacityProperty, new Binding("IsBlocked")
                {
                    Converter = BoolConverters.BoolToBlockedOpacity
                });
                textBlock.Bind(TextBlock.TextProperty, new Binding("Name"));

                return grid;
            }

            public static object Build_7(IServiceProvider serviceProvider)
            {
                UniformGrid uniformGrid = new UniformGrid();
                // At Template priority, a local value set later outranks this four-column count.
                uniformGrid.SetValue(UniformGrid.ColumnsProperty, 4, BindingPriority.Template);
                return uniformGrid;
            }
        }
    }
}
