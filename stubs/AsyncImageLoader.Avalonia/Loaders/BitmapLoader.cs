// Stand-in for AsyncImageLoader.Avalonia (not served by NuGet): the loader behind ImageBrushLoader, reading an
// image from the web (HttpClient), from the application's assets or from a file.
using Avalonia.Media.Imaging;
using Avalonia.Platform;

namespace AsyncImageLoader.Loaders;

/// <summary>
/// Loads bitmaps from http(s) URLs, avares:// URIs, file:// URIs and file paths.
/// </summary>
public static class BitmapLoader
{
    private static readonly HttpClient _httpClient = new();

    /// <summary>
    /// Loads the image at <paramref name="source" />; null when it cannot be read or decoded.
    /// </summary>
    public static async Task<Bitmap?> LoadAsync(string source)
    {
        try
        {
            if (!Uri.TryCreate(source, UriKind.Absolute, out var uri) || uri.IsFile)
            {
                var path = uri?.LocalPath ?? source;
                return File.Exists(path) ? new Bitmap(path) : null;
            }

            if (uri.Scheme == "avares")
            {
                return new Bitmap(AssetLoader.Open(uri));
            }

            var bytes = await _httpClient.GetByteArrayAsync(uri);
            return new Bitmap(new MemoryStream(bytes));
        }
        catch (Exception)
        {
            return null;
        }
    }
}
