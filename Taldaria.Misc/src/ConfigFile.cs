using System;
using System.Text;
using System.IO;
using System.Xml;
using System.Reflection;

namespace Taldaria.Misc
{
    /// <summary>
    /// 表示一个 xml 配置文件，可以像使用注册表那样，通过键名访问xml属性和元素。
    /// 键名的格式如下：
    /// 1.键名由多个名字空间组成，下一级名字空间用/及左右两边的名字空间名称连接而成。 
    /// 我们称/相对于上一级名字空间是一个子空间，/的左边是上一级空间的名称；
    /// 右边是下一层空间的名称，例： w1/w2，是根节点元素w1的，直接子元素w2。
    /// 2.如果一个名字空间对应的是一个元素，而不是属性，那么就可以表示成父子的关系，把父元素看做是一个文件夹。 
    /// 如果一个名字空间对应的是一个属性，那么属性的名称使用.标识。元素中文本用特殊的名称 XmlConfig.NAME_TEXT 标识。
    /// 如果这样的话，我们就可以通过
    /// 
    /// setConfig(String key,String value)方法写值，该方法写入时首先确保父节点是存在的。
    /// 
    /// getConfig(String key)方法读值
    /// 
    /// 如果该文本是一个节点集合那么可以先通过
    /// 
    /// newConfigs 或者  getXmlConfigs 方法得到绑定好的 XmlConfigs 对象
    /// 可以实现 foreach ，添加或者删除子节点
    /// 
    /// 假设这样的xml文件
    /// 
    /// <config>
    ///     <a>AAA</a>
    ///     <sub a1="a1-value">
    ///         <subsub sa1="sa1-value">sub text</subsub>
    ///     </sub>
    /// </config>
    /// 
    /// "a.__TEXT__" 取得 "AAA"
    /// "sub.a1" 取得 "a1-value"
    /// "sub/subsub.__TEXT__" 取得 "sub text"
    /// "sub/subsub.sa1" 取得 "sa1-value"
    /// ".__TEXT__" 取得根节点 config 的文本，键值 "." 的左边为空表示 root 自身
    /// </summary>
    public class ConfigFile : XmlConfig
    {
        private string _fileName;
        protected XmlDocument _doc;

        /// <summary>
        /// 文件名
        /// </summary>
        public string FileName 
        {
            get
            {
                return _fileName;
            }
            set
            {
                _fileName = value;
            }
        }

        /// <summary>
        /// Starts an empty document with a &lt;config&gt; root so keys can be set and saved without
        /// a prior Load.
        /// </summary>
        public void initConfig()
        {
            _doc = new XmlDocument();
            XmlElement root = _doc.CreateElement(NAME_ROOT);
            _doc.AppendChild(root);
            _root = root;
        }

        public ConfigFile()
        {
            initConfig();
        }

        public ConfigFile(string filename)
        {
            _fileName = filename;
            initConfig();
        }
        /// <summary>
        /// 加载 FileName 对应的文件 
        /// </summary>
        public void Load()
        {
            // FileName must already be set, by the constructor or the property; load errors
            // propagate to the caller.
            _doc.Load(_fileName);
            // The root becomes whatever element the file has, not necessarily <config>. Configs
            // obtained before Load still point at nodes of the replaced content.
            _root = _doc.DocumentElement;
        }

        /// <summary>
        /// 保存 FileName 对应的文件
        /// </summary>
        public void Save()
        {
            String dir = Path.GetDirectoryName(_fileName);
            // Missing parent directories are created so a first Save works on a fresh path.
            IOUtils.AssertDir(dir);
            _doc.Save(_fileName);
        }

        public void LoadXml(string xml)
        {
            _doc.LoadXml(xml);
            _root = _doc.DocumentElement;
        }

        public string SaveXml()
        {
            StringBuilder sb = new StringBuilder();
            StringWriter wr = new StringWriter(sb);
            _doc.Save(wr);
            wr.Close();
            return sb.ToString();
        }

        /// <summary>
        /// 获取运行目录。
        /// </summary>
        /// <returns></returns>
        public static string getEntryPath()
        {
            string ewd = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            if (ewd.StartsWith("file:\\"))
            {
                // Removes the 6-character "file:\" prefix so a plain directory path is returned.
                ewd = ewd.Substring(6);
            }
            return ewd;
        }
    }
}
