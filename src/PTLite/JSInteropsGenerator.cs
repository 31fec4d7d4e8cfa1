/*
 * Reflects over a class's public instance methods marked [JSCallableMethod]. It describes them as
 * an API, one ApiDescription per method, and builds a javascript object whose functions forward to
 * C# through window.invokeCSharpAction. Each function's promise is settled through callbacks
 * stored under a per-call id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using PTLite.jsInterops;

namespace PTLite
{
	/// <summary>
	/// Describes the [JSCallableMethod] methods of a class and generates the javascript object that calls them.
	/// </summary>
	public static class JSInteropsGenerator
	{
		public static IEnumerable<MethodInfo> GetJSCallableMethods<T>()
		{
			return typeof(T).GetMethods(BindingFlags.Public | BindingFlags.Instance)
				.Where(m => m.GetCustomAttribute<JSCallableMethodAttribute>() != null);
		}

		public static string ToLowerCC(string name)
		{
			// Only the first character changes: "GetBooks" becomes "getBooks"; null or empty comes
			// back as it is.
			return string.IsNullOrEmpty(name) ? name : char.ToLowerInvariant(name[0]) + name.Substring(1);
		}

		/// <summary>
		/// Find the names of the parameters that take the pane name, the simple data, the JSON data and the cancel id.
		/// </summary>
		public static void GetParamaters(ParameterInfo[] parameters, out string paneParam, out string simpleDataParam,
			out string jsonParam, out string cancelIdParam)
		{
			// The first parameter carrying the attribute wins; with none, the name is null, which
			// Generate turns into undefined.
			string Named<TAttribute>() where TAttribute : Attribute =>
				parameters.FirstOrDefault(p => p.GetCustomAttribute<TAttribute>() != null)?.Name;
			paneParam = Named<PaneAttribute>();
			simpleDataParam = Named<SimpleDataAttribute>();
			jsonParam = Named<JSONAttribute>();
			cancelIdParam = Named<CancelID>();
		}

		public static IEnumerable<ApiDescription> GetJSCallableMethodAttributes<T>()
		{
			return GetJSCallableMethods<T>().Select(m =>
			{
				var attribute = m.GetCustomAttribute<JSCallableMethodAttribute>();
				// argTypes takes precedence over argType. The listed types replace the declared
				// parameter types by position, and parameters past the list keep their own.
				// Example: argType String on (string pane, object data) gives "pane: String, data:
				// Object".
				var argTypes = attribute.argTypes ?? (attribute.argType == null ? new Type[0] : new[] { attribute.argType });
				return new ApiDescription
				{
					name = ToLowerCC(m.Name),
					args = string.Join(", ", m.GetParameters().Select((p, i) => p.Name + ": " + (i < argTypes.Length ? argTypes[i] : p.ParameterType).Name)),
					returns = attribute.returns ?? (attribute.returnType ?? m.ReturnType).Name,
					description = attribute.description,
					tags = attribute.tags,
				};
			});
		}

		/// <summary>
		/// Javascript that defines window.NAME with a function per callable method; each returns a promise of the result.
		/// </summary>
		public static string Generate<T>()
		{
			string name = typeof(T).GetCustomAttribute<JSInteropAttribute>()?.Name ?? ToLowerCC(typeof(T).Name);
			var script = new StringBuilder();
			// An existing window.NAME object is kept, so its other properties survive, but its
			// callbacks and id counter are reset each time the script runs.
			script.Append("(function () { var o = window." + name + " = window." + name + " || {}; o.callbacks = {}; o.toDeleteCallbacks = []; o.nextId = 0;\n");
			script.Append("o.cleanup = function () { o.toDeleteCallbacks.forEach(function (id) { delete o.callbacks[id]; }); o.toDeleteCallbacks = []; };\n");
			// Each call gets a fresh id, such as NAME + "1", and registers resolve and reject
			// under id + "success" and id + "fail". The promise settles only when one of those
			// callbacks is called. Any json that isn't a string is stringified.
			script.Append("o.invoke = function (action, pane, simpleData, json, cancelid) { return new Promise(function (resolve, reject) {" +
				" var id = '" + name + "' + (++o.nextId); o.callbacks[id + 'success'] = resolve; o.callbacks[id + 'fail'] = reject;" +
				" if (json !== undefined && json !== null && typeof json !== 'string') json = JSON.stringify(json);" +
				" window.invokeCSharpAction(pane, action, simpleData, json, cancelid, id); }); };\n");
			foreach (MethodInfo method in GetJSCallableMethods<T>())
			{
				GetParamaters(method.GetParameters(), out string pane, out string simpleData, out string json, out string cancelId);
				string action = ToLowerCC(method.Name);
				string args = string.Join(", ", method.GetParameters().Select(p => p.Name));
				// The function takes all of the method's parameter names but passes only the
				// marked ones to invoke; unmarked parameters are accepted and not sent.
				script.Append("o." + action + " = function (" + args + ") { return o.invoke(" + JsonConvert.ToString(action) + ", " +
					(pane ?? "undefined") + ", " + (simpleData ?? "undefined") + ", " + (json ?? "undefined") + ", " + (cancelId ?? "undefined") + "); };\n");
			}
			script.Append("})();\n");
			return script.ToString();
		}
	}
}
