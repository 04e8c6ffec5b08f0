// Stand-in for Visual Studio's automation objects (EnvDTE, VSLangProj, CommandBars), which only
// Visual Studio itself provides: one DispatchProxy answers any of their interfaces from the
// properties, methods and event handlers it is given, and refuses every other member.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace VisualStudio
{
	public class Automation : DispatchProxy
	{
		private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
		private readonly Dictionary<string, Func<object[], object>> _methods = new Dictionary<string, Func<object[], object>>();
		private readonly Dictionary<string, List<Delegate>> _handlers = new Dictionary<string, List<Delegate>>();

		public static T Create<T>()
		{
			return DispatchProxy.Create<T, Automation>();
		}

		/// <summary>
		/// The stand-in behind an automation object made by Create.
		/// </summary>
		public static Automation Of(object automationObject)
		{
			return (Automation)automationObject;
		}

		/// <summary>
		/// A collection interface over the list: enumerable, counted, and indexed from 1 or by name.
		/// </summary>
		public static T Collection<T>(IList items)
		{
			T collection = Create<T>();
			Of(collection)
				.On("GetEnumerator", args => items.GetEnumerator())
				.On("get_Count", args => items.Count)
				.On("Item", args => Find(items, args[0]))
				.On("get_Item", args => Find(items, args[0]));
			return collection;
		}

		public Automation Set(string property, object value)
		{
			_values[property] = value;
			return this;
		}

		public Automation On(string method, Func<object[], object> body)
		{
			_methods[method] = body;
			return this;
		}

		/// <summary>
		/// Calls the handlers added to the event, with its arguments.
		/// </summary>
		public void Raise(string eventName, params object[] args)
		{
			List<Delegate> handlers;
			if (_handlers.TryGetValue(eventName, out handlers))
			{
				foreach (Delegate handler in handlers.ToArray())
				{
					handler.DynamicInvoke(args);
				}
			}
		}

		protected override object Invoke(MethodInfo method, object[] args)
		{
			Func<object[], object> body;
			if (_methods.TryGetValue(method.Name, out body))
			{
				return body(args);
			}
			string member = method.Name.Substring(method.Name.IndexOf('_') + 1);
			if (method.Name.StartsWith("get_") && args.Length == 0 && _values.ContainsKey(member))
			{
				return _values[member];
			}
			if (method.Name.StartsWith("set_") && args.Length == 1)
			{
				_values[member] = args[0];
				return null;
			}
			if (method.Name.StartsWith("add_") || method.Name.StartsWith("remove_"))
			{
				if (!_handlers.ContainsKey(member))
				{
					_handlers[member] = new List<Delegate>();
				}
				if (method.Name.StartsWith("add_"))
				{
					_handlers[member].Add((Delegate)args[0]);
				}
				else
				{
					_handlers[member].Remove((Delegate)args[0]);
				}
				return null;
			}
			throw new NotImplementedException(method.DeclaringType.Name + "." + method.Name + " is not part of the Visual Studio stand-in");
		}

		private static object Find(IList items, object index)
		{
			if (index is int)
			{
				return items[(int)index - 1];
			}
			foreach (object item in items)
			{
				if (Equals(Of(item)._values["Name"], index))
				{
					return item;
				}
			}
			throw new ArgumentException("No item named " + index);
		}
	}
}
