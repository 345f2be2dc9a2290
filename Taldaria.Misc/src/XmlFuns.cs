/*
 * Finds XML elements by XPath under a given node, in pairs: one variant returns null when nothing
 * matches, the other throws Exp, which also logs through Exp.LOG when set.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Xml;


namespace Taldaria.Misc
{
    public class XmlFuns
    {
        public static XmlElement getElem(XmlNode doc, string path)
        {
            XmlElement elem = getElemEx(doc, path);
            if (elem == null)
            {
                throw new Exp(string.Format("XML文档中找不到[{0}]", path));
            }

            return elem;
        }

        public static XmlElement getElemEx(XmlNode doc, string path)
        {
            // The cast throws InvalidCastException when the first match is not an element, such as
            // an attribute or text node.
            return (XmlElement) doc.SelectSingleNode(path);
        }

        //在子元素中寻找属性value的元素
        public static XmlElement findElem(XmlNode node, string xpath, string attr, string value)
        {
            XmlNodeList list = node.SelectNodes(xpath);
            foreach (XmlElement item in list)
            {
                // A missing attribute reads as an empty string, so searching for value "" also
                // matches elements without the attribute.
                string val = item.GetAttribute(attr);
                if (val.Equals(value))
                {
                    // The first match in document order wins; later matches are ignored.
                    return item;
                }
            }

            return null;
        }

        //在子元素中寻找属性value的元素
        public static XmlElement getElem(XmlNode node, string xpath, string attr, string value)
        {
            XmlElement elem = findElem(node, xpath, attr, value);
            if (elem == null)
            {
                throw new Exp(string.Format("找不到属性[{0}]为[{1}]的路径[{2}]", attr, value, xpath));
            }

            return elem;
        }
    }
}
