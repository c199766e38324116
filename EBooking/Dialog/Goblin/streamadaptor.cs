/*
 * Wraps a COM IStream so .NET code can read, write and seek it through the Stream API. Every call
 * goes straight to the wrapped stream, with no buffering and no position kept on this side.
 * Length, Position and SetLength throw, and CanSeek reports false even though Seek forwards to the
 * COM stream. Read accepts only offset 0, and both Read and Write copy their arguments into the
 * form IStream expects.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.IO;

namespace Dialog.Goblin
{
    public class StreamAdaptor : System.IO.Stream
    {

        /// <summary>
        /// The COM stream that every read, write, seek and commit goes to, set once by the
        /// constructor.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IStream inner;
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

        public override long Length
        {
            get
            {
                throw new NotImplementedException();
            }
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

        /// <summary>
        /// Writes zero bytes and then commits with flag 0, the default commit mode. Any exception
        /// is traced and swallowed, so Flush itself never throws.
        /// </summary>
        public override void Flush()
        {
            try
            {
                inner.Write(new byte[0], 0, IntPtr.Zero);
                inner.Commit(0);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// The buffer is cleared first, so if the COM call reports a count of 0, the first zero
        /// byte marks where the data ends. For example, with "abc" read into an 8-byte buffer, the
        /// count is 3. If no zero byte is found, the whole buffer length is returned.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            if (offset != 0)
            {
                throw new ArgumentException("musi byt nula", "offset");
            }
            IntPtr read = Marshal.AllocHGlobal(sizeof(int));
            int returnValue;
            try
            {
                Marshal.WriteInt32(read, 0);
                Array.Clear(buffer, 0, buffer.Length);
                inner.Read(buffer, count, read);
                returnValue = Marshal.ReadInt32(read);
            }
            finally
            {
                Marshal.FreeHGlobal(read);
            }
            if (returnValue == 0)
            {
                returnValue = Array.IndexOf<byte>(buffer, 0);
                if (returnValue == -1)
                {
                    returnValue = buffer.Length;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Maps SeekOrigin to the COM seek codes 0, 1 and 2 (set, current and end), and rejects any
        /// other value.
        /// </summary>
        public override long Seek(long offset, SeekOrigin origin)
        {
            int column;
            switch (origin)
            {
                case SeekOrigin.Begin:
                    column = 0;
                    break;
                case SeekOrigin.Current:
                    column = 1;
                    break;
                case SeekOrigin.End:
                    column = 2;
                    break;
                default:
                    throw new ArgumentException("Neplatný parametr origin", "origin");
            }
            IntPtr newPosition = Marshal.AllocHGlobal(sizeof(long));
            try
            {
                Marshal.WriteInt64(newPosition, 0);
                inner.Seek(offset, column, newPosition);
                return Marshal.ReadInt64(newPosition);
            }
            finally
            {
                Marshal.FreeHGlobal(newPosition);
            }
        }

        public override void SetLength(long value)
        {
            throw new NotImplementedException();  
        }

        /// <summary>
        /// Writes only when count is greater than zero. With offset 2 and count 5, buffer[2..6]
        /// is copied into a new 5-byte array before writing. With offset 0, the caller's buffer is
        /// passed unchanged.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            if (count > 0)
            {
                if (offset > 0)
                {
                    byte[] newBuffer = new byte[count];
                    Array.Copy(buffer, offset, newBuffer, 0, newBuffer.Length);
                    inner.Write(newBuffer, newBuffer.Length, IntPtr.Zero);
                }
                else
                {
                    inner.Write(buffer, count, IntPtr.Zero);
                }
            }
        }
    }
}
