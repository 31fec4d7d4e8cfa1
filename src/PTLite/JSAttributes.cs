using System;

namespace PTLite
{
	/// <summary>Marks a method the page may call, with the description the API self-description gives.</summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class JSCallableMethodAttribute : Attribute
	{
		public JSCallableMethodAttribute(string description)
		{
			this.description = description;
		}

		/// <summary>
		/// argTypes, when set, wins over argType. Either replaces the parameter types shown in the
		/// description, by position.
		/// </summary>
		public string description;
		public string tags;
		/// <summary>
		/// returns wins over returnType, which wins over the method's own return type.
		/// </summary>
		public string returns;
		public Type argType;
		public Type[] argTypes;
		public Type returnType;
	}

	/// <summary>Names the javascript object that a class is exposed as.</summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class JSInteropAttribute : Attribute
	{
		/// <summary>
		/// Without this attribute, the object is named after the class with its first letter
		/// lowered.
		/// </summary>
		public JSInteropAttribute(string name)
		{
			Name = name;
		}

		public string Name { get; }
	}

	/// <summary>For javascript function export: the parameter is a JSON string.</summary>
	[AttributeUsage(AttributeTargets.Parameter)]
	public class JSONAttribute : Attribute
	{
	}
}
