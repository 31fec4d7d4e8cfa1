/*
 * Reads and writes a field by name through reflection. The lookup walks from the object's runtime
 * type up through each base type until one declares the field, and throws MissingFieldException if
 * none does.
 */
using System;
using System.Reflection;

namespace Paratext
{
	/// <summary>Reads and writes fields, private ones included, of an object's type and its base types.</summary>
	public static class ReflectionHelperLite
	{
		public static object GetField(object obj, string name)
		{
			return FindField(obj, name).GetValue(obj);
		}

		public static void SetField(object obj, string name, object value)
		{
			FindField(obj, name).SetValue(obj, value);
		}

		private static FieldInfo FindField(object obj, string name)
		{
			// DeclaredOnly limits each lookup to the fields the type itself declares, so the walk
			// up BaseType is what reaches private fields of base classes.
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public |
				BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			for (Type type = obj.GetType(); type != null; type = type.BaseType)
			{
				FieldInfo field = type.GetField(name, flags);
				if (field != null)
					return field;
			}
			throw new MissingFieldException(obj.GetType().FullName, name);
		}
	}
}
