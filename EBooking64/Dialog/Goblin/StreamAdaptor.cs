/*
 * Adapts a COM IStream to a .NET Stream so managed code can read, write, seek and commit through
 * it. IStream reports some results (bytes read, new position) through an output pointer. For each
 * of those calls, a block of COM task memory is allocated, read back with Marshal and freed in a
 * finally block, so it is released even when the COM call throws. The static Raw helpers follow
 * the same pattern for callers that hold an IStream directly. Length, Position and SetLength
 * throw, and the properties report reading and writing but not seeking.
 */
namespace Dialog.Goblin
{
    using valvivex.lib;

    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;

    public class StreamAdaptor : Stream
    {
        readonly IStream inner;

        public StreamAdaptor(IStream stream)
        {
            inner = stream;
        }

        public override bool CanRead
        {
            get
            {
                return true;
            }
        }

        public override bool CanSeek
        {
            get
            {
                return false;
            }
        }

        public override bool CanWrite
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Writes an empty buffer with a null count pointer, then commits with flag 0
        /// (STGC_DEFAULT). Any exception goes to the trace output instead of reaching the caller,
        /// so callers cannot tell that a flush failed.
        /// </summary>
        public override void Flush()
        {
            try
            {
                inner.Write(new byte[0], 0, IntPtr.Zero);
                inner.Commit(0);
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.ToString());
            }            
        }

        public override long Length
        {
            get 
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// IStream.Read vyžaduje ukazatel (IntPtr)'ukazatel na počet přečtených bytů',
        /// tato varianta je obalkou, která toto přidělí a po skončení uvolní
        /// </summary>
        public static int RawRead(IStream strm, byte[] buffer)
        {
            // An int-sized block receives the byte count that IStream.Read writes back; the read
            // always asks for the whole buffer length.
            IntPtr ptrToInt32 = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(int)));

            int bytesRead;
            try
            {
                strm.Read(buffer, buffer.Length, ptrToInt32);
                bytesRead = Marshal.ReadInt32(ptrToInt32);
            }
            finally
            {
                Marshal.FreeCoTaskMem(ptrToInt32);
            }

            return bytesRead;
        }

        /// <summary>
        /// IStream.Write vyžaduje ukazatel na počet zapsaných bytů,
        /// tato varianta je obalkou, která toto přidělí a po skončení uvolní
        /// </summary>
        public static int RawWrite(IStream strm, byte[] buffer)
        {
            // Same pattern as RawRead: the whole buffer is offered, and the returned count is what
            // the stream reports, which may be less than buffer.Length.
            IntPtr ptrToInt32 = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(int)));

            int bytesWritten;
            try
            {
                strm.Write(buffer, buffer.Length, ptrToInt32);
                bytesWritten = Marshal.ReadInt32(ptrToInt32);
            }
            finally
            {
                Marshal.FreeCoTaskMem(ptrToInt32);
            }

            return bytesWritten;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // IStream.Read has no offset parameter and always fills from index 0, so any other
            // offset is rejected.
            if (offset != 0)
            {
                throw new ArgumentException("musi byt nula", "offset");
            }

            IntPtr ptrToInt32 = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(int)));

            int bytesRead;
            try
            {
                // The whole buffer is zeroed before the call, and the zero-byte scan below depends
                // on that.
                Array.Clear(buffer, 0, buffer.Length);
                inner.Read(buffer, count, ptrToInt32);
                bytesRead = Marshal.ReadInt32(ptrToInt32);
            }
            finally
            {
                Marshal.FreeCoTaskMem(ptrToInt32);
            }

            // When the stream reports no bytes, the count falls back to the index of the first
            // zero byte. For a buffer holding 41 42 00 ..., the result is 2; if no zero byte is
            // found, the full buffer length is returned.
            if ( bytesRead == 0)
            {
                bytesRead = Array.IndexOf<byte>(buffer, 0);

                if (bytesRead == -1) 
                {
                    bytesRead = buffer.Length;
                }
            }

            return bytesRead;
        }

        public override long Position
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            int seekOrigin;
            // Maps SeekOrigin to the STREAM_SEEK values IStream.Seek expects; any value outside
            // the three enum members throws.
            switch (origin)
            {
                case SeekOrigin.Begin:
                    seekOrigin = 0; // STREAM_SEEK_SET
                    break;
                case SeekOrigin.Current:
                    seekOrigin = 1; // STREAM_SEEK_CUR
                    break;
                case SeekOrigin.End:
                    seekOrigin = 2; // STREAM_SEEK_END
                    break;
                default:
                    throw new ArgumentException("Neplatný parametr origin", "origin");
            }

            IntPtr res;
            // Eight bytes receive the new absolute position written by IStream.Seek, which becomes
            // the return value.
            res = Marshal.AllocCoTaskMem(sizeof(long));
            try
            {
                inner.Seek(offset, seekOrigin, res);
                return Marshal.ReadInt64(res);
            }
            finally
            {
                Marshal.FreeCoTaskMem(res);
            }
        }

        /// <summary>
        /// IStream.Seek vyžaduje ukazatel na novou pozici,
        /// tato varianta je obalkou, která toto přidělí a po skončení uvolní
        /// </summary>
        internal static long RawSeek(IStream strm, long dlibMove, int dwOrigin)
        {
            IntPtr ptrToInt64 = Marshal.AllocCoTaskMem(sizeof(long));

            long newPosition;
            try
            {
                strm.Seek(dlibMove, dwOrigin, ptrToInt64);
                newPosition = Marshal.ReadInt64(ptrToInt64);
            }
            finally
            {
                Marshal.FreeCoTaskMem(ptrToInt64);
            }

            return newPosition;
        }

        public override void SetLength(long value)
        {
            throw new NotImplementedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // A zero or negative count writes nothing.
            if (count > 0)
            {
                // IStream.Write always starts at index 0 of the array it gets, so for a positive
                // offset the slice is copied first. For example, offset 4 and count 10 copy
                // buffer[4..13] into a new 10-byte array. The null count pointer means the number
                // of bytes actually written is never checked.
                if (offset > 0)
                {
                    // realloc
                    var newBuffer = new byte[count];
                    Array.Copy(buffer, offset, newBuffer, 0, newBuffer.Length);

                    inner.Write(newBuffer, newBuffer.Length, IntPtr.Zero);
                    return;
                }
                inner.Write(buffer, count, IntPtr.Zero);
            }
        }

        /// <summary>
        /// Řádně triggeruje vnitřní <c>Commit</c> IStreamu
        /// </summary>
        internal static void RawCommit(IStream strm)
        {
            try
            {
                strm.Commit(0);
            }
            catch (Exception err)
            {
                // Commit failures are passed to the shared exception logger with the current stack
                // trace and are not rethrown.
                ValvivexContainer.LogException(err, "RawCommit failed", new StackTrace(true), null);
            }
        }
    }
}
