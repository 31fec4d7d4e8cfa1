// Stand-in for Xamarin.Android's Java interop (Java.Lang, Java.Lang.Reflect, Java.IO, Java.Util, Java.Interop): plain
// replacements with only the members PTLite calls. Java reflection over a stand-in object calls its .NET method
// named like the Java one (getPath -> GetPath); a value that isn't a Java object comes back boxed in one.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Java.Lang
{
	public class Object
	{
		readonly object _value;

		public Object()
		{
		}

		Object(object value)
		{
			_value = value;
		}

		public Class Class => new Class(GetType());

		internal static Object Wrap(object value) => value == null ? null : value as Object ?? new Object(value);

		public static implicit operator Object(Object[] value) => Wrap(value);

		public static explicit operator Object[](Object value) => (Object[])value?._value;

		public static explicit operator string(Object value) => (string)value?._value;

		public static explicit operator bool(Object value) => (bool)value._value;
	}

	public sealed class Class : Object
	{
		readonly Type _type;

		internal Class(Type type)
		{
			_type = type;
		}

		/// <summary>Finds a stand-in class by its Java name (android.os.storage.StorageVolume).</summary>
		public static Class ForName(string className)
		{
			Type type = typeof(Class).Assembly.GetTypes().FirstOrDefault(t => string.Equals(t.FullName, className, StringComparison.OrdinalIgnoreCase));
			return type != null ? new Class(type) : throw new TypeLoadException("ClassNotFoundException: " + className);
		}

		public Reflect.Method GetDeclaredMethod(string name, params Class[] parameterTypes)
		{
			string netName = char.ToUpperInvariant(name[0]) + name.Substring(1);
			MethodInfo method = _type.GetMethods().FirstOrDefault(m => m.Name == netName && m.GetParameters().Length == parameterTypes.Length);
			return method != null ? new Reflect.Method(method) : throw new MissingMethodException("NoSuchMethodException: " + _type.FullName + "." + name);
		}
	}
}

namespace Java.Lang.Reflect
{
	public sealed class Method : Object
	{
		readonly MethodInfo _method;

		internal Method(MethodInfo method)
		{
			_method = method;
		}

		public Object Invoke(Object obj, params Object[] args) => Wrap(_method.Invoke(obj, args));
	}
}

namespace Java.Util
{
	public class ArrayList : Java.Lang.Object
	{
		readonly List<Java.Lang.Object> _items;

		public ArrayList(IEnumerable<Java.Lang.Object> items)
		{
			_items = new List<Java.Lang.Object>(items);
		}

		public Java.Lang.Object[] ToArray() => _items.ToArray();
	}
}

namespace Java.IO
{
	public class File : Java.Lang.Object
	{
		public File(string path)
		{
			Path = path;
		}

		public string Path { get; }

		public string AbsolutePath => System.IO.Path.GetFullPath(Path);

		public override string ToString() => Path;
	}

	public class FileNotFoundException : Exception
	{
		public FileNotFoundException(string message) : base(message)
		{
		}
	}
}

namespace Java.Interop
{
	/// <summary>Names a method that Java (the web page's bridge) calls.</summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor)]
	public sealed class ExportAttribute : Attribute
	{
		public ExportAttribute()
		{
		}

		public ExportAttribute(string name)
		{
			Name = name;
		}

		public string Name { get; }
	}
}
