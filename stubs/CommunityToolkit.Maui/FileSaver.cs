// Stand-in for the CommunityToolkit.Maui package (not served here): only the members the app
// calls. FileSaver stands in for the OS "save as" dialog: instead of asking where to save, it
// writes the stream into the folder named by the FILE_SAVER_FOLDER setting (environment
// variable; default the user's Downloads folder) and returns the path it wrote.
using Microsoft.Maui.Hosting;

namespace CommunityToolkit.Maui
{
    public static class AppBuilderExtensions
    {
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
    }
}

namespace CommunityToolkit.Maui.Storage
{
    public interface IFileSaver
    {
        Task<FileSaverResult> SaveAsync(string fileName, Stream stream, CancellationToken cancellationToken = default);
    }

    public record FileSaverResult(string FilePath, Exception Exception)
    {
        public bool IsSuccessful => Exception is null;
    }

    public sealed class FileSaver : IFileSaver
    {
        public static IFileSaver Default { get; } = new FileSaver();

        public async Task<FileSaverResult> SaveAsync(string fileName, Stream stream, CancellationToken cancellationToken = default)
        {
            try
            {
                var folder = Environment.GetEnvironmentVariable("FILE_SAVER_FOLDER");
                if (string.IsNullOrWhiteSpace(folder))
                {
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
                }

                Directory.CreateDirectory(folder);
                var path = Path.Combine(folder, Path.GetFileName(fileName));
                await using var file = File.Create(path);
                await stream.CopyToAsync(file, cancellationToken);
                return new FileSaverResult(path, null);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                return new FileSaverResult(null, ex);
            }
        }
    }
}
