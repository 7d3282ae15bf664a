/*
 * Reflection helpers over Type, MemberInfo and Assembly: they resolve properties and events from
 * accessor methods, pick constructors, check accessor-based traits, and test for disposed or
 * metadata-only assemblies. TransformType rebuilds a type by recursing through by-ref, array and
 * constructed generic shapes and mapping each leaf type. GetRuntimeType maps each leaf through
 * Type.GetType. Most helpers throw ArgumentNullException on null input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Microsoft.VisualStudio.DesignTools.Utility.Extensions
{
	public static class ReflectionExtensions
	{
		public static PropertyInfo GetProperty(this Type type, MethodInfo methodInfo)
		{
			if (type == null)
				throw new ArgumentNullException("type");
			if (methodInfo == null)
				throw new ArgumentNullException("methodInfo");

			if (!methodInfo.IsSpecialName)
			{
				// We only support getting the property from the getter or setter MethodInfo, not an extension method
				return null; 
			}

			// The flags mirror the accessor's static trait and take both visibilities, since a
			// property with one public accessor counts as public; matching is by accessor
			// identity, so a getter or setter MethodInfo maps back to its property.
			var binding = methodInfo.IsStatic ? BindingFlags.Static : BindingFlags.Instance;
			binding |= BindingFlags.Public | BindingFlags.NonPublic;
			foreach (var prop in type.GetProperties(binding))
			{
				if (prop.SetMethod == methodInfo || prop.GetMethod == methodInfo)
					return prop;
			}

			return null;
		}

		public static EventInfo GetEvent(this Type type, MethodInfo methodInfo)
		{
			if (type == null)
				throw new ArgumentNullException("type");
			if (methodInfo == null)
				throw new ArgumentNullException("methodInfo");

			if (!methodInfo.IsSpecialName)
			{
				// We only support getting the event from the add or remove accessors, not an extension method
				return null;
			}

			var methodName = methodInfo.Name;

			// converts from "add_Foo" to "Foo"
			var underscore = methodName.IndexOf('_');
			// Drops everything up to the first underscore, so add_Clicked becomes Clicked; a name
			// with no underscore stays whole because IndexOf gives -1.
			methodName = methodName.Substring(underscore + 1);

			// This resolves to the instance method Type.GetEvent(string), which looks up public
			// events only.
			return type.GetEvent(methodName);
		}

		public static ConstructorInfo GetMinimumArityConstructor(this Type type, bool publicOnly = false)
		{
			if (type == null)
				throw new ArgumentNullException("type");

			// GetConstructor with EmptyTypes finds only a public parameterless constructor, and
			// that constructor wins outright.
			var constructor = type.GetConstructor(System.Type.EmptyTypes);
			if (constructor != null)
				return constructor;

			var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

			// Otherwise keeps public constructors, plus protected ones unless publicOnly is set,
			// ordered by parameter count. Ties keep reflection order, and no match yields null.
			var constructors = from c in type.GetConstructors(flags)
							   where c.IsPublic || (!publicOnly && c.IsFamily)
							   orderby c.GetParameters().Length
							   select c;

			return constructors.FirstOrDefault();
		}

		public static IEnumerable<Type> GetDefinedInterfaces(this Type type, bool allowDeclaringType = true)
		{
			if (type == null)
				throw new ArgumentNullException("type");

			var interfaces = type.GetInterfaces();

			var baseType = type.BaseType;
			if (baseType == null)
				return interfaces;

			// For a nested type that derives from its enclosing type, the enclosing type is passed
			// over, so interfaces it introduces stay in the result.
			if (!allowDeclaringType)
			{
				// This is an unusual case. If the base type is the declaring type, we skip it and go up the chain one further.
				if (baseType == type.DeclaringType)
					baseType = baseType.BaseType;

				if (baseType == null)
					return interfaces;
			}

			var baseInterfaces = baseType.GetInterfaces();

			// Except yields a deferred, distinct sequence of the interfaces the base type does not
			// have.
			return interfaces.Except(baseInterfaces);
		}

		public static bool IsAbstract(this EventInfo eventInfo)
		{
			if (eventInfo == null)
				throw new ArgumentNullException("eventInfo");

			var addMethod = eventInfo.AddMethod;
			if (addMethod != null)
				return addMethod.IsAbstract;

			var removeMethod = eventInfo.RemoveMethod;
			if (removeMethod != null)
				return removeMethod.IsAbstract;

			throw new InvalidOperationException("Cannot call IsAbstact on an event without an add or remove method.");
		}

		public static bool IsAbstract(this PropertyInfo property)
		{
			if (property == null)
				throw new ArgumentNullException("property");

			var getter = property.GetMethod;
			if (getter != null)
				return getter.IsAbstract;

			var setter = property.SetMethod;
			if (setter != null)
				return setter.IsAbstract;

			throw new InvalidOperationException("Cannot call IsAbstract on a property without a getter or setter.");
		}

		public static IEnumerable<PropertyInfo> GetAbstractProperties(this Type type)
		{
			if (type == null)
				throw new ArgumentNullException("type");
			if (!type.IsAbstract)
				throw new InvalidOperationException("Cannot call GetAbstractProperties on non-abstract class " + type.Name);

			var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

			// Deferred query over instance properties of any visibility, filtered by the
			// IsAbstract extension for properties.
			return from p in type.GetProperties(flags)
				   where p.IsAbstract()
				   select p;
		}

		public static bool IsStatic(this Type type)
		{
			if (type == null)
				throw new ArgumentNullException("type");

			// C# static classes compile to types marked both abstract and sealed.
			return type.IsSealed && type.IsAbstract;
		}

		public static bool IsStatic(this PropertyInfo property)
		{
			if (property == null)
				throw new ArgumentNullException("property");

			var getter = property.GetMethod;
			if (getter != null)
				return getter.IsStatic;

			var setter = property.SetMethod;
			if (setter != null)
				return setter.IsStatic;

			throw new InvalidOperationException("Cannot call IsStatic on a property without a getter or setter.");
		}

		public static bool IsPrivate(this PropertyInfo property)
		{
			if (property == null)
				throw new ArgumentNullException("property");

			// A missing accessor counts as private. A property with only a private getter is
			// private, while any non-private accessor makes it not private.
			var isGetterPrivate = (property.GetMethod != null) ? property.GetMethod.IsPrivate : true;
			var isSetterPrivate = (property.SetMethod != null) ? property.SetMethod.IsPrivate : true;
			return isGetterPrivate && isSetterPrivate;
		}

		public static bool IsPrivate(this EventInfo eventInfo)
		{
			if (eventInfo == null)
				throw new ArgumentNullException("eventInfo");

			var isAddPrivate = (eventInfo.AddMethod != null) ? eventInfo.AddMethod.IsPrivate : true;
			var isRemovePrivate = (eventInfo.RemoveMethod != null) ? eventInfo.RemoveMethod.IsPrivate : true;
			return isAddPrivate && isRemovePrivate;
		}

		public static bool IsOverride(this PropertyInfo property)
		{
			if (property == null)
				throw new ArgumentNullException("property");

			var getter = property.GetMethod;
			// Delegates to the IsOverride extension on the getter, or on the setter when there is
			// no getter.
			if (getter != null)
				return getter.IsOverride();

			var setter = property.SetMethod;
			if (setter != null)
				return setter.IsOverride();

			throw new InvalidOperationException("Cannot call IsOverride on a property without a getter or setter.");
		}

		/// <summary>
		/// A virtual method that reuses its base's slot, as an override does, rather than taking a new one.
		/// </summary>
		public static bool IsOverride(this MethodInfo method)
		{
			if (method == null)
				throw new ArgumentNullException("method");

			return method.IsVirtual && (method.Attributes & MethodAttributes.VtableLayoutMask) == MethodAttributes.ReuseSlot;
		}

		public static bool IsDynamic(this Type type)
		{
			if (type == null)
				throw new ArgumentNullException("type");

			var isDynamic = false;
			try
			{
				// Tests every type that GetElementTypes yields for a dynamic assembly; any
				// exception counts as not dynamic.
				isDynamic = type.GetElementTypes().Any(t => t.Assembly.IsDynamic);
			}
			catch
			{
			}
			return isDynamic;
		}

		/// <summary>
		/// The types a type is built from: the type itself, or for by-ref, pointer and array types the
		/// element's, and for constructed generic types the definition's and each argument's.
		/// </summary>
		public static IEnumerable<Type> GetElementTypes(this Type type)
		{
			if (type.HasElementType)
				return type.GetElementType().GetElementTypes();

			if (type.IsGenericType && !type.IsGenericTypeDefinition)
				return new[] { type.GetGenericTypeDefinition() }.Concat(type.GetGenericArguments().SelectMany(a => a.GetElementTypes()));

			return new[] { type };
		}

		public static IList<CustomAttributeData> CustomAttributesData(this MemberInfo member)
		{
			if (member == null)
				return new List<CustomAttributeData>();

			try
			{
				// A null member or a failure while reading attributes gives an empty list.
				return member.GetCustomAttributesData();
			}
			catch
			{
				return new List<CustomAttributeData>();
			}
		}

		public static bool IsDisposed(this Type type)
		{
			if (type == null)
				throw new ArgumentNullException("type");

			try
			{
				// Checks the type's own assembly first. A constructed generic then checks its
				// definition and each argument; otherwise the element type of arrays, pointers and
				// by-ref types is checked. List<Foo> counts as disposed when Foo's assembly is.
				// Any exception also counts as disposed.
				if (type.Assembly.IsDisposed())
					return true;

				if (type.IsGenericType && !type.IsGenericTypeDefinition)
				{
					if (type.GetGenericTypeDefinition().IsDisposed())
						return true;

					if (type.GetGenericArguments().Any(a => a.IsDisposed()))
						return true;
				}
				else if (type.HasElementType && type.GetElementType().IsDisposed())
				{
					return true;
				}
			}
			catch
			{
				return true;
			}

			return false;
		}

		public static bool IsDisposed(this Assembly assembly)
		{
			if (assembly == null)
				throw new ArgumentNullException("assembly");

			// Only assemblies that implement IDisposed can report disposal; all others count as
			// live.
			var disposable = assembly as IDisposed;
			if (disposable == null)
				return false;

			return disposable.IsDisposed;
		}

		public static bool CanResolveAssembly(this Type type)
		{
			try
			{
				if (type?.Assembly == null || type.Assembly.IsDisposed())
					return false;

				// Types that are not metadata-only resolve at once. Metadata-only types, other
				// than generic parameters, also need every base type's assembly to be undisposed.
				// Any exception gives false.
				if (!type.IsMetadataOnly())
					return true; // no need to walk up base types because we're not in metadata land

				var forceIgnoreCase = type.Assembly.GlobalAssemblyCache;
				if (!type.IsGenericParameter)
				{
					for (type = type.BaseType; type != null; type = type.BaseType)
					{
						if (type.Assembly.IsDisposed())
							return false;

						forceIgnoreCase = type.Assembly.GlobalAssemblyCache;
					}
				}
			}
			catch
			{
				return false;
			}

			return true;
		}

		public static bool IsMetadataOnly(this Type type)
		{
			if (type == null)
				throw new ArgumentNullException("type");

			return type as Microsoft.MetadataReader.IMetadataOnly != null;
		}

		public static bool IsMetadataOnly(this Assembly assembly)
		{
			if (assembly == null)
				throw new ArgumentNullException("assembly");

			return assembly as Microsoft.MetadataReader.IMetadataOnly != null;
		}

		public static Type TransformType(Type type, Func<Type, Type> typeTransform)
		{
			if (type == null || typeTransform == null)
				return type;

			// The recursion rebuilds the shape around transformed parts; any part that maps to
			// null makes the whole result null.
			if (type.IsByRef)
			{
				var transformedType = TransformType(type.GetElementType(), typeTransform);
				return transformedType?.MakeByRefType();
			}

			if (type.IsArray)
			{
				var transformedType = TransformType(type.GetElementType(), typeTransform);
				if (transformedType != null)
				{
					var rank = type.GetArrayRank();

					// Rank 1 uses MakeArrayType() to get a zero-based vector like int[], since
					// MakeArrayType(1) would make the distinct multidimensional int[*] type.
					if (rank == 1)
						return transformedType.MakeArrayType();
					else
						return transformedType.MakeArrayType(rank);
				}

				return null;
			}

			// Example: List<Foo>[] becomes the transformed List<> definition applied to the
			// transformed Foo, then made into an array.
			if (type.IsGenericType && !type.IsGenericTypeDefinition)
			{
				var genericTypeDefinition = TransformType(type.GetGenericTypeDefinition(), typeTransform);
				if (genericTypeDefinition == null)
					return null;

				var genericArguments = type.GetGenericArguments();
				for (int i = 0; i < genericArguments.Length; i++)
				{
					var genericArgument = TransformType(genericArguments[i], typeTransform);
					if (genericArgument == null)
						return null;

					genericArguments[i] = genericArgument;
				}

				return genericTypeDefinition.MakeGenericType(genericArguments);
			}

			// can be null, e.g. "<Module>[]" type arrays
			if (string.IsNullOrEmpty(type.FullName))
				return null;

			return typeTransform(type);
		}

		public static Type GetRuntimeType(Type referenceType)
		{
			// Maps each leaf type to the type with the same assembly-qualified name loaded in the
			// current AppDomain, or to null when none resolves.
			return TransformType(referenceType, GetTypeFromAppDomain);
		}

		private static Type GetTypeFromAppDomain(Type type)
		{
			var typeName = type.AssemblyQualifiedName;
			if (!string.IsNullOrEmpty(typeName))
			{
				try
				{
					return Type.GetType(typeName);
				}
				catch
				{
				}
			}

			return null;
		}
	}
}
