// Stand-in for the IL2CPP runtime bridge (Il2CppInterop, Il2CppSystem). Objects get a native
// pointer from a handle table; injected classes are registered with the interfaces they
// implement; an interface made from a pointer calls the registered object behind it, as the
// vtables IL2CPP builds for injected classes do.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Il2CppSystem
{
	public class Object
	{
		static readonly Dictionary<nint, Object> Handles = new();
		static nint _next;

		public Object(nint pointer) => Pointer = pointer;

		public nint Pointer { get; }

		internal static nint Allocate() => ++_next;
		internal static void Bind(Object obj) => Handles[obj.Pointer] = obj;

		/// <summary>Calls the member of that name on the injected object behind this pointer.</summary>
		protected object CallInjected(string method, params object[] args)
		{
			if (!Handles.TryGetValue(Pointer, out var target) || !Il2CppInterop.Runtime.Injection.ClassInjector.Implements(target.GetType(), GetType()))
				throw new InvalidCastException($"The object at {Pointer} doesn't implement {GetType().Name}.");
			var m = target.GetType().GetMethods().First(x => x.Name == method && x.GetParameters().Length == args.Length);
			return m.Invoke(target, args);
		}
	}
}

namespace Il2CppSystem.Collections.Generic
{
	public class List<T> : System.Collections.Generic.List<T> { }
}

namespace Il2CppInterop.Runtime.InteropTypes.Arrays
{
	public class Il2CppStructArray<T> where T : unmanaged
	{
		readonly T[] _items;
		public Il2CppStructArray(T[] items) => _items = items;
		public static implicit operator T[](Il2CppStructArray<T> a) => a._items;
	}
}

namespace Il2CppInterop.Runtime.Injection
{
	public class Il2CppInterfaceCollection
	{
		public Il2CppInterfaceCollection(IEnumerable<Type> interfaces) => Types = interfaces.ToArray();
		public Type[] Types { get; }
	}

	public class RegisterTypeOptions
	{
		public Il2CppInterfaceCollection Interfaces { get; set; }
	}

	public static class ClassInjector
	{
		static readonly Dictionary<Type, Type[]> Registered = new();

		public static void RegisterTypeInIl2Cpp<T>(RegisterTypeOptions options) where T : class =>
			Registered[typeof(T)] = options?.Interfaces?.Types ?? new Type[0];

		internal static bool Implements(Type type, Type iface) =>
			Registered.TryGetValue(type, out var list) && list.Contains(iface);

		/// <summary>Allocates a native object for an injected class; one never registered can't be made.</summary>
		public static nint DerivedConstructorPointer<T>()
		{
			if (!Registered.ContainsKey(typeof(T)))
				throw new InvalidOperationException($"{typeof(T).Name} isn't registered in Il2Cpp.");
			return Il2CppSystem.Object.Allocate();
		}

		public static void DerivedConstructorBody(Il2CppSystem.Object obj) => Il2CppSystem.Object.Bind(obj);
	}
}
