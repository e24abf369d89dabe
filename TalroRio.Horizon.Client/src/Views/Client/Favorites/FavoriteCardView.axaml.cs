/*
 * Turns a left-button press on the card into running the bound favorite's select command, writing
 * any error from that command to the console.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using TalroRio.Horizon.Client.ViewModels.Client.Favorites;

namespace TalroRio.Horizon.Client.Views.Client.Favorites;

public partial class FavoriteCardView : UserControl
{
    public FavoriteCardView()
    {
        InitializeComponent();
    }

    private void OnCardPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // Other buttons, or a card without a FavoriteItemViewModel bound, do nothing.
        if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed &&
            this.DataContext is FavoriteItemViewModel item)
        {
            // The command's result is ignored; only a failure is reported, through the error
            // callback.
            item.SelectCommand.Execute().Subscribe(
                _ => 
                {
                    // Command executed successfully
                },
                ex =>
                {
                    System.Console.WriteLine($"Error selecting favorite: {ex.Message}");
                });
        }
    }
}
