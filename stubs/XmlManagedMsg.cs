// Stand-in for the XmlManagedMsg message library: XMLEncoder and XMLDecoder turn the data
// contracts into XML and back. The same small reflection mapper (XmlMapper) reads and writes the
// result and query node trees of DM2WebLib.
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;

namespace XmlManagedMsg
{
    public static class XMLEncoder
    {
        /// <summary>
        /// The root is named by the type; simple members become attributes, objects and list
        /// entries child elements named by the member.
        /// </summary>
        public static string encode(object obj)
        {
            return obj == null ? "" : XmlMapper.ToElement(obj, obj.GetType().Name, true).ToString(SaveOptions.DisableFormatting);
        }
    }

    public static class XMLDecoder
    {
        /// <summary>
        /// Fills target from xml, whatever its root is named; null when xml is empty or bad.
        /// </summary>
        public static object ReadXml(string xml, object target)
        {
            XElement root = XmlMapper.Parse(xml);
            if (root == null)
            {
                return null;
            }
            XmlMapper.Fill(root, target, true);
            return target;
        }
    }

    internal static class XmlMapper
    {
        internal static XElement Parse(string xml)
        {
            if (string.IsNullOrEmpty(xml))
            {
                return null;
            }
            try
            {
                return XElement.Parse(xml);
            }
            catch (XmlException)
            {
                return null;
            }
        }

        internal static XElement ToElement(object obj, string name, bool withChildren)
        {
            XElement element = new XElement(name);
            foreach (MemberInfo member in Members(obj.GetType()))
            {
                object value = GetValue(member, obj);
                if (value == null)
                {
                    continue;
                }
                if (IsSimple(TypeOf(member)))
                {
                    element.SetAttributeValue(member.Name, ToText(value));
                }
                else if (withChildren && value is IList)
                {
                    foreach (object entry in (IList)value)
                    {
                        element.Add(IsSimple(entry.GetType()) ? new XElement(member.Name, ToText(entry)) : ToElement(entry, member.Name, true));
                    }
                }
                else if (withChildren)
                {
                    element.Add(ToElement(value, member.Name, true));
                }
            }
            return element;
        }

        internal static void Fill(XElement element, object target, bool withChildren)
        {
            foreach (MemberInfo member in Members(target.GetType()))
            {
                Type type = TypeOf(member);
                if (IsSimple(type))
                {
                    XAttribute attribute = element.Attribute(member.Name);
                    if (attribute != null)
                    {
                        SetValue(member, target, FromText(attribute.Value, type));
                    }
                }
                else if (withChildren && typeof(IList).IsAssignableFrom(type))
                {
                    IList list = (IList)GetValue(member, target) ?? (IList)Activator.CreateInstance(type);
                    Type entryType = type.IsGenericType ? type.GetGenericArguments()[0] : typeof(string);
                    foreach (XElement child in element.Elements(member.Name))
                    {
                        list.Add(IsSimple(entryType) ? FromText(child.Value, entryType) : Read(child, entryType));
                    }
                    SetValue(member, target, list);
                }
                else if (withChildren && element.Element(member.Name) != null)
                {
                    SetValue(member, target, Read(element.Element(member.Name), type));
                }
            }
        }

        /// <summary>
        /// Node trees: the element is named by the node's class, its attributes are the node's
        /// simple properties and its child elements its child nodes, whose classes are found in the
        /// node's own namespace. Elements that name no such class are skipped.
        /// </summary>
        internal static void ReadNode<T>(XElement element, T node, Func<T, IList> children) where T : class
        {
            Fill(element, node, false);
            foreach (XElement child in element.Elements())
            {
                Type type = node.GetType().Assembly.GetType(node.GetType().Namespace + "." + child.Name.LocalName);
                if (type != null && typeof(T).IsAssignableFrom(type))
                {
                    T childNode = (T)Activator.CreateInstance(type);
                    ReadNode(child, childNode, children);
                    children(node).Add(childNode);
                }
            }
        }

        internal static XElement WriteNode<T>(T node, Func<T, IList> children) where T : class
        {
            XElement element = ToElement(node, node.GetType().Name, false);
            foreach (T child in children(node))
            {
                element.Add(WriteNode(child, children));
            }
            return element;
        }

        private static object Read(XElement element, Type type)
        {
            object target = Activator.CreateInstance(type);
            Fill(element, target, true);
            return target;
        }

        private static bool IsSimple(Type type)
        {
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(DateTime) || type == typeof(decimal);
        }

        private static string ToText(object value)
        {
            return value is DateTime ? ((DateTime)value).ToString("o", CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static object FromText(string text, Type type)
        {
            return type.IsEnum ? Enum.Parse(type, text) : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        private static MemberInfo[] Members(Type type)
        {
            return type.GetMembers(BindingFlags.Public | BindingFlags.Instance)
                .Where(m => m is FieldInfo || (m is PropertyInfo && ((PropertyInfo)m).CanWrite && ((PropertyInfo)m).GetIndexParameters().Length == 0))
                .ToArray();
        }

        private static Type TypeOf(MemberInfo member)
        {
            return member is FieldInfo ? ((FieldInfo)member).FieldType : ((PropertyInfo)member).PropertyType;
        }

        private static object GetValue(MemberInfo member, object obj)
        {
            return member is FieldInfo ? ((FieldInfo)member).GetValue(obj) : ((PropertyInfo)member).GetValue(obj);
        }

        private static void SetValue(MemberInfo member, object obj, object value)
        {
            if (member is FieldInfo)
            {
                ((FieldInfo)member).SetValue(obj, value);
            }
            else
            {
                ((PropertyInfo)member).SetValue(obj, value);
            }
        }
    }
}
