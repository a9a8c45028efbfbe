// Stand-in for Java.Lang and Java.Lang.Reflect of Mono.Android: the Java base object, throwables, Runnable and class reflection.
using System;
using System.Threading;
using Android.Runtime;

namespace Java.Lang
{
    public class Object : IJavaObject, IDisposable
    {
        static long nextHandle;

        public Object()
        {
            // The handle is only a counter that starts at 1. In Mono.Android it is a JNI reference
            // to a Java object.
            Handle = new IntPtr(Interlocked.Increment(ref nextHandle));
        }

        public Object(IntPtr handle, JniHandleOwnership transfer)
        {
            Handle = handle;
        }

        public IntPtr Handle { get; private set; }

        public Class Class => Class.FromType(GetType());

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            Handle = IntPtr.Zero;
        }
    }

    public class Throwable : System.Exception
    {
        public Throwable() { }
        public Throwable(string message) : base(message) { }
        public Throwable(string message, System.Exception cause) : base(message, cause) { }

        public void PrintStackTrace() => Console.Error.WriteLine(ToString());
    }

    public class Exception : Throwable
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException() { }
        public RuntimeException(string message) : base(message) { }
    }

    public class SecurityException : RuntimeException
    {
        public SecurityException(string message) : base(message) { }
    }

    public class IllegalArgumentException : RuntimeException
    {
        public IllegalArgumentException(string message) : base(message) { }
    }

    public class IndexOutOfBoundsException : RuntimeException
    {
        public IndexOutOfBoundsException(string message) : base(message) { }
    }

    public class IllegalStateException : RuntimeException
    {
        public IllegalStateException(string message) : base(message) { }
    }

    public class ReflectiveOperationException : Exception
    {
        public ReflectiveOperationException(string message) : base(message) { }
    }

    public class IllegalAccessException : ReflectiveOperationException
    {
        public IllegalAccessException(string message) : base(message) { }
    }

    public class NoSuchFieldException : ReflectiveOperationException
    {
        public NoSuchFieldException(string message) : base(message) { }
    }

    public interface IRunnable
    {
        void Run();
    }

    public sealed class Runnable : Object, IRunnable
    {
        readonly Action handler;

        public Runnable(Action handler)
        {
            this.handler = handler;
        }

        public void Run() => handler();
    }

    /// <summary>A Java class seen through the .NET type that stands in for it; Android's private fields are not there.</summary>
    public sealed class Class : Object
    {
        Class(System.Type type)
        {
            Type = type;
        }

        internal System.Type Type { get; }

        public string Name => Type.FullName;

        public static Class FromType(System.Type type) => new Class(type);

        /// <summary>
        /// Every name throws here. Java returns the class's declared field whenever one of that
        /// name exists.
        /// </summary>
        public Reflect.Field GetDeclaredField(string name) => throw new NoSuchFieldException(name);

        public Reflect.Field[] GetDeclaredFields() => new Reflect.Field[0];
    }
}

namespace Java.Lang.Reflect
{
    public sealed class Field : Java.Lang.Object
    {
        public string Name { get; }
        public bool Accessible { get; set; }

        /// <summary>
        /// Get and Set throw even when Accessible is true. In Java, setting it to true lets them
        /// read and write private fields.
        /// </summary>
        public Java.Lang.Object Get(Java.Lang.Object obj) => throw new IllegalAccessException(Name);

        public void Set(Java.Lang.Object obj, Java.Lang.Object value) => throw new IllegalAccessException(Name);
    }
}
