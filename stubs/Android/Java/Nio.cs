// Stand-in for Java.Nio buffers of Mono.Android: position/limit buffers over managed arrays.
using System;

namespace Java.Nio
{
    public abstract class Buffer : Java.Lang.Object
    {
        protected Buffer(int capacity)
        {
            Capacity = capacity;
            limit = capacity;
        }

        protected int position, limit;

        public int Capacity { get; }
        public bool HasRemaining => position < limit;
        public int Remaining() => limit - position;
        public int Limit() => limit;
        public int Position() => position;

        public Buffer Rewind()
        {
            position = 0;
            return this;
        }

        public Buffer Flip()
        {
            limit = position;
            position = 0;
            return this;
        }
    }

    public class ByteBuffer : Buffer
    {
        internal readonly byte[] Array;

        ByteBuffer(byte[] array) : base(array.Length)
        {
            Array = array;
        }

        public static ByteBuffer Allocate(int capacity) => new ByteBuffer(new byte[capacity]);

        /// <summary>
        /// No direct memory is used: the buffer is an ordinary managed array, the same as Allocate
        /// gives.
        /// </summary>
        public static ByteBuffer AllocateDirect(int capacity) => Allocate(capacity);

        public static ByteBuffer Wrap(byte[] array) => new ByteBuffer(array);

        public ByteBuffer Get(byte[] dst) => Get(dst, 0, dst.Length);

        /// <summary>
        /// Only the length is checked against the buffer. An offset or length outside dst fails in
        /// Array.Copy with a .NET argument exception, not with Java's IndexOutOfBoundsException.
        /// </summary>
        public ByteBuffer Get(byte[] dst, int offset, int length)
        {
            if (length > Remaining())
                throw new BufferUnderflowException();
            System.Array.Copy(Array, position, dst, offset, length);
            position += length;
            return this;
        }

        public ByteBuffer Put(byte[] src)
        {
            if (src.Length > Remaining())
                throw new BufferOverflowException();
            System.Array.Copy(src, 0, Array, position, src.Length);
            position += src.Length;
            return this;
        }
    }

    public class FloatBuffer : Buffer
    {
        readonly float[] array;

        FloatBuffer(float[] array) : base(array.Length)
        {
            this.array = array;
        }

        public static FloatBuffer Wrap(float[] array) => new FloatBuffer(array);

        public float Get()
        {
            if (!HasRemaining)
                throw new BufferUnderflowException();
            return array[position++];
        }

        public FloatBuffer Get(float[] dst, int offset, int length)
        {
            if (length > Remaining())
                throw new BufferUnderflowException();
            System.Array.Copy(array, position, dst, offset, length);
            position += length;
            return this;
        }
    }

    public class BufferUnderflowException : Java.Lang.RuntimeException { }

    public class BufferOverflowException : Java.Lang.RuntimeException { }
}
