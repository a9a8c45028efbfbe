/*
 * Wraps a ReaderWriterLockSlim so a callback runs under shared read or exclusive write access. It
 * offers blocking and timed try variants, and each releases the lock in finally, even when the
 * callback throws.
 */
using System;
using System.Threading;

namespace BimServer.Rendering.PointClouds
{
  // Ensures safe concurrent read or single write access to a resource
  public class ReadWriteLock
  {
    /// <summary>
    /// NoRecursion means calling any of these from inside a callback on the same thread throws
    /// LockRecursionException rather than reentering.
    /// </summary>
    private readonly ReaderWriterLockSlim Lock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);
    // Blocking read
    public void Read(Action readAction)
    {
      Lock.EnterReadLock();
      try
      {
        readAction();
      }
      finally
      {
        Lock.ExitReadLock();
      }
    }

    // Blocking write
    public void Write(Action writeFunction)
    {
      Lock.EnterWriteLock();
      try
      {
        writeFunction();
      }
      finally
      {
        Lock.ExitWriteLock();
      }
    }

    // Attempt to lock read access
    public bool TryRead(Action readAction, int millisecondsTimeout = 0)
    {
      // The default timeout of 0 tries once and returns false at once if the lock is held, without
      // running the callback.
      if (Lock.TryEnterReadLock(millisecondsTimeout))
      {
        try
        {
          readAction();
          return true;
        }
        finally
        {
          Lock.ExitReadLock();
        }
      }
      return false;
    }

    // Attempt to lock write access
    public bool TryWrite(Action writeFunction, int millisecondsTimeout = 0)
    {
      if (Lock.TryEnterWriteLock(millisecondsTimeout))
      {
        try
        {
          writeFunction();
          return true;
        }
        finally
        {
          Lock.ExitWriteLock();
        }
      }
      return false;
    }
  }
}
