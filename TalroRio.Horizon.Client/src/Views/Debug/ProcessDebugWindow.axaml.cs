using Avalonia.Controls;
using TalroRio.Horizon.Domain.Interfaces;

namespace TalroRio.Horizon.Client.Views.Debug;

/// <summary>
/// Debug window to show tracked game-client processes.
/// Only available in DEBUG builds.
/// </summary>
public partial class ProcessDebugWindow : Window
{
    private readonly ProcessDebugViewModel _viewModel;
    
    public ProcessDebugWindow()
    {
        InitializeComponent();
        
        _viewModel = new ProcessDebugViewModel();
        // Bindings are not compiled, so property names must match the view model by hand.
        DataContext = _viewModel;
    }

    /// <summary>
    /// Initialize with session service for real-time updates
    /// </summary>
    public void Initialize(IGameSessionService? sessionService)
    {
        _viewModel.Initialize(sessionService);
    }

    /// <summary>
    /// Position this window next to a parent window
    /// </summary>
    public void PositionNextTo(Window? mainWindow)
    {
        if (mainWindow == null) return;
        
        var mainPos = mainWindow.Position;
        var mainWidth = (int)mainWindow.Width;
        
        // Places the window 10 px right of the main window's right edge, top-aligned. Example:
        // main at X=100, Width=800 gives X=910. Width is cast from the layout width, so on a
        // scaled display the offset may not match pixels.
        Position = new Avalonia.PixelPoint(mainPos.X + mainWidth + 10, mainPos.Y);
        
        // Update position when main window moves
        mainWindow.PositionChanged += (_, _) =>
        {
            var pos = mainWindow.Position;
            Position = new Avalonia.PixelPoint(pos.X + (int)mainWindow.Width + 10, pos.Y);
        };
    }
}
