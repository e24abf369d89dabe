using System.Globalization;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using TalroRio.Horizon.Client.Converters;
using TalroRio.Horizon.Client.Services;
using TalroRio.Horizon.Client.ViewModels;

namespace TalroRio.Horizon.Tests.Client;

public class ClientRulesTests
{
    private static object? Convert(Avalonia.Data.Converters.IValueConverter converter, object? value, object? parameter = null)
        => converter.Convert(value, typeof(object), parameter, CultureInfo.InvariantCulture);

    [Fact]
    public void Converters_FollowTheRulesTheScreensUse()
    {
        var status = new ServerStatusToBrushConverter();
        Assert.Equal(Brushes.Green, Convert(status, true));
        Assert.Equal(Brushes.Red, Convert(status, false));
        Assert.Equal(Brushes.Yellow, Convert(status, null));

        Assert.Equal(70.0, Convert(new SubtractValueConverter(), 100, "30"));
        Assert.Equal(0.0, Convert(new SubtractValueConverter(), 10, "30"));
        Assert.Equal(false, Convert(new BoolInverter(), true));
        Assert.Equal("http://127.0.0.1/a.png", Convert(new ImageUrlConverter(), "http://127.0.0.1/a.png"));
        Assert.Null(Convert(new ImageUrlConverter(), ""));

        Assert.Equal(false, Convert(new HasValueConverter(), " "));
        Assert.Equal(true, Convert(new HasValueConverter(), Enumerable.Range(0, 1)));
        Assert.Equal(true, Convert(new ListCountToBooleanConverter(), 0, "invert"));
        Assert.Equal("USE", Convert(AddressToCountryCodeConverter.Instance, "us-east.book"));
        Assert.Equal("NA", Convert(AddressToCountryCodeConverter.Instance, "na.east.book"));
    }

    [AvaloniaFact]
    public void FilePathToBitmap_TakesPathsAndFileAddresses()
    {
        var png = Path.Combine(StandIn.Root, "TalroRio.Horizon.Client/src/Assets/Images/cog.png");
        var converter = new FilePathToBitmapConverter();

        Assert.NotNull(Convert(converter, png));
        Assert.NotNull(Convert(converter, new Uri(png).AbsoluteUri));
        Assert.Null(Convert(converter, png + ".missing"));
    }

    [Fact]
    public void Navigation_KeepsHistoryAndActivatesThePageGoneBackTo()
    {
        var navigation = new NavigationService();
        var home = new Page();
        var settings = new Page();

        navigation.NavigateTo(home);
        Assert.False(navigation.CanNavigateBack);
        navigation.NavigateTo(settings);
        Assert.True(navigation.CanNavigateBack);
        Assert.Equal(1, settings.Activations);

        navigation.NavigateBack();
        Assert.Same(home, navigation.CurrentView);
        Assert.Equal(2, home.Activations);
        navigation.NavigateBack();
        Assert.Same(home, navigation.CurrentView);
    }

    private sealed class Page : ViewModelBase, IActivatable
    {
        public int Activations { get; private set; }
        public void OnActivated() => Activations++;
    }
}
