// Stand-in for CLRSharp (L#, the IL interpreter the game uses to run a mini-game DLL shipped as a TextAsset).
// Instead of interpreting IL it loads the assembly bytes with System.Reflection.Assembly.Load and calls through reflection.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace CLRSharp
{
	public interface ICLRSharp_Logger
	{
		void Log(string str);
		void Log_Warning(string str);
		void Log_Error(string str);
	}

	public interface ICLRType
	{
		string Name { get; }
		string FullName { get; }
		Type TypeForSystem { get; }
		IMethod GetMethod(string funcname, MethodParamList types);
	}

	public interface IMethod
	{
		string Name { get; }
		bool isStatic { get; }
		ICLRType DeclaringType { get; }
		object Invoke(ThreadContext context, object _this, object[] _params);
	}

	public class MethodParamList : List<ICLRType>
	{
		public static MethodParamList constEmpty() { return new MethodParamList(); }
		public static MethodParamList Make(params ICLRType[] types) { var l = new MethodParamList(); if (types != null) l.AddRange(types); return l; }
	}

	public class ThreadContext
	{
		public ThreadContext(CLRSharp_Environment env) { environment = env; }
		public CLRSharp_Environment environment { get; private set; }
	}

	public class CLRSharp_Environment
	{
		private readonly List<Assembly> modules = new List<Assembly>();
		private readonly Dictionary<Type, ICLRType> types = new Dictionary<Type, ICLRType>();

		public CLRSharp_Environment(ICLRSharp_Logger logger) { this.logger = logger; }
		public ICLRSharp_Logger logger { get; private set; }
		public string version { get { return "reflection stand-in"; } }

		public void LoadModule(Stream dllStream)
		{
			var ms = new MemoryStream();
			dllStream.CopyTo(ms);
			var asm = Assembly.Load(ms.ToArray());
			modules.Add(asm);
			if (logger != null) logger.Log("CLRSharp: loaded module " + asm.FullName);
		}

		// A type of a loaded module by full name (or by short name when unique), else a type known to the runtime; null if none.
		public ICLRType GetType(string fullname)
		{
			foreach (var m in modules)
			{
				var t = m.GetType(fullname, false);
				if (t != null) return GetType(t);
			}
			foreach (var m in modules)
				foreach (var t in SafeTypes(m))
					if (t.Name == fullname) return GetType(t);
			var sys = Type.GetType(fullname, false);
			if (sys != null) return GetType(sys);
			foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
			{
				var t = a.GetType(fullname, false);
				if (t != null) return GetType(t);
			}
			if (logger != null) logger.Log_Warning("CLRSharp: type not found: " + fullname);
			return null;
		}

		public ICLRType GetType(Type type)
		{
			if (type == null) return null;
			ICLRType t;
			if (!types.TryGetValue(type, out t)) types[type] = t = new SystemType(this, type);
			return t;
		}

		private static IEnumerable<Type> SafeTypes(Assembly a)
		{
			try { return a.GetTypes(); }
			catch (ReflectionTypeLoadException e) { return Array.FindAll(e.Types, t => t != null); }
		}

		private class SystemType : ICLRType
		{
			private readonly CLRSharp_Environment env;
			public SystemType(CLRSharp_Environment env, Type type) { this.env = env; TypeForSystem = type; }
			public string Name { get { return TypeForSystem.Name; } }
			public string FullName { get { return TypeForSystem.FullName; } }
			public Type TypeForSystem { get; private set; }

			public IMethod GetMethod(string funcname, MethodParamList types)
			{
				var args = new Type[types == null ? 0 : types.Count];
				for (int i = 0; i < args.Length; i++) args[i] = types[i].TypeForSystem;
				const BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
				MethodBase m = funcname == ".ctor" ? TypeForSystem.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, args, null)
					: TypeForSystem.GetMethod(funcname, all, null, args, null);
				if (m == null && env.logger != null) env.logger.Log_Error("CLRSharp: no method " + FullName + "." + funcname + "(" + string.Join<Type>(", ", args) + ")");
				return m == null ? null : new SystemMethod(this, m);
			}
		}

		private class SystemMethod : IMethod
		{
			private readonly MethodBase method;
			public SystemMethod(ICLRType declaring, MethodBase method) { DeclaringType = declaring; this.method = method; }
			public string Name { get { return method.Name; } }
			public bool isStatic { get { return method.IsStatic; } }
			public ICLRType DeclaringType { get; private set; }

			public object Invoke(ThreadContext context, object _this, object[] _params)
			{
				try
				{
					if (method is ConstructorInfo ctor) return ctor.Invoke(_params ?? new object[0]);
					return method.Invoke(method.IsStatic ? null : _this, _params ?? new object[0]);
				}
				catch (TargetInvocationException e)
				{
					var logger = context == null ? null : context.environment.logger;
					if (logger != null) logger.Log_Error("CLRSharp: " + DeclaringType.FullName + "." + Name + " threw " + e.InnerException);
					System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
					throw;
				}
			}
		}
	}
}
