// Stand-in for Java.Lang, Java.Interop and Android.Runtime of Mono.Android: the Java object base and the few Java types the app names.
namespace Java.Lang
{
    public class Object : IDisposable, Android.Runtime.IJavaObject
    {
        public Object() { }
        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
        protected virtual void Dispose(bool disposing) { }
        public static implicit operator Object(bool b) => new Boolean(b);
        /// <summary>The object's class, for the few Java reflection calls the app makes (over the stand-in's own fields and methods).</summary>
        public Class Class => Class.FromType(GetType());
    }

    public interface ICharSequence : IEnumerable<char>
    {
        string ToString();
    }

    public sealed class String : Object, ICharSequence
    {
        private readonly string _value;
        public String(string value) => _value = value ?? "";
        public override string ToString() => _value;
        public IEnumerator<char> GetEnumerator() => _value.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        public override bool Equals(object? obj) => obj is String s && s._value == _value;
        public override int GetHashCode() => _value.GetHashCode();
    }

    /// <summary>
    /// No constructor here takes a value, so every Integer holds 0, unlike Java's Integer.
    /// </summary>
    public sealed class Integer : Object
    {
        public int Value { get; }
        public override string ToString() => Value.ToString();
        public override bool Equals(object? obj) => obj is Integer i && i.Value == Value;
        public override int GetHashCode() => Value;
    }

    public sealed class Boolean : Object
    {
        public static readonly Java.Lang.Class Type = new("boolean");
        public bool Value { get; }
        public Boolean(bool value) => Value = value;
        public override string ToString() => Value ? "true" : "false";
    }

    public sealed class Class : Object
    {
        public string Name { get; }
        private readonly System.Type? _type;
        public Class(string name) => Name = name;
        private Class(System.Type type) : this(type.FullName!) => _type = type;
        public static Class FromType(System.Type type) => new(type);
        private const System.Reflection.BindingFlags Declared = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly;
        public Java.Lang.Reflect.Field GetDeclaredField(string name) =>
            _type?.GetField(name, Declared) is { } f ? new Java.Lang.Reflect.Field(f) : throw new NoSuchFieldException(name);
        public Java.Lang.Reflect.Method GetDeclaredMethod(string name, params Class[] parameterTypes)
        {
            // The lookup also accepts the name with its first letter capitalised, and it matches
            // only by the number of parameters, not by their types as Java does.
            var dotnet = name.Length > 0 ? char.ToUpperInvariant(name[0]) + name[1..] : name;
            var m = _type?.GetMethods(Declared).FirstOrDefault(m => (m.Name == name || m.Name == dotnet) && m.GetParameters().Length == parameterTypes.Length);
            return m != null ? new Java.Lang.Reflect.Method(m) : throw new NoSuchMethodException(name);
        }
    }

    public class Throwable : System.Exception
    {
        public Throwable() { }
        public Throwable(string? message) : base(message) { }
    }

    public class Exception : Throwable
    {
        public Exception() { }
        public Exception(string? message) : base(message) { }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException() { }
        public RuntimeException(string? message) : base(message) { }
    }

    public class IndexOutOfBoundsException : RuntimeException
    {
        public IndexOutOfBoundsException(string? message) : base(message) { }
    }

    public class IllegalStateException : RuntimeException
    {
        public IllegalStateException(string? message) : base(message) { }
    }

    public class IllegalArgumentException : RuntimeException
    {
        public IllegalArgumentException(string? message) : base(message) { }
    }

    public class ReflectiveOperationException : Exception
    {
        public ReflectiveOperationException(string? message) : base(message) { }
    }

    public class NoSuchFieldException : ReflectiveOperationException { public NoSuchFieldException(string? message) : base(message) { } }
    public class NoSuchMethodException : ReflectiveOperationException { public NoSuchMethodException(string? message) : base(message) { } }
}

namespace Java.Lang.Reflect
{
    public sealed class Field : Java.Lang.Object
    {
        private readonly System.Reflection.FieldInfo _field;
        internal Field(System.Reflection.FieldInfo field) => _field = field;
        /// <summary>
        /// This flag has no effect, because Get reads private fields either way, while Java throws
        /// IllegalAccessException unless access is enabled.
        /// </summary>
        public bool Accessible { get; set; }
        /// <summary>
        /// A field value that is not a Java.Lang.Object comes back as null, where Java would box
        /// it.
        /// </summary>
        public Java.Lang.Object? Get(Java.Lang.Object? obj) => _field.GetValue(obj) as Java.Lang.Object;
    }

    public sealed class Method : Java.Lang.Object
    {
        private readonly System.Reflection.MethodInfo _method;
        internal Method(System.Reflection.MethodInfo method) => _method = method;
        /// <summary>
        /// The Java wrappers are unwrapped to .NET values before the call, and a result that is not
        /// a Java.Lang.Object comes back as null.
        /// </summary>
        public Java.Lang.Object? Invoke(Java.Lang.Object? obj, params Java.Lang.Object?[] args) =>
            _method.Invoke(obj, args.Select(a => a switch { Java.Lang.Boolean b => (object)b.Value, Java.Lang.Integer i => i.Value, Java.Lang.String s => s.ToString(), _ => a }).ToArray()) as Java.Lang.Object;
    }

}

namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException() { }
        public IOException(string? message) : base(message) { }
    }

    public class EOFException : IOException { }
}

namespace Java.Net
{
    public class UnknownHostException : Java.IO.IOException
    {
        public UnknownHostException(string? message) : base(message) { }
    }
}

namespace Java.Interop
{
    public static class JavaObjectExtensions { }
}

namespace Android.Runtime
{
    public interface IJavaObject { }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class GeneratedEnumAttribute : Attribute { }
}
