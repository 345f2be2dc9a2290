/*
 * XmlConfig wraps an XmlNode and addresses values beneath it by keys of the form path.attr. The
 * path is a '/'-separated XPath relative to the node, and attr is an attribute name or NAME_TEXT
 * for the element's inner text. Readers return empty or a default when the node is missing.
 * Writers create missing path elements in the node's owner document. XmlConfigs binds a parent
 * node and a child name, keeping a list of child XmlConfig wrappers in step with the XML as
 * children are added or removed. XmlConfig's lookups and writes lock on the instance, but each
 * wrapper is a separate lock.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Collections;



namespace Taldaria.Misc
{
    public class XmlConfig
    {
        /// <summary>
        /// NAME_TEXT after the dot selects inner text instead of an attribute; NAME_ROOT names the
        /// root element of a new document.
        /// </summary>
        public const String NAME_TEXT = "__TEXT__";
        public const String NAME_ROOT = "config";

        protected XmlNode _root;
        public XmlConfig() { }

        public XmlConfig(XmlNode root)
        {
            _root = root;
        }

        public XmlNode Root
        {
            get { return _root; }
        }

        protected XmlElement newElement(string key)
        {
            lock (this)
            {
                // An XmlDocument's own OwnerDocument is null, so when wrapping the document
                // itself, elements are created from it directly.
                if (_root is XmlDocument)
                    return ((XmlDocument)_root).CreateElement(key);
                else
                    return _root.OwnerDocument.CreateElement(key);
            }
        }

        /// <summary>
        /// 通过键获取对应的配置值,键值支持：<name>/<name>...<name>.<attr>这中形式 
        /// 
        /// 访问自身时，只用一个.作为键值,比如 .author
        /// </summary>
        /// <param name="key"></param>
        /// <returns>字符表示的值，如果找不到返回空字符串</returns>
        public string getConfig(string key)
        {
            lock (this)
            {
                // The key is split at every dot, so it must contain exactly one. "sub/subsub.sa1"
                // gives ["sub/subsub", "sa1"], while a key with no dot or with two dots throws
                // Exp.
                string[] keys = key.Split('.');
                Exp.assertTrue(keys.Length == 2, "键值格式 <name>/<name>.<attr>");

                XmlElement elem;
                // An empty left side, as in ".attr", means the wrapped node itself.
                if (keys[0].Equals(String.Empty))
                {
                    elem = (XmlElement)_root;
                }
                else
                {
                    elem = (XmlElement)_root.SelectSingleNode(keys[0]);
                }

                // A missing element gives String.Empty, and GetAttribute also returns empty for a
                // missing attribute, so callers cannot tell absent from empty.
                if (elem == null) return String.Empty;

                if (keys[1].Equals(NAME_TEXT))
                {
                    return elem.InnerText;
                }
                else
                {
                    return elem.GetAttribute(keys[1]);
                }
            }
        }

        public string getConfig(string key, string defvalue)
        {
            // An empty value, whether missing or stored as "", yields defvalue.
            string value = getConfig(key);
            if (value.Equals(String.Empty))
            {
                return defvalue;
            }
            return value;
        }

        public int getConfigInt(string key, int def)
        {
            string value = getConfig(key);
            if (value.Equals(String.Empty))
            {
                return def;
            }
            try
            {
                // Text that does not parse, such as "12abc" or "2147483648" (beyond int range),
                // falls back to def instead of throwing.
                return int.Parse(value);
            }
            catch (Exception)
            {
                return def;
            }
        }

        /// <summary>
        /// 无条件创建键值对应的节点，如果不存在节点则创建
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public XmlNode assertConfig(string key)
        {
            lock (this)
            {
                // Each segment is an XPath step from the previous node; the first match is reused
                // and only missing ones are created, so with two existing <a> elements, "a/b" goes
                // under the first. Empty segments are skipped, so an empty key gives _root.
                string[] keys = key.Split('/');

                XmlNode next = _root;
                for (int i = 0; i < keys.Length; i++)
                {
                    if (keys[i].Equals(String.Empty))
                        continue;
                    // A segment missing from the XML is passed to CreateElement as the element
                    // name, so a segment that matches nothing must be a plain XML name.
                    XmlNode nextnode = next.SelectSingleNode(keys[i]);
                    if (nextnode == null)
                    {
                        nextnode = newElement(keys[i]);
                        next.AppendChild(nextnode);
                    }
                    next = nextnode;
                }

                return next;
            }
        }

        /// <summary>
        /// 通过键设置配置 
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void setConfig(string key, string value)
        {
            lock (this)
            {
                string[] nameattr = key.Split('.');
                Exp.assertTrue(nameattr.Length == 2, "键值格式 <name>/<name>.<attr>");

                // The path walk works like assertConfig. On a new ConfigFile,
                // setConfig("a/b.__TEXT__", "v") creates a and b and yields
                // <config><a><b>v</b></a></config>.
                string[] keys = nameattr[0].Split('/');
                XmlNode next = _root;
                for (int i = 0; i < keys.Length; i++)
                {
                    if (!keys[i].Equals(String.Empty))
                    {
                        XmlNode nextnode = next.SelectSingleNode(keys[i]);
                        if (nextnode == null)
                        {
                            nextnode = newElement(keys[i]);
                            next.AppendChild(nextnode);
                        }
                        next = nextnode;
                    }
                }

                if (nameattr[1].Equals(NAME_TEXT))
                {
                    ((XmlElement)next).InnerText = value;
                }
                else
                {
                    ((XmlElement)next).SetAttribute(nameattr[1], value);
                }
            }
        }

        public XmlNodeList getConfigs(string parent, string key)
        {
            lock (this)
            {
                XmlElement elem;
                if (parent.Equals(String.Empty))
                {
                    elem = (XmlElement)_root;
                }
                else
                {
                    elem = (XmlElement)_root.SelectSingleNode(parent);
                }

                // Returns null when parent is missing, but an empty list when parent exists and
                // has no match.
                if (elem == null) return null;

                return elem.SelectNodes(key);
            }
        }

        public XmlConfigs getXmlConfigs(string parent, string key)
        {
            lock (this)
            {
                // Unlike getConfigs, parent is handed to SelectSingleNode as given, with no
                // special case for the empty string. Null is returned when it matches nothing.
                XmlNode p = _root.SelectSingleNode(parent);
                if (p == null) return null;

                XmlConfigs configs = new XmlConfigs();
                configs.Bind(p, key);
                return configs;
            }
        }

        /// <summary>
        /// 添加一个配置项，该方法不会返回空值。当键对应的元素不存在时则创建 
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public XmlConfig addConfig(string parent, string key)
        {
            lock (this)
            {
                String[] keys = parent.Split('/');

                XmlNode next = _root;
                for (int i = 0; i < keys.Length; i++)
                {
                    // An empty parent (or segment) stays at _root.
                    if (keys[i].Equals(String.Empty))
                        continue;
                    XmlNode nextnode = next.SelectSingleNode(keys[i]);
                    if (nextnode == null)
                    {
                        nextnode = newElement(keys[i]);
                        next.AppendChild(nextnode);
                    }
                    next = nextnode;
                }

                // A new element is always appended, even when siblings of the same name exist, so
                // repeated calls build a list. The returned wrapper is rooted at the new element
                // and reads it with ".attr" keys.
                XmlElement item = newElement(key);
                next.AppendChild(item);
                return new XmlConfig(item);
            }
        }

        /// <summary>
        /// 与 getXmlConfigs 一个函数但是该函数不会返回 null ,如果节点不存在则创建节点
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public XmlConfigs newConfigs(string parent, string key)
        {
            lock (this)
            {
                // assertConfig creates the parent path when missing, so unlike getXmlConfigs this
                // never returns null.
                XmlNode p = assertConfig(parent);
                XmlConfigs configs = new XmlConfigs();
                configs.Bind(p, key);
                return configs;
            }
        }
    }


    public class XmlConfigs : XmlConfig, IEnumerable<XmlConfig>
    {
        private List<XmlConfig> _configs;
        private string _key;

        public XmlConfigs() { }

        /// <summary>
        /// 把 configs 节点绑定到 Configs 对象
        /// </summary>
        /// <param name="root">configs</param>
        /// <param name="key"></param>
        public void Bind(XmlNode root, string key)
        {
            _configs = new List<XmlConfig>();
            _root = root;
            _key = key;

            // The list is a snapshot taken at bind time; matching nodes added to the XML by other
            // means later are not in it. _key serves both as the XPath here and as the element
            // name in NewChild, so the two agree only for a plain name.
            XmlNodeList list = root.SelectNodes(key);
            foreach (XmlNode item in list)
            {
                XmlConfig cfg = new XmlConfig(item);
                _configs.Add(cfg);
            }
        }

        public void Remove(XmlConfig cfg)
        {
            _configs.Remove(cfg);
            // RemoveChild requires cfg.Root to be a direct child of the bound node and throws
            // ArgumentException otherwise. Removal from _configs matches by reference.
            _root.RemoveChild(cfg.Root);
        }

        public void RemoveAll()
        {
            // Copying to an array first lets Remove change _configs without disturbing the loop.
            XmlConfig[] items = new XmlConfig[_configs.Count];
            _configs.CopyTo(items);
            foreach (XmlConfig item in items)
            {
                Remove(item);
            }
        }

        public XmlConfig NewChild()
        {
            // The new element goes into both the XML and _configs, so the two stay in step.
            XmlElement node = newElement(_key);
            _root.AppendChild(node);
            XmlConfig cfg = new XmlConfig(node);
            _configs.Add(cfg);
            return cfg;
        }

        public IEnumerator<XmlConfig> GetEnumerator()
        {
            // Enumerates _configs directly, so calling Remove or NewChild inside a foreach over
            // this object throws InvalidOperationException.
            return _configs.GetEnumerator();
        }


        #region IEnumerable 成员

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion
    }
}
