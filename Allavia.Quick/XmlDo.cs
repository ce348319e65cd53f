using System;
using System.Xml;

namespace Allavia.Quick
{
    public static class XmlDo
    {
        public static string GetName(XmlNode xn)
        {
            try
            {
                return xn.Name.Trim();
            }
            catch (Exception e)
            {
                Todo.DebugOut("Get XmlNode Name Error: " + e.Message);
                return "";
            }
        }

        public static string GetValue(XmlNode xn)
        {
            try
            {
                // Element nodes have a null Value, so Trim throws and the catch returns "". Text
                // and attribute nodes return their trimmed value.
                return xn.Value.Trim();
            }
            catch (Exception e)
            {
                Todo.DebugOut("Get XmlNode Value Error: " + e.Message);
                return "";
            }
        }

        public static bool SetValue(string value, XmlNode xn)
        {
            try
            {
                // Assigning Value on a node type that does not allow it, such as an element,
                // throws; the catch turns that into false.
                xn.Value = value;
                return true;
            }
            catch (Exception e)
            {
                Todo.DebugOut("Set XmlNode Value Error: " + e.Message);
                return false;
            }
        }

        public static string GetAttr(string attrName, XmlNode xn)
        {
            // A null node, a node without attributes, or a missing attribute all give "". The
            // value itself is returned untrimmed.
            if (xn != null && xn.Attributes != null && xn.Attributes[attrName] != null)
            {
                return xn.Attributes[attrName].Value;
            }
            return "";
        }

        public static bool SetAttr(string attrName, string attrValue, XmlNode xn)
        {
            try
            {
                // The name is trimmed and a blank name is refused. The cast throws for a node that
                // is not an XmlElement, and the catch then returns false.
                attrName = attrName.Trim();
                if (attrName == "") return false;
                ((XmlElement)xn).SetAttribute(attrName, attrValue);
                return true;
            }
            catch (Exception e)
            {
                Todo.DebugOut("Set XmlNode Attr '" + attrName + "' = '" + attrValue + "' Error: " + e.Message);
                return false;
            }
        }

        public static bool Remove(XmlNode xn)
        {
            bool result = false;
            // A node without a parent returns false. A null xn throws here, because this check
            // runs before the try.
            if (xn.ParentNode == null) return result;
            try
            {
                xn.ParentNode.RemoveChild(xn);
                result = true;
            }
            catch (Exception e)
            {
                Todo.DebugOut("Remove Self Error: " + e.Message);
            }
            return result;
        }
    }
}
