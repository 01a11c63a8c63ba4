// Stand-in for Xamarin.Essentials (its served build throws off a phone): Share and FilePicker.
// Share records each file the app hands to the device; FilePicker answers with the file a test has
// set in FilePicker.FileToPick, or with a cancelled pick (null) when none is set.
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class ShareFile
    {
        public ShareFile(string fullPath) => FullPath = fullPath;

        public string FullPath { get; }
    }

    public class ShareFileRequest
    {
        public string Title { get; set; }
        public ShareFile File { get; set; }
    }

    public static class Share
    {
        static readonly Recorded<ShareFileRequest> Shared = new Recorded<ShareFileRequest>();

        public static Task RequestAsync(ShareFileRequest request)
        {
            Shared.Add(request);
            return Task.CompletedTask;
        }

        /// <summary>The share requests the app made, in order (File.FullPath is the shared file).</summary>
        public static IReadOnlyList<ShareFileRequest> Requests => Shared.Items;

        public static void ClearForTest() => Shared.Clear();
    }

    /// <summary>The types the picker offers; the stand-in's pick is the test's file, so they are not applied.</summary>
    public class FilePickerFileType
    {
        public FilePickerFileType(IDictionary<DevicePlatform, IEnumerable<string>> fileTypes)
        {
        }
    }

    public class PickOptions
    {
        public FilePickerFileType FileTypes { get; set; }
        public string PickerTitle { get; set; }
    }

    public class FileResult
    {
        public FileResult(string fullPath) => FullPath = fullPath;

        public string FullPath { get; }

        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }

    public static class FilePicker
    {
        /// <summary>
        /// Test only: the path of the file the user picks, on every pick until changed; null (the
        /// default) means the user cancels the picker.
        /// </summary>
        public static string FileToPick { get; set; }

        public static Task<FileResult> PickAsync(PickOptions options = null)
        {
            var path = FileToPick;
            return Task.FromResult(path is null ? null : new FileResult(path));
        }
    }
}
