using System;
using System.Linq;
using System.Xml;

#if PLAYER
namespace Player.Common
#else
namespace MediaWatchService.Engine
#endif
{
	/// <summary>
	/// Static helpers over System.Xml that tolerate a null parent by returning null, an empty
	/// string, zero, false or MinValue instead of throwing.
	/// </summary>
#if PLAYER
	public partial class ToolFuns
#else
	public class XmlFuns
#endif
	{
        /// <summary>
        /// Attribute that holds the value for every method with an Ex suffix; those methods read
        /// and write this attribute, not the element text.
        /// </summary>
        private const string ATT_NAME = "TextValue";   

		/// <summary>
		/// ChildName is passed to SelectSingleNode as an XPath expression, so a plain name matches
		/// the first direct child element with that name.
		/// </summary>
		public static XmlNode FindChildNode(XmlNode Parent, string ChildName)
		{
			if (Parent != null) return Parent.SelectSingleNode(ChildName);
			else return null;
		}

		/// <summary>
		/// Removes child elements named ChildName from Parent; a null or childless parent is a
		/// no-op.
		/// </summary>
		public static void DeleteChildNode(XmlNode Parent, string ChildName)
		{
			if (Parent != null && Parent.HasChildNodes)
			{
				// A copy of the list is walked, as removing a node from the live list ends the loop.
				foreach (XmlNode Node in Parent.ChildNodes.Cast<XmlNode>().ToList())
				{
					if (Node.Name == ChildName)Parent.RemoveChild(Node);
				}
			}
		}	

		public static XmlNode GetRootNode(XmlDocument Doc)
		{
            if (Doc != null) return Doc.DocumentElement;
			else return null;
		}

		/// <summary>
		/// Replaces the whole document content with a utf-8 declaration plus one empty root
		/// element, so any earlier nodes in Doc are discarded.
		/// </summary>
		public static XmlNode CreateRootNode(XmlDocument Doc, string RootName)
		{
			if (Doc != null)
			{
				// Clearing first is required because an XmlDocument accepts only one document
				// element; appending a second root would throw.
				Doc.RemoveAll();	
				XmlDeclaration decl = Doc.CreateXmlDeclaration("1.0", "utf-8", null);
				Doc.AppendChild(decl);
				
				XmlNode root = Doc.CreateElement(RootName);
				Doc.AppendChild(root);
				return root;
			}
			else return null;
		}

        /// <summary>
        /// Uses Parent.OwnerDocument, so Parent must belong to a document; the new element is
        /// appended after existing children.
        /// </summary>
        public static XmlNode AddChildNode(XmlNode Parent, string ChildName)
		{
			if (Parent != null)
			{
				XmlNode Child = Parent.OwnerDocument.CreateElement(ChildName);
				Parent.AppendChild(Child);
				return Child;
			}
			else return null;
		}

		public static XmlNode AddChildNodeValue(XmlNode Parent, string ChildName, string Value)
		{
			if (Parent != null)
			{
				XmlNode Child = Parent.OwnerDocument.CreateElement(ChildName);
                Child.InnerText = Value;
				Parent.AppendChild(Child);
				return Child;
			}
			else return null;
		}
		
		/// <summary>
		/// Returns an empty string both when the child is missing and when it has no text, so
		/// callers cannot tell the two apart.
		/// </summary>
		public static string ReadChildNodeText(XmlNode Parent, string ChildName)
		{
			if (Parent != null)
			{
                XmlNode Child = Parent.SelectSingleNode(ChildName);
                if (Child != null)
                {
                    return Child.InnerText;
				}
			}

			return string.Empty;
		}
	
		/// <summary>
		/// A missing child or text that does not parse as an int both yield 0; for example "12a"
		/// reads as 0.
		/// </summary>
		public static int ReadChildNodeInt(XmlNode Parent, string ChildName)
		{
            int ReturnValue = 0;
			if (Parent != null)
			{
                XmlNode Child = Parent.SelectSingleNode(ChildName);
                if (Child != null)
                {
                    // TryParse writes 0 to ReturnValue on failure, which keeps the documented
                    // default.
                    int.TryParse(Child.InnerText, out ReturnValue);
				}
			}

			return ReturnValue;
		}
		/// <summary>
		/// Parses with the current culture, so a comma or dot decimal separator depends on the
		/// machine locale.
		/// </summary>
		public static double ReadChildNodeDouble(XmlNode Parent, string ChildName)
		{
            double ReturnValue = 0;
			if (Parent != null)
			{
				XmlNode Child = Parent.SelectSingleNode(ChildName);
				if (Child != null)
				{
                    double.TryParse(Child.InnerText, out ReturnValue);
				}
			}

			return ReturnValue;
		}
		public static bool ReadChildNodeBoolean(XmlNode Parent, string ChildName)
		{
			bool ReturnValue = false;
			if (Parent != null)
			{
				XmlNode Child = Parent.SelectSingleNode(ChildName);
				if (Child != null)
				{
                    bool.TryParse(Child.InnerText, out ReturnValue);
				}
			}

			return ReturnValue;
		}
		/// <summary>
		/// Overloads update the first matching child's text or append a new child when none exists;
		/// the new child always goes last.
		/// </summary>
		public static void EditChildNodeValue(XmlNode Parent, string ChildName, string Value)
		{
			if (Parent != null)
			{
				XmlNode Child = Parent.SelectSingleNode(ChildName);
				if (Child != null)
				{
                    Child.InnerText = Value;
				}
				else
				{
					XmlElement Ele = Parent.OwnerDocument.CreateElement(ChildName);
					Ele.InnerText = Value;
					Parent.AppendChild(Ele);
				}
			}
		}
		public static void EditChildNodeValue(XmlNode Parent, string ChildName, int Value)
		{
			if (Parent != null)
			{
				XmlNode Child = Parent.SelectSingleNode(ChildName);
				if (Child != null)
				{
					Child.InnerText = Value.ToString();
				}
				else
				{
					XmlElement Ele = Parent.OwnerDocument.CreateElement(ChildName);
					Ele.InnerText = Value.ToString();
					Parent.AppendChild(Ele);
				}
			}
		}
		public static void EditChildNodeValue(XmlNode Parent, string ChildName, double Value)
		{
			if (Parent != null)
			{
				XmlNode Child = Parent.SelectSingleNode(ChildName);
				if (Child != null)
				{
					// ToString uses the current culture, matching the culture-sensitive parse in
					// ReadChildNodeDouble.
					Child.InnerText = Value.ToString();
				}
				else
				{
					XmlElement Ele = Parent.OwnerDocument.CreateElement(ChildName);
					Ele.InnerText = Value.ToString();
					Parent.AppendChild(Ele);
				}
			}
		}
		public static void EditChildNodeValue(XmlNode Parent, string ChildName, bool Value)
		{
			if (Parent != null)
			{
				XmlNode Child = Parent.SelectSingleNode(ChildName);
				if (Child != null)
				{
					Child.InnerText = Value.ToString();
				}
				else
				{
					XmlElement Ele = Parent.OwnerDocument.CreateElement(ChildName);
					Ele.InnerText = Value.ToString();
					Parent.AppendChild(Ele);
				}
			}
		}

		/// <summary>
		/// Ex readers take the value from the TextValue attribute; a child without it yields an
		/// empty string, 0 or false.
		/// </summary>
		public static string ReadChildNodeStringEx(XmlNode Parent, string ChildName)
		{
			if (Parent != null)
			{
				XmlElement Child = Parent.SelectSingleNode(ChildName) as XmlElement;
				if (Child != null)
				{
                    return Child.GetAttribute(ATT_NAME);					
				}
			}

			return string.Empty;
		}
		public static int ReadChildNodeIntEx(XmlNode Parent, string ChildName)
		{
            int ReturnValue = 0;
			if (Parent != null)
			{
				XmlElement Child = Parent.SelectSingleNode(ChildName) as XmlElement;
				if (Child != null)
				{
                    int.TryParse(Child.GetAttribute(ATT_NAME), out ReturnValue);					
				}
			}

			return ReturnValue;
		}
 
		public static bool ReadChildNodeBooleanEx(XmlNode Parent, string ChildName)
		{
            bool ReturnValue = false;
			if (Parent != null)
			{
				XmlElement Child = Parent.SelectSingleNode(ChildName) as XmlElement;
				if (Child != null)
				{
					bool.TryParse(Child.GetAttribute(ATT_NAME), out ReturnValue);				
				}
			}

			return ReturnValue;		
		}

		/// <summary>
		/// Falls back to typeof(string) when the attribute is empty, names an unknown type, or
		/// Type.GetType throws.
		/// </summary>
		public static Type ReadChildNodeTypeEx(XmlNode Parent, string ChildName)
		{
            Type ReturnValue = null;
			if (Parent != null)
			{
				XmlElement Child = Parent.SelectSingleNode(ChildName) as XmlElement;
				if (Child != null)
				{
					try
					{
                        ReturnValue = Type.GetType(Child.GetAttribute(ATT_NAME));					
					}
					catch
					{}
				}
			}

			if (ReturnValue == null) ReturnValue = typeof(string);
			return ReturnValue;		
		}

        /// <summary>
        /// An unparsable or missing value yields DateTime.MinValue; parsing follows the current
        /// culture.
        /// </summary>
        public static DateTime ReadChildNodeDateTimeEx(XmlNode Parent, string ChildName)
        {
            DateTime ReturnValue = DateTime.MinValue;
            if (Parent != null)
            {
                XmlElement Child = Parent.SelectSingleNode(ChildName) as XmlElement;
                if (Child != null)
                {
                    DateTime.TryParse(Child.GetAttribute(ATT_NAME), out ReturnValue);
                }
            }

            return ReturnValue;
        }

		/// <summary>
		/// Same as ReadChildNodeDateTimeEx but for a node already located; a non-element node
		/// yields MinValue.
		/// </summary>
		public static DateTime GetNodeDateTimeEx(XmlNode ValueNode)
		{
            DateTime ReturnValue = DateTime.MinValue;
            if (ValueNode != null)
            {
                XmlElement Child = ValueNode as XmlElement;
                if (Child != null)
                {
                    DateTime.TryParse(Child.GetAttribute(ATT_NAME), out ReturnValue);
                }
            }

            return ReturnValue;
		}
       

		public static string GetNodeStringEx(XmlNode ValueNode)
		{
			if (ValueNode != null)
			{
				XmlElement Child = ValueNode as XmlElement;
				if (Child != null)
				{
                    return Child.GetAttribute(ATT_NAME);					
				}
			}

			return string.Empty;
		}
		public static int GetNodeIntEx(XmlNode ValueNode)
		{
            int ReturnValue = 0;
			if (ValueNode != null)
			{
				XmlElement Child = ValueNode as XmlElement;
				if (Child != null)
				{
                    int.TryParse(Child.GetAttribute(ATT_NAME), out ReturnValue);					
				}
			}

			return ReturnValue;
		}
		public static bool GetNodeBooleanEx(XmlNode ValueNode)
		{
			bool ReturnValue = false;
			if (ValueNode != null)
			{
				XmlElement Child = ValueNode as XmlElement;
				if (Child != null)
				{
					bool.TryParse(Child.GetAttribute(ATT_NAME), out ReturnValue);				
				}
			}

			return ReturnValue;		
		}
		public static Type GetNodeTypeEx(XmlNode ValueNode)
		{
            Type ReturnValue = null;
			if (ValueNode != null)
			{
				XmlElement Child = ValueNode as XmlElement;
				if (Child != null)
				{
					try
					{
                        ReturnValue = Type.GetType(Child.GetAttribute(ATT_NAME));					
					}
					catch
					{}
				}
			}

			if (ReturnValue == null) ReturnValue = typeof(string);
			return ReturnValue;
		}

		/// <summary>
		/// Sets the attribute on the first matching child, or appends a new child carrying it when
		/// none exists.
		/// </summary>
		public static void EditChildNodeStringEx(XmlNode Parent, string ChildName, string Value)
		{
			if (Parent != null)
			{
				XmlElement Child = Parent.SelectSingleNode(ChildName) as XmlElement;
				if (Child != null)
				{
					Child.SetAttribute(ATT_NAME,Value);
				}
				else 
				{
					XmlElement Ele = Parent.OwnerDocument.CreateElement(ChildName);
					Ele.SetAttribute(ATT_NAME,Value);
					Parent.AppendChild(Ele);
				}
			}
		}
		/// <summary>
		/// Always appends a new child even if one with the same name exists, so repeated calls
		/// create duplicates.
		/// </summary>
		public static void AddChildNodeStringEx(XmlNode Parent, string ChildName, string Value)
		{
			if (Parent != null)
			{
				XmlElement Child = Parent.OwnerDocument.CreateElement(ChildName);
				Child.SetAttribute(ATT_NAME, Value);
				Parent.AppendChild(Child);
			}
		}
	}
}
