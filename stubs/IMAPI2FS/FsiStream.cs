// Stand-in for the COM type library IMAPI2FS: FsiStream (an IStream) and a managed IStream over a .NET stream,
// which takes the place of the Windows shell streams (SHCreateMemStream, SHCreateStreamOnFileEx).
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace IMAPI2FS
{
    /// <summary>
    /// A stream of file data or of a whole image.
    /// </summary>
    public interface FsiStream : IStream
    {
    }

    /// <summary>
    /// An IStream over a .NET stream.
    /// </summary>
    public class ManagedStream : FsiStream, IDisposable
    {
        private readonly Stream _stream;

        public ManagedStream(Stream stream)
        {
            _stream = stream;
        }

        /// <summary>
        /// Reads an IStream from its current position to its end.
        /// </summary>
        internal static byte[] ReadToEnd(IStream stream)
        {
            var result = new MemoryStream();
            var buffer = new byte[81920];
            IntPtr read = Marshal.AllocHGlobal(sizeof(int));
            try
            {
                while (true)
                {
                    stream.Read(buffer, buffer.Length, read);
                    int count = Marshal.ReadInt32(read);
                    if (count <= 0)
                        return result.ToArray();
                    result.Write(buffer, 0, count);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(read);
            }
        }

        public void Read(byte[] pv, int cb, IntPtr pcbRead)
        {
            int count = _stream.Read(pv, 0, cb);
            if (pcbRead != IntPtr.Zero)
                Marshal.WriteInt32(pcbRead, count);
        }

        public void Write(byte[] pv, int cb, IntPtr pcbWritten)
        {
            _stream.Write(pv, 0, cb);
            if (pcbWritten != IntPtr.Zero)
                Marshal.WriteInt32(pcbWritten, cb);
        }

        public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition)
        {
            long position = _stream.Seek(dlibMove, (SeekOrigin)dwOrigin);
            if (plibNewPosition != IntPtr.Zero)
                Marshal.WriteInt64(plibNewPosition, position);
        }

        public void SetSize(long libNewSize)
        {
            _stream.SetLength(libNewSize);
        }

        public void CopyTo(IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten)
        {
            var buffer = new byte[81920];
            long total = 0;
            while (total < cb)
            {
                int count = _stream.Read(buffer, 0, (int)Math.Min(buffer.Length, cb - total));
                if (count <= 0)
                    break;
                pstm.Write(buffer, count, IntPtr.Zero);
                total += count;
            }
            if (pcbRead != IntPtr.Zero)
                Marshal.WriteInt64(pcbRead, total);
            if (pcbWritten != IntPtr.Zero)
                Marshal.WriteInt64(pcbWritten, total);
        }

        public void Commit(int grfCommitFlags)
        {
            _stream.Flush();
        }

        public void Revert()
        {
            throw new NotSupportedException("A .NET stream cannot revert its changes.");
        }

        public void LockRegion(long libOffset, long cb, int dwLockType)
        {
            throw new NotSupportedException("A .NET stream cannot lock a region.");
        }

        public void UnlockRegion(long libOffset, long cb, int dwLockType)
        {
            throw new NotSupportedException("A .NET stream cannot lock a region.");
        }

        public void Stat(out STATSTG pstatstg, int grfStatFlag)
        {
            pstatstg = new STATSTG { type = 2 /* STGTY_STREAM */, cbSize = _stream.Length };
        }

        public void Clone(out IStream ppstm)
        {
            throw new NotSupportedException("A .NET stream cannot be cloned.");
        }

        public void Dispose()
        {
            _stream.Dispose();
        }
    }
}
