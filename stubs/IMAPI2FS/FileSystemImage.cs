// Stand-in for the COM type library IMAPI2FS (MsftFileSystemImage and its directory, result and enums):
// the image is built with DiscUtils.Iso9660 instead of the Windows image mastering service.
using System;
using System.Collections.Generic;
using System.IO;
using DiscUtils.Iso9660;

namespace IMAPI2FS
{
    /// <summary>
    /// Physical media types an image can be prepared for.
    /// </summary>
    public enum IMAPI_MEDIA_PHYSICAL_TYPE
    {
        IMAPI_MEDIA_TYPE_UNKNOWN = 0,
        IMAPI_MEDIA_TYPE_CDROM = 1,
        IMAPI_MEDIA_TYPE_DVDROM = 4,
        IMAPI_MEDIA_TYPE_DISK = 18
    }

    /// <summary>
    /// File systems an image can hold.
    /// </summary>
    [Flags]
    public enum FsiFileSystems
    {
        FsiFileSystemNone = 0,
        FsiFileSystemISO9660 = 1,
        FsiFileSystemJoliet = 2,
        FsiFileSystemUDF = 4
    }

    /// <summary>
    /// The file system image interface of <see cref="MsftFileSystemImage"/>.
    /// </summary>
    public interface IFileSystemImage
    {
        /// <summary>Gets or sets the file systems the result image holds.</summary>
        FsiFileSystems FileSystemsToCreate { get; set; }

        /// <summary>Gets or sets the volume name of the image.</summary>
        string VolumeName { get; set; }

        /// <summary>Gets the root directory of the image.</summary>
        FsiDirectoryItem Root { get; }

        /// <summary>Sets the file systems that suit the media type.</summary>
        void ChooseImageDefaultsForMediaType(IMAPI_MEDIA_PHYSICAL_TYPE value);

        /// <summary>Builds the image from the files added so far.</summary>
        FileSystemImageResult CreateResultImage();
    }

    /// <summary>
    /// A file system image: files added to its root are written into an ISO 9660 image.
    /// </summary>
    public class MsftFileSystemImage : IFileSystemImage
    {
        private readonly FsiDirectoryItem _root = new FsiDirectoryItem();

        /// <summary>
        /// Gets or sets the file systems the result image holds.
        /// </summary>
        public FsiFileSystems FileSystemsToCreate { get; set; }

        /// <summary>
        /// Gets or sets the volume name of the image.
        /// </summary>
        public string VolumeName { get; set; }

        /// <summary>
        /// Gets the root directory of the image.
        /// </summary>
        public FsiDirectoryItem Root
        {
            get { return _root; }
        }

        /// <summary>
        /// Sets the file systems that suit the media type: ISO 9660 with Joliet for every disc-like medium.
        /// </summary>
        public void ChooseImageDefaultsForMediaType(IMAPI_MEDIA_PHYSICAL_TYPE value)
        {
            if (value == IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_UNKNOWN)
                throw new ArgumentException("Unknown media type.", nameof(value));
            FileSystemsToCreate = FsiFileSystems.FsiFileSystemISO9660 | FsiFileSystems.FsiFileSystemJoliet;
        }

        /// <summary>
        /// Builds the image from the files added so far.
        /// </summary>
        public FileSystemImageResult CreateResultImage()
        {
            if ((FileSystemsToCreate & FsiFileSystems.FsiFileSystemISO9660) == 0)
                throw new NotSupportedException("Only ISO 9660 images can be built.");

            var builder = new CDBuilder
            {
                UseJoliet = (FileSystemsToCreate & FsiFileSystems.FsiFileSystemJoliet) != 0,
                VolumeIdentifier = VolumeName ?? string.Empty
            };
            foreach (var file in _root.Files)
                builder.AddFile(file.Key, file.Value);

            var image = new MemoryStream();
            builder.Build(image);
            image.Position = 0;
            return new FileSystemImageResult(new ManagedStream(image));
        }
    }

    /// <summary>
    /// A directory of a file system image.
    /// </summary>
    public class FsiDirectoryItem
    {
        internal readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Adds a file whose content is read from the stream.
        /// </summary>
        public void AddFile(string path, FsiStream fileData)
        {
            if (string.IsNullOrEmpty(path))
                throw new ArgumentException("A file name is required.", nameof(path));
            if (Files.ContainsKey(path))
                throw new IOException("The image already holds " + path + ".");
            Files.Add(path, ManagedStream.ReadToEnd(fileData));
        }
    }

    /// <summary>
    /// The image built by <see cref="MsftFileSystemImage.CreateResultImage"/>.
    /// </summary>
    public class FileSystemImageResult
    {
        internal FileSystemImageResult(FsiStream imageStream)
        {
            ImageStream = imageStream;
        }

        /// <summary>
        /// Gets the stream of the whole image.
        /// </summary>
        public FsiStream ImageStream { get; private set; }
    }
}
