/*
 * Runs whatever SelectCommand the card's DataContext exposes when the card is pressed, finding it
 * by reflection at run time, so any bound object with that property works. Each outcome is logged
 * to the console.
 */
using System;
using Avalonia.Controls;
using Avalonia.Input;

namespace TalroRio.Horizon.Client.Views.Client.Favorites;

public partial class ClientCardView : UserControl
{
    public ClientCardView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The command is run only if CanExecute allows it, and always with a null parameter.
    /// </summary>
    private void OnCardPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        Console.WriteLine($"ClientCardView: Card clicked! DataContext: {DataContext?.GetType().Name}");
        
        // Manually execute the SelectCommand from the DataContext
        if (DataContext is { } dataContext)
        {
            // Exceptions from the lookup or the command are caught and logged here rather than
            // escaping the pointer handler.
            try
            {
                // Get the SelectCommand property using reflection
                var selectCommand = dataContext.GetType().GetProperty("SelectCommand")?.GetValue(dataContext) as System.Windows.Input.ICommand;
                
                // A missing property, a null value or a non-ICommand value all end up null and
                // reach the else branch.
                if (selectCommand != null)
                {
                    Console.WriteLine($"ClientCardView: Found SelectCommand, CanExecute: {selectCommand.CanExecute(null)}");
                    
                    if (selectCommand.CanExecute(null))
                    {
                        selectCommand.Execute(null);
                        Console.WriteLine("ClientCardView: SelectCommand executed successfully");
                    }
                    else
                    {
                        Console.WriteLine("ClientCardView: SelectCommand cannot execute");
                    }
                }
                else
                {
                    Console.WriteLine("ClientCardView: SelectCommand not found or wrong type");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"ClientCardView: Error executing SelectCommand: {ex.Message}");
            }
        }
        else
        {
            Console.WriteLine("ClientCardView: DataContext is null");
        }
    }
}
