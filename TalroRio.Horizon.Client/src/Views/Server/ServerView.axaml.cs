/*
 * Binds this view and its embedded route selector to view models resolved from App.Services,
 * writing a console message for each outcome. The constructor sets both data contexts once the
 * XAML is loaded, and the Loaded handler repeats both steps in reverse order, giving another
 * attempt if the provider was not yet available. A missing provider or view model leaves the
 * existing data context unchanged.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Microsoft.Extensions.DependencyInjection;
using TalroRio.Horizon.Client.ViewModels.Route;
using TalroRio.Horizon.Client.ViewModels.Server;
using TalroRio.Horizon.Client.Views.Components;
using TalroRio.Horizon.Client.Views.Route;
using System;

namespace TalroRio.Horizon.Client.Views.Server;

public partial class ServerView : UserControl
{
    public ServerView()
    {
        // Must run first so that FindControl can locate the control named "RouteSelector".
        InitializeComponent();
        SetupServerViewModel();
        SetRouteSelectorDataContext();
        Loaded += OnLoaded;
    }

    private void SetupServerViewModel()
    {
        if (App.Services != null)
        {
            var viewModel = App.Services.GetService<ServerViewModel>();
            if (viewModel != null)
            {
                DataContext = viewModel;
                Console.WriteLine("ServerView: ServerViewModel set as DataContext");
            }
            else
            {
                Console.WriteLine("ServerView: Failed to get ServerViewModel from services");
            }
        }
        else
        {
            Console.WriteLine("ServerView: App.Services not available during initialization");
        }
    }

    private void SetRouteSelectorDataContext()
    {
        // FindControl returns null if no control has that name, and then the method only logs.
        var routeSelector = this.FindControl<RouteView>("RouteSelector");
        if (routeSelector != null && App.Services != null)
        {
            var routeViewModel = App.Services.GetService<RouteViewModel>();
            if (routeViewModel != null)
            {
                routeSelector.DataContext = routeViewModel;
                // Runs on every successful binding, including the repeat from OnLoaded.
                routeViewModel.OnActivated();
                Console.WriteLine("RouteView DataContext set successfully and activated");
            }
            else
            {
                Console.WriteLine("Failed to get RouteViewModel from services");
            }
        }
        else
        {
            Console.WriteLine(
                $"RouteSelector found: {routeSelector != null}, App.Services available: {App.Services != null}");
        }
    }

    private void OnLoaded(object? sender, RoutedEventArgs e)
    {
        SetRouteSelectorDataContext();
        SetupServerViewModel();
    }
}
