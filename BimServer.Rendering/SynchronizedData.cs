/*
 * Wraps one value of type T behind a ReaderWriterLockSlim, so callers reach it only through
 * delegates that run while a lock is held. Read and TryRead share a read lock, while
 * SynchronizedRead, Write and TryWrite take the exclusive write lock. Writes compute the new value
 * from the old one and raise OnValueChanged before storing it. UnsafeRead and UnsafeWrite skip the
 * lock entirely.
 */
using System;
using System.Threading;

namespace BimServer.Rendering
{
    public class SynchronizedData<T>
    {
        private T Value;
        /// <summary>
        /// NoRecursion means that calling any locked method again from inside a delegate on the
        /// same thread throws LockRecursionException instead of nesting.
        /// </summary>
        private ReaderWriterLockSlim Lock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);

        public delegate void OnValueChangedDelegate(T newValue, T oldValue);

        /// <summary>
        /// Starts as an empty lambda, so Write and TryWrite can invoke it without a null check.
        /// </summary>
        public OnValueChangedDelegate OnValueChanged = new OnValueChangedDelegate((a, b) => { });

        public SynchronizedData(T initialValue = default(T))
        {
            Value = initialValue;
        }

        public void Read(Action<T> readAction)
        {
            this.Lock.EnterReadLock();
            try
            {
                readAction(this.Value);
            }
            finally
            {
                this.Lock.ExitReadLock();
            }
        }

        public void SynchronizedRead(Action<T> readAction)
        {
            // Takes the exclusive lock, so readAction runs while no other reader or writer is
            // active.
            this.Lock.EnterWriteLock();
            try
            {
                readAction(this.Value);
            }
            finally
            {
                this.Lock.ExitWriteLock();
            }
        }

        public void Write(Func<T, T> writeFunction)
        {
            this.Lock.EnterWriteLock();
            try
            {
                T value = writeFunction(this.Value);
                // The handler runs under the write lock and before the assignment, so if
                // writeFunction or the handler throws, Value keeps its old content.
                OnValueChanged(value, this.Value);
                this.Value = value;
            }
            finally
            {
                this.Lock.ExitWriteLock();
            }
        }

        public bool TryRead(Action<T> readAction, int millisecondsTimeout = 0)
        {
            // With the default timeout of 0, this tries once and returns false at once if a writer
            // holds the lock.
            if (this.Lock.TryEnterReadLock(millisecondsTimeout))
            {
                try
                {
                    readAction(this.Value);
                    return true;
                }
                finally
                {
                    this.Lock.ExitReadLock();
                }
            }
            else
            {
                return false;
            }
        }

        public bool TryWrite(Func<T, T> writeFunction, int millisecondsTimeout = 0)
        {
            if (this.Lock.TryEnterWriteLock(millisecondsTimeout))
            {
                try
                {
                    T value = writeFunction(this.Value);
                    OnValueChanged(value, this.Value);
                    this.Value = value;
                    return true;
                }
                finally
                {
                    this.Lock.ExitWriteLock();
                }
            }
            else
            {
                return false;
            }
        }

        public T UnsafeRead()
        {
            return this.Value;
        }

        public void UnsafeWrite(T newValue)
        {
            this.Value = newValue;
        }
    }
}
