using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using EvveVex.SmartDeployment.Versioning;
using EvveVex.SmartDeployment.Versioning.Downloader;
using Xunit;

namespace SmartDeployment.Tests.Versioning
{
    public class VersioningTests : IDisposable
    {
        private readonly LoopbackFileServer _server = new LoopbackFileServer();
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "versioning-" + Guid.NewGuid().ToString("N"));

        public VersioningTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            _server.Dispose();
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void GetProducts_ReadsCatalogueAndWorksOutMissingLatestVersion()
        {
            const string catalogue = @"<?xml version=""1.0""?>
<ArrayOfProduct>
  <Product><Id>tin</Id><DisplayName>Tin</DisplayName><LatestVersionNumber>2.0</LatestVersionNumber>
    <Versions><ProductVersion><Number>2.0</Number><AbsoluteURL>http://127.0.0.1/tin.msi</AbsoluteURL>
      <CreationDate>2024-02-28T00:00:00</CreationDate><Bytes>42</Bytes><FileName>tin.msi</FileName></ProductVersion></Versions></Product>
  <Product><Id>udx</Id><DisplayName>UDX</DisplayName>
    <Versions><ProductVersion><Number>1.9.3</Number><CreationDate>2023-01-01T00:00:00</CreationDate></ProductVersion>
      <ProductVersion><Number>1.10.0</Number><CreationDate>2024-01-01T00:00:00</CreationDate></ProductVersion></Versions></Product>
</ArrayOfProduct>";
            var url = _server.Add("versions.xml", Encoding.UTF8.GetBytes(catalogue), DateTime.UtcNow);

            RemoteProductsService.ClearCache();
            var products = RemoteProductsService.GetProducts(url).ToList();
            RemoteProductsService.ClearCache();

            Assert.Equal(new[] { "tin", "udx" }, products.Select(p => p.Id));
            Assert.Equal("2.0", products[0].LatestVersionNumber);
            Assert.Equal(42, products[0].Versions.Single().Bytes);
            Assert.Equal("1.10.0", products[1].LatestVersionNumber);
        }

        [Fact]
        public void DownloadFile_ReportsProgressAndMovesTheFileIntoPlace()
        {
            var content = new byte[300000];
            new Random(7).NextBytes(content);
            var url = _server.Add("setup.exe", content, DateTime.UtcNow);
            var localPath = Path.Combine(_folder, "setup.exe");
            var downloader = RemoteProductsService.GetProductDownloader(url, localPath);
            var progress = new List<double>();
            Exception error = new Exception("not completed");
            var done = new ManualResetEventSlim();
            downloader.ProgressChanged += p => { lock (progress) progress.Add(p); };
            downloader.DownloadFileCompleted += e => { error = e; done.Set(); };

            Assert.True(downloader.IsNewFile());
            Assert.Equal(content.Length, downloader.GetFileSize());
            downloader.DownloadFile();

            Assert.True(done.Wait(TimeSpan.FromSeconds(30)));
            Assert.Null(error);
            Assert.Equal(content, File.ReadAllBytes(localPath));
            // Without a synchronization context WebClient raises its progress events on the thread pool, so they may
            // arrive out of order and after the completion: progress must reach 100 and never go past it.
            Assert.True(SpinWait.SpinUntil(() => { lock (progress) return progress.Contains(100.0); }, TimeSpan.FromSeconds(10)));
            lock (progress) Assert.All(progress, p => Assert.InRange(p, 0.0, 100.0));
        }

        [Fact]
        public void DownloadFile_MissingRemoteFile_CompletesWithErrorAndLeavesNoFile()
        {
            var localPath = Path.Combine(_folder, "missing.iso");
            var downloader = new WebClientService(_server.BaseUrl + "missing.iso", localPath);
            Exception error = null;
            var done = new ManualResetEventSlim();
            downloader.DownloadFileCompleted += e => { error = e; done.Set(); };

            downloader.DownloadFile();

            Assert.True(done.Wait(TimeSpan.FromSeconds(30)));
            Assert.NotNull(error);
            Assert.False(File.Exists(localPath));
        }

        [Theory]
        [InlineData(10, -1, false)]   // same size
        [InlineData(20, 1, false)]    // local copy newer than the server's
        [InlineData(20, -1, true)]    // other size, server's copy newer
        public void IsNewFile_ComparesSizeAndDateWithTheServer(int localLength, int localAgeSign, bool expected)
        {
            var serverModified = DateTime.UtcNow.AddDays(-1);
            var url = _server.Add("file.bin", new byte[10], serverModified);
            var localPath = Path.Combine(_folder, "file.bin");
            File.WriteAllBytes(localPath, new byte[localLength]);
            File.SetLastWriteTimeUtc(localPath, serverModified.AddHours(localAgeSign));

            Assert.Equal(expected, new WebClientService(url, localPath).IsNewFile());
        }
    }
}
