// Stand-in for SIL.Reflection's ReflectionHelper (part of SIL's libraries): reads non-public fields and calls
// non-public methods by name.
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace SIL.Reflection
{
	public static class ReflectionHelper
	{
		private const BindingFlags AnyMember = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		/// <summary>The value of a static field (of any visibility) of the type or its base types.</summary>
		public static object GetField(Type type, string fieldName)
		{
			for (Type t = type; t != null; t = t.BaseType)
			{
				FieldInfo field = t.GetField(fieldName, AnyMember | BindingFlags.Static);
				if (field != null)
					return field.GetValue(null);
			}
			throw new MissingFieldException(type.FullName, fieldName);
		}

		/// <summary>Calls an instance method (of any visibility) that takes these arguments and returns its result.</summary>
		public static object GetResult(object obj, string methodName, object[] args)
		{
			args = args ?? new object[0];
			for (Type t = obj.GetType(); t != null; t = t.BaseType)
			{
				MethodInfo method = t.GetMethods(AnyMember | BindingFlags.Instance)
					.FirstOrDefault(m => m.Name == methodName && Accepts(m.GetParameters(), args));
				if (method == null)
					continue;
				try
				{
					return method.Invoke(obj, args);
				}
				catch (TargetInvocationException e) when (e.InnerException != null)
				{
					ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				}
			}
			throw new MissingMethodException(obj.GetType().FullName, methodName);
		}

		private static bool Accepts(ParameterInfo[] parameters, object[] args)
		{
			if (parameters.Length != args.Length)
				return false;
			for (int i = 0; i < args.Length; i++)
			{
				Type type = parameters[i].ParameterType;
				bool fits = args[i] == null ? !type.IsValueType || Nullable.GetUnderlyingType(type) != null : type.IsInstanceOfType(args[i]);
				if (!fits)
					return false;
			}
			return true;
		}
	}
}
