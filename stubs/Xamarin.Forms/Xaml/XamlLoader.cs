// Stands in for Xamarin.Forms.Xaml's run-time XAML loader: builds a page's or view's element tree from its XAML.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Xaml
{
	sealed class XamlLoader
	{
		const string FormsNamespace = "http://xamarin.com/schemas/2014/forms";
		static readonly string[] XamlNamespaces = { "http://schemas.microsoft.com/winfx/2009/xaml", "http://schemas.microsoft.com/winfx/2006/xaml" };
		static readonly Dictionary<string, Type> Types = new Dictionary<string, Type>();

		// An element being built: its object, the name scope its x:Name goes to, and the element it sits in.
		sealed class Node
		{
			public object Instance;
			public XElement Element;
			public INameScope Scope;
			public Node Parent;
			public string[] ConstructorArguments = new string[0];
		}

		readonly object root;

		XamlLoader(object root) => this.root = root;

		public static void Load(object view, string xaml)
		{
			var element = XDocument.Parse(xaml, LoadOptions.SetLineInfo).Root;
			var scope = new NameScope();
			if (view is BindableObject bindable)
				NameScope.SetNameScope(bindable, scope);
			new XamlLoader(view).Fill(new Node { Instance = view, Element = element, Scope = scope });
		}

		#region Elements

		object CreateValue(XElement element, Node parent, INameScope scope = null)
		{
			if (element.Name.NamespaceName == FormsNamespace && element.Name.LocalName == "DataTemplate")
				return Template(element, parent);
			var node = new Node { Element = element, Parent = parent, Scope = scope ?? parent.Scope };
			node.Instance = Construct(ResolveElementType(element), node);
			Fill(node);
			return node.Instance;
		}

		/// <summary>
		/// Only a parameterless constructor, or one whose every parameter carries a
		/// ParameterAttribute naming an attribute on the element, is used here. x:Arguments and
		/// x:FactoryMethod are not read in this stub, unlike Xamarin.Forms, which builds the object
		/// from them.
		/// </summary>
		object Construct(Type type, Node node)
		{
			if (type.IsValueType || type.GetConstructor(Type.EmptyTypes) != null)
				return Activator.CreateInstance(type);
			var attributes = node.Element.Attributes().Where(a => !a.IsNamespaceDeclaration).ToList();
			foreach (var constructor in type.GetConstructors().Where(c => c.GetParameters().Length > 0))
			{
				var parameters = constructor.GetParameters();
				var values = parameters.Select(p => attributes.FirstOrDefault(a => a.Name.LocalName == p.GetCustomAttribute<ParameterAttribute>()?.Name)).ToList();
				if (values.Any(v => v == null))
					continue;
				node.ConstructorArguments = values.Select(v => v.Name.LocalName).ToArray();
				return constructor.Invoke(values.Select((v, i) => Convert(AttributeValue(v, node), parameters[i].ParameterType, null, node)).ToArray());
			}
			throw Error(node.Element, $"No constructor of {type} fits the attributes");
		}

		void Fill(Node node)
		{
			var name = XamlAttribute(node.Element, "Name");
			if (name != null)
				Register(node, name.Value);
			var propertyElements = node.Element.Elements().Where(IsPropertyElement).ToList();
			foreach (var resources in propertyElements.Where(e => MemberName(e.Name.LocalName) == "Resources"))
				SetPropertyElement(node, resources);
			var attributes = node.Element.Attributes()
				.Where(a => !a.IsNamespaceDeclaration && !XamlNamespaces.Contains(a.Name.NamespaceName) && !node.ConstructorArguments.Contains(a.Name.LocalName))
				.OrderBy(a => a.Name.LocalName != "Property");
			foreach (var attribute in attributes)
				SetMember(node, attribute.Name.Namespace == XNamespace.None ? node.Element.GetDefaultNamespace() : attribute.Name.Namespace, attribute.Name.LocalName, AttributeValue(attribute, node), attribute);
			foreach (var child in node.Element.Nodes())
			{
				if (child is XElement element)
				{
					if (!IsPropertyElement(element))
						AddContent(node, CreateValue(element, node), Key(element), element);
					else if (MemberName(element.Name.LocalName) != "Resources")
						SetPropertyElement(node, element);
				}
				else if (child is XText text && !string.IsNullOrWhiteSpace(text.Value))
					AddContent(node, text.Value.Trim(), null, text);
			}
		}

		void Register(Node node, string name)
		{
			node.Scope.RegisterName(name, node.Instance);
			if (node.Instance is VisualStateGroup group)
				group.Name = name;
			else if (node.Instance is VisualState state)
				state.Name = name;
			else if (node.Instance is Element element)
				element.StyleId ??= name;
		}

		object Template(XElement element, Node parent)
		{
			var content = element.Elements().Single();
			return new DataTemplate(() =>
			{
				var scope = new NameScope();
				var value = CreateValue(content, parent, scope);
				if (value is BindableObject bindable)
					NameScope.SetNameScope(bindable, scope);
				return value;
			});
		}

		static bool IsPropertyElement(XElement element) => element.Name.LocalName.Contains('.');

		static string MemberName(string qualifiedName) => qualifiedName.Substring(qualifiedName.LastIndexOf('.') + 1);

		static string Key(XElement element) => (string)XamlAttribute(element, "Key");

		static XAttribute XamlAttribute(XElement element, string name) => XamlNamespaces.Select(ns => element.Attribute(XName.Get(name, ns))).FirstOrDefault(a => a != null);

		#endregion

		#region Members

		void SetPropertyElement(Node node, XElement propertyElement)
		{
			var children = propertyElement.Elements().ToList();
			if (children.Count == 0)
				SetMember(node, propertyElement.Name.Namespace, propertyElement.Name.LocalName, propertyElement.Value.Trim(), propertyElement);
			foreach (var child in children)
				SetMember(node, propertyElement.Name.Namespace, propertyElement.Name.LocalName, CreateValue(child, node), child, Key(child));
		}

		void AddContent(Node node, object value, string key, XObject source)
		{
			var type = node.Instance.GetType();
			var contentProperty = type.GetCustomAttribute<ContentPropertyAttribute>(true);
			if (contentProperty != null)
				SetMember(node, node.Element.Name.Namespace, contentProperty.Name, value, source, key);
			else if (!AddTo(node.Instance, value, key))
				throw Error(source, $"{type} has no content property");
		}

		// A member written as Name or Owner.Name: a property (set, or added to when it holds a collection), an attached property or an event.
		void SetMember(Node node, XNamespace ownerNamespace, string qualifiedName, object value, XObject source, string key = null)
		{
			var type = node.Instance.GetType();
			var name = MemberName(qualifiedName);
			var owner = type;
			if (qualifiedName.Contains('.'))
			{
				var ownerName = ownerNamespace + qualifiedName.Substring(0, qualifiedName.LastIndexOf('.'));
				var declaringType = ownerName == node.Element.Name ? type : ResolveType(ownerName, source);
				if (!declaringType.IsAssignableFrom(type))
					owner = declaringType;
			}
			var property = owner == type ? Property(type, name) : null;
			var bindableProperty = BindablePropertyOf(owner, name);
			var @event = owner == type ? type.GetEvent(name) : null;
			if (@event != null)
			{
				Hook(node.Instance, @event, value as string, source);
				return;
			}
			if (property == null && bindableProperty == null)
				throw Error(source, $"No property, bindable property, or event found for '{name}' on {type}");

			var targetType = property?.PropertyType ?? bindableProperty.ReturnType;
			var converterSource = property ?? (MemberInfo)owner.GetMethod("Get" + name, BindingFlags.Public | BindingFlags.Static);

			if (value is BindingBase binding && bindableProperty != null && !typeof(BindingBase).IsAssignableFrom(targetType))
			{
				((BindableObject)node.Instance).SetBinding(bindableProperty, binding);
				return;
			}
			if (value != null && !(value is string) && !targetType.IsInstanceOfType(value))
			{
				var current = property?.CanRead == true ? property.GetValue(node.Instance) : bindableProperty != null ? ((BindableObject)node.Instance).GetValue(bindableProperty) : null;
				if (current != null && AddTo(current, value, key))
					return;
			}
			value = Convert(value, targetType, converterSource, node, source);
			if (property?.SetMethod?.IsPublic == true)
				property.SetValue(node.Instance, value);
			else if (bindableProperty != null)
				((BindableObject)node.Instance).SetValue(bindableProperty, value);
			else
				throw Error(source, $"'{name}' on {type} is read-only");
		}

		void Hook(object instance, EventInfo @event, string handler, XObject source)
		{
			var parameters = @event.EventHandlerType.GetMethod("Invoke").GetParameters().Length;
			for (var type = root.GetType(); type != null; type = type.BaseType)
			{
				var method = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(m => m.Name == handler && m.GetParameters().Length == parameters);
				if (method != null)
				{
					@event.AddEventHandler(instance, method.CreateDelegate(@event.EventHandlerType, root));
					return;
				}
			}
			throw Error(source, $"No method {handler} with the signature of {@event.Name} on {root.GetType()}");
		}

		static bool AddTo(object collection, object value, string key)
		{
			if (collection is ResourceDictionary resources)
			{
				if (key != null)
					resources.Add(key, value);
				else if (value is Style style)
					resources.Add(style);
				else
					return false;
				return true;
			}
			if (collection is IList list)
			{
				list.Add(value);
				return true;
			}
			var add = collection.GetType().GetInterfaces()
				.Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ICollection<>) && i.GetGenericArguments()[0].IsInstanceOfType(value))
				.Select(i => i.GetMethod("Add")).FirstOrDefault();
			add?.Invoke(collection, new[] { value });
			return add != null;
		}

		static PropertyInfo Property(Type type, string name)
		{
			for (; type != null; type = type.BaseType)
			{
				var property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
				if (property != null && property.GetIndexParameters().Length == 0)
					return property;
			}
			return null;
		}

		static BindableProperty BindablePropertyOf(Type type, string name) =>
			type.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)?.GetValue(null) as BindableProperty;

		#endregion

		#region Values

		object AttributeValue(XAttribute attribute, Node node)
		{
			var text = attribute.Value;
			if (text.StartsWith("{}", StringComparison.Ordinal))
				return text.Substring(2);
			if (!text.StartsWith("{", StringComparison.Ordinal))
				return text;
			var position = 0;
			return Markup(text, ref position, node, attribute);
		}

		// {Name positional, Key=value, ...}: values are quoted ('...' or "..."), nested {...}, or plain text; \ escapes.
		object Markup(string text, ref int i, Node node, XObject source)
		{
			i++;
			var start = i;
			while (i < text.Length && !char.IsWhiteSpace(text[i]) && text[i] != '}' && text[i] != ',')
				i++;
			var name = text.Substring(start, i - start);
			var positional = new List<object>();
			var named = new List<KeyValuePair<string, object>>();
			while (true)
			{
				SkipSpace(text, ref i);
				if (i >= text.Length)
					throw Error(source, $"Unterminated markup extension: {text}");
				if (text[i] == '}')
				{
					i++;
					break;
				}
				if (text[i] == ',')
				{
					i++;
					continue;
				}
				string key = null;
				if (text[i] != '{' && text[i] != '\'' && text[i] != '"')
				{
					var word = Plain(text, ref i, true);
					if (i < text.Length && text[i] == '=')
					{
						i++;
						SkipSpace(text, ref i);
						key = word;
					}
					else
					{
						positional.Add(word);
						continue;
					}
				}
				var value = text[i] == '{' ? Markup(text, ref i, node, source) : text[i] == '\'' || text[i] == '"' ? Quoted(text, ref i) : Plain(text, ref i, false);
				if (key == null)
					positional.Add(value);
				else
					named.Add(new KeyValuePair<string, object>(key, value));
			}
			return ProvideValue(name, positional, named, node, source);
		}

		static void SkipSpace(string text, ref int i)
		{
			while (i < text.Length && char.IsWhiteSpace(text[i]))
				i++;
		}

		static string Plain(string text, ref int i, bool stopAtEquals)
		{
			var value = new StringBuilder();
			for (; i < text.Length && text[i] != ',' && text[i] != '}' && !(stopAtEquals && text[i] == '='); i++)
				value.Append(text[i] == '\\' && i + 1 < text.Length ? text[++i] : text[i]);
			return value.ToString().Trim();
		}

		static string Quoted(string text, ref int i)
		{
			var quote = text[i++];
			var value = new StringBuilder();
			for (; i < text.Length && text[i] != quote; i++)
				value.Append(text[i] == '\\' && i + 1 < text.Length ? text[++i] : text[i]);
			i++;
			return value.ToString();
		}

		object ProvideValue(string name, List<object> positional, List<KeyValuePair<string, object>> named, Node node, XObject source)
		{
			var colon = name.IndexOf(':');
			var ns = colon < 0 ? node.Element.GetDefaultNamespace() : node.Element.GetNamespaceOfPrefix(name.Substring(0, colon));
			var argument = positional.FirstOrDefault() as string;
			if (XamlNamespaces.Contains(ns?.NamespaceName))
			{
				if (name.EndsWith(":Static", StringComparison.Ordinal))
					return StaticMember(argument, node, source);
				if (name.EndsWith(":Reference", StringComparison.Ordinal))
					return Reference(argument, node, source);
			}
			else if (ns?.NamespaceName == FormsNamespace)
			{
				if (name == "StaticResource")
					return Resource(argument, node, source);
				if (name == "Binding")
				{
					var binding = new Binding(argument ?? ".");
					var bindingNode = new Node { Instance = binding, Element = node.Element, Parent = node.Parent, Scope = node.Scope };
					foreach (var pair in named)
						SetMember(bindingNode, XNamespace.None, pair.Key, pair.Value, source);
					return binding;
				}
			}
			// Only x:Static, x:Reference, StaticResource and Binding get a value here. Any other
			// extension, such as DynamicResource, TemplateBinding, x:Type or x:Null, throws in
			// this stub, unlike Xamarin.Forms, which provides values for them.
			throw Error(source, $"Unknown markup extension {{{name}}}");
		}

		object StaticMember(string qualifiedName, Node node, XObject source)
		{
			var dot = qualifiedName.LastIndexOf('.');
			var type = ResolveTypeName(qualifiedName.Substring(0, dot), node.Element);
			var name = qualifiedName.Substring(dot + 1);
			const BindingFlags flags = BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy;
			var field = type.GetField(name, flags);
			if (field != null)
				return field.GetValue(null);
			var property = type.GetProperty(name, flags);
			if (property != null)
				return property.GetValue(null);
			throw Error(source, $"No static member {qualifiedName}");
		}

		static object Reference(string name, Node node, XObject source)
		{
			for (; node != null; node = node.Parent)
			{
				var value = node.Scope?.FindByName(name);
				if (value != null)
					return value;
			}
			throw Error(source, $"Can not find the object referenced by {name}");
		}

		// Through the resources of the elements the value sits in, then the application's.
		static object Resource(string key, Node node, XObject source)
		{
			for (; node != null; node = node.Parent)
			{
				var resources = node.Instance as ResourceDictionary ?? (node.Instance is IResourcesProvider provider && provider.IsResourcesCreated ? provider.Resources : null);
				if (resources != null && resources.TryGetValue(key, out var value))
					return value;
			}
			if (Application.Current != null && ((IResourcesProvider)Application.Current).IsResourcesCreated && Application.Current.Resources.TryGetValue(key, out var applicationValue))
				return applicationValue;
			throw Error(source, $"StaticResource not found for key {key}");
		}

		object Convert(object value, Type target, MemberInfo converterSource, Node node, XObject source = null)
		{
			if (value == null || target.IsInstanceOfType(value))
				return value;
			var type = Nullable.GetUnderlyingType(target) ?? target;
			if (value is string text)
			{
				if (type == typeof(BindableProperty))
					return SetterProperty(text, node, source);
				if (type == typeof(Type))
					return ResolveTypeName(text, node.Element);
				var converter = (converterSource == null ? null : TypeConversion.GetConverter(converterSource)) ?? TypeConversion.GetConverter(type);
				if (converter != null)
					return converter.ConvertFromInvariantString(text);
				if (type.IsEnum)
					return Enum.Parse(type, text, true);
				if (type.IsPrimitive || type == typeof(decimal))
					return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
			}
			var implicitOperator = TypeConversion.GetImplicitConversionOperator(type, value.GetType(), type) ?? TypeConversion.GetImplicitConversionOperator(value.GetType(), value.GetType(), type);
			if (implicitOperator != null)
				return implicitOperator.Invoke(null, new[] { value });
			if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
				return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
			throw Error(source ?? node.Element, $"Cannot convert \"{value}\" into {target}");
		}

		// Setter.Property: Name (on the style's target type) or Owner.Name.
		BindableProperty SetterProperty(string text, Node node, XObject source)
		{
			var dot = text.LastIndexOf('.');
			Type owner = null;
			if (dot >= 0)
				owner = ResolveTypeName(text.Substring(0, dot), node.Element);
			for (var parent = node.Parent; owner == null && parent != null; parent = parent.Parent)
				owner = (parent.Instance as Style)?.TargetType ?? (parent.Instance as VisualElement)?.GetType();
			return BindablePropertyOf(owner, text.Substring(dot + 1)) ?? throw Error(source, $"No bindable property {text}");
		}

		#endregion

		#region Types

		Type ResolveTypeName(string qualifiedName, XElement context)
		{
			var colon = qualifiedName.IndexOf(':');
			var ns = colon < 0 ? context.GetDefaultNamespace() : context.GetNamespaceOfPrefix(qualifiedName.Substring(0, colon));
			return ResolveType(ns + qualifiedName.Substring(colon + 1), context);
		}

		Type ResolveElementType(XElement element)
		{
			var typeArguments = (string)XamlAttribute(element, "TypeArguments");
			if (typeArguments == null)
				return ResolveType(element.Name, element);
			var arguments = typeArguments.Split(',').Select(a => ResolveTypeName(a.Trim(), element)).ToArray();
			return ResolveType(element.Name, element, arguments.Length).MakeGenericType(arguments);
		}

		// The XF namespace, x:Boolean and the like, clr-namespace:N;assembly=A (searched in A, then by namespace in the
		// page's assembly and the loaded ones: FM names the app's own assembly).
		Type ResolveType(XName name, XObject source, int typeArguments = 0)
		{
			var localName = typeArguments == 0 ? name.LocalName : name.LocalName + "`" + typeArguments;
			var key = "{" + name.NamespaceName + "}" + localName;
			lock (Types)
			{
				if (Types.TryGetValue(key, out var known))
					return known;
			}
			var ns = name.NamespaceName;
			Type type = null;
			if (XamlNamespaces.Contains(ns))
				type = typeof(object).Assembly.GetType("System." + name.LocalName);
			else if (ns == FormsNamespace)
				type = typeof(Element).Assembly.GetType("Xamarin.Forms." + localName);
			else if (ns.StartsWith("clr-namespace:", StringComparison.Ordinal))
			{
				var parts = ns.Substring("clr-namespace:".Length).Split(';');
				var fullName = parts[0] + "." + localName;
				var assemblyName = parts.Select(p => p.Trim()).Where(p => p.StartsWith("assembly=", StringComparison.Ordinal)).Select(p => p.Substring("assembly=".Length)).FirstOrDefault();
				var assembly = assemblyName == null ? root.GetType().Assembly : AssemblyLoadContext.GetLoadContext(typeof(Element).Assembly).Assemblies.FirstOrDefault(a => a.GetName().Name == assemblyName) ?? TryLoad(assemblyName);
				type = assembly?.GetType(fullName)
					?? new[] { root.GetType().Assembly }.Concat(AssemblyLoadContext.GetLoadContext(typeof(Element).Assembly).Assemblies).Select(a => a.GetType(fullName)).FirstOrDefault(t => t != null);
			}
			if (type == null)
				throw Error(source, $"Type {name.LocalName} not found in xmlns {ns}");
			lock (Types)
				Types[key] = type;
			return type;
		}

		static Assembly TryLoad(string name)
		{
			try
			{
				return Assembly.Load(new AssemblyName(name));
			}
			catch (Exception e) when (e is System.IO.FileNotFoundException || e is System.IO.FileLoadException || e is BadImageFormatException)
			{
				return null;
			}
		}

		static XamlParseException Error(XObject source, string message)
		{
			var line = source as IXmlLineInfo;
			return new XamlParseException(line != null && line.HasLineInfo() ? $"Position {line.LineNumber}:{line.LinePosition}. {message}" : message);
		}

		#endregion
	}
}
