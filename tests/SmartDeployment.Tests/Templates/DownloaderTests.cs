using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EvveVex.SmartDeployment.Extensions.Downloader;
using ExtensionResources = EvveVex.SmartDeployment.Extensions.Properties.Resources;
using SmartDeployment.Tests.Versioning;
using Xunit;

namespace SmartDeployment.Tests.Templates
{
    public class DownloaderTests : IDisposable
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);
        private readonly LoopbackFileServer _server = new LoopbackFileServer();
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "downloader-" + Guid.NewGuid().ToString("N"));

        public DownloaderTests()
        {
            Directory.CreateDirectory(_folder);
            DownloadManager.AzureBaseUrl = _server.BaseUrl;
        }

        public void Dispose()
        {
            _server.Dispose();
            Directory.Delete(_folder, true);
        }

        [Fact]
        public async Task DownloadFiles_AsTheWizardDoes_ReportsProgressAndCompletion()
        {
            var image = new byte[300000];
            var plugin = new byte[70000];
            new Random(7).NextBytes(image);
            new Random(8).NextBytes(plugin);
            _server.Add("InstallationMedia2019.iso", image, DateTime.UtcNow);
            _server.Add("ssy-plugin.deb", plugin, DateTime.UtcNow);
            var files = new[]
            {
                Tuple.Create(DownloadManager.Hvsan2019ImageUrl, Path.Combine(_folder, "ws2019.iso"), image),
                Tuple.Create(DownloadManager.PluginInstallerUrl, Path.Combine(_folder, "plugin.deb"), plugin)
            };

            foreach (var file in files)
            {
                var downloader = DownloadManager.Create(file.Item1, file.Item2);
                var progress = new List<DownloadProgress>();
                Exception error = new Exception("not completed");
                downloader.ProgressChanged += progress.Add;
                downloader.DownloadFileCompleted += e => error = e;

                Assert.True(await downloader.IsNewFileAsync());
                Assert.Equal(file.Item3.Length, await downloader.GetFileSizeAsync());
                await downloader.DownloadFileAsync().WaitAsync(Timeout);

                Assert.Null(error);
                Assert.Equal(file.Item3, File.ReadAllBytes(file.Item2));
                // Each chunk is reported as it is written, the last one completing the file.
                long length = file.Item3.Length;
                Assert.Contains(progress, p => p.Progress == 100 && p.BytesReceived == length);
                Assert.All(progress, p => Assert.Equal(length, p.TotalBytesToReceive));
                Assert.All(progress, p => Assert.InRange(p.BytesReceived, 1, length));
                Assert.All(progress, p => Assert.Equal(100.0 * p.BytesReceived / length, p.Progress, 6));
            }
        }

        [Fact]
        public async Task IsNewFileAsync_FalseForTheDownloadedFile_TrueOnceTheServerHoldsANewerOne()
        {
            var url = _server.Add("InstallationMedia2022.iso", new byte[1000], DateTime.UtcNow.AddDays(-1));
            var localPath = Path.Combine(_folder, "ws2022.iso");
            await DownloadManager.Create(url, localPath).DownloadFileAsync().WaitAsync(Timeout);

            Assert.False(await DownloadManager.Create(url, localPath).IsNewFileAsync());

            File.SetLastWriteTimeUtc(localPath, DateTime.UtcNow.AddHours(-1));
            _server.Add("InstallationMedia2022.iso", new byte[2000], DateTime.UtcNow);
            Assert.True(await DownloadManager.Create(url, localPath).IsNewFileAsync());
        }

        [Fact]
        public async Task DownloadFileAsync_MissingRemoteFile_CompletesWithAnExceptionAndNoFile()
        {
            var localPath = Path.Combine(_folder, "ws2025.iso");
            var downloader = DownloadManager.Create(DownloadManager.Hvsan2025ImageUrl, localPath);
            Exception error = null;
            downloader.DownloadFileCompleted += e => error = e;

            await downloader.DownloadFileAsync().WaitAsync(Timeout);

            Assert.NotNull(error);
            Assert.False(File.Exists(localPath));
            // The wizard's message (DownloadViewModel.DownloadFilesAsync): the resource is embedded, {1} is the message.
            Assert.EndsWith(Environment.NewLine + error.Message, string.Format(ExtensionResources.DownloaderFailed, Environment.NewLine, error.Message));
        }

        [Fact]
        public async Task Cancel_StopsTheDownloadInProgressAndLeavesNoFile()
        {
            var url = _server.Add("InstallationMedia.iso", new byte[4 * 1024 * 1024], DateTime.UtcNow);
            var localPath = Path.Combine(_folder, "ws2016.iso");
            var downloader = DownloadManager.Create(url, localPath);
            long bytesReceived = 0;
            Exception error = null;
            downloader.ProgressChanged += p => { if (Interlocked.Exchange(ref bytesReceived, p.BytesReceived) == 0) downloader.Cancel(); };
            downloader.DownloadFileCompleted += e => error = e;

            await downloader.DownloadFileAsync().WaitAsync(Timeout);

            Assert.IsAssignableFrom<OperationCanceledException>(error);
            Assert.True(Interlocked.Read(ref bytesReceived) < 4 * 1024 * 1024);
            Assert.Empty(Directory.GetFileSystemEntries(_folder));
        }

        [Fact]
        public async Task CheckForStorageConnectionAsync_TrueWhileTheServerAnswers_FalseOnceItIsDown()
        {
            Assert.True(await DownloadManager.CheckForStorageConnectionAsync());

            _server.Dispose();

            Assert.False(await DownloadManager.CheckForStorageConnectionAsync());
        }
    }
}
