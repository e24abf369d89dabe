// A stand-in for the AsyncImageLoader library, written from the client's markup: the attached
// ImageLoader.Source loads the bitmap from an http(s) URL or a file path into the Image.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media.Imaging;

namespace AsyncImageLoader;

public static class ImageLoader
{
    private static readonly HttpClient Http = new();

    public static readonly AttachedProperty<string?> SourceProperty =
        AvaloniaProperty.RegisterAttached<Image, string?>("Source", typeof(ImageLoader));

    static ImageLoader() => SourceProperty.Changed.AddClassHandler<Image>(OnSourceChanged);

    public static string? GetSource(Image image) => image.GetValue(SourceProperty);
    public static void SetSource(Image image, string? value) => image.SetValue(SourceProperty, value);

    private static async void OnSourceChanged(Image image, AvaloniaPropertyChangedEventArgs e)
    {
        image.Source = null;
        if (e.NewValue is not string url || url.Length == 0) return;
        try
        {
            var bitmap = await Task.Run(async () => url.StartsWith("http", StringComparison.OrdinalIgnoreCase)
                ? new Bitmap(new MemoryStream(await Http.GetByteArrayAsync(url)))
                : new Bitmap(url));
            // A newer Source set while this one loaded wins.
            if (GetSource(image) == url) image.Source = bitmap;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"ImageLoader: could not load {url}: {ex.Message}");
        }
    }
}
