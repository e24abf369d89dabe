/*
 * Avalonia user control that displays a GameViewModel through ReactiveUI, building its layout from
 * XAML.
 */
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using TalroRio.Horizon.Client.ViewModels.Game;
using TalroRio.Horizon.Client.Views.Client;
using TalroRio.Horizon.Client.Views.Server;

namespace TalroRio.Horizon.Client.Views.Game;

public partial class GameView : ReactiveUserControl<GameViewModel>
{
	public GameView()
	{
		// Builds the controls declared in XAML; named elements exist only after this call.
		InitializeComponent();
	}
}
