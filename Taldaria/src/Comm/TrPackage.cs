/*
 * Carries one request or reply: a transaction code, a function code, a TrBox of named parameters,
 * an optional DataSet, and an error code with its message. toXml writes them under a tran root,
 * and fromXml reads them back. When the error code is not ERR_SUCCESS, only the codes and the
 * message are written, so the box and the dataset don't travel with an error. The dataset is
 * created on demand through TranDataSet, and hasDataSet reports whether it exists.
 */
using System.Text;
using System.Xml;
using System.Data;
using Taldaria.Misc;

namespace Taldaria.Comm
{
    public class TrPackage
    {
        public const int ERR_SUCCESS = 0;
        public const int ERR_ERROR = -1;

        //公开属性
        public string _tranCode;
        public string _funCode;
        protected TrBox _box;   //参数盒子对象
        protected DataSet _ds;
        protected int _errorCode; //错误状态码
        protected string _errorMsg;   //错误状态信息

        /// <summary>
        /// Starts with an empty DataSet, so hasDataSet is true and toXml writes a dataset element
        /// even when no table was added.
        /// </summary>
        public TrPackage()
        {
            _tranCode = null;
            _funCode = null;
            _box = new TrBox();
            _ds = new DataSet();
            _errorCode = ERR_SUCCESS;
            _errorMsg = null;
        }

        //服务端构造函数
        public TrPackage(string code, string fun)
        {
            _tranCode = code;
            _funCode = fun;
            _box = new TrBox();
            _ds = null;
            _errorCode = ERR_SUCCESS;
            _errorMsg = null;
        }

        //=============================================
        // 公开方法
        //=============================================
        public void clear()
        {
            _box.clear();
            _ds = null;
            _errorCode = ERR_SUCCESS;
            _errorMsg = null;
        }

        public bool contains(string code)
        {
            return _box.contains(code);
        }

        public void addObject(string code, object value)
        {
            _box.setObject(code, value);
        }

        /// <summary>
        /// Returns null both for a missing code and for a stored null.
        /// </summary>
        public object getObjectEx(string code)
        {
            if (!_box.contains(code))
                return null;
            return _box.getObject(code);
        }

        /// <summary>
        /// A missing code throws KeyNotFoundException from the box; the Exp here is raised only
        /// when the stored value itself is null.
        /// </summary>
        public object getObject(string code)
        {
            object obj = _box.getObject(code);
            if (obj == null)
            {
                throw new Exp(string.Format("对象[{0}]找不到", code));
            }
            return obj;
        }

        /// <summary>
        /// Only non-success codes are logged; the code and message are stored either way.
        /// </summary>
        public void setError(int errcode, string errmsg)
        {
            if (errcode != ERR_SUCCESS)
                Exp.Log("设置出错信息：[{0}]{1}", errcode, errmsg);

            _errorCode = errcode;
            _errorMsg = errmsg;
        }

        public int ErrorCode
        {
            get { return _errorCode; }
        }

        public string ErrorMsg
        {
            get { return _errorMsg; }
        }

        public DataSet TranDataSet
        {
            get
            {
                if (_ds != null)
                    return _ds;
                _ds = new DataSet();
                return _ds;
            }

        }

        public bool hasDataSet()
        {
            return ! (_ds == null);
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("");
            sb.Append("交易代码：");
            sb.AppendLine(_tranCode);
            sb.Append("交易功能：");
            sb.AppendLine(_funCode);
            sb.Append(_box.ToString());
            return sb.ToString();
        }

        //=============================================
        // 公开方法
        //=============================================

        public XmlDocument toXml()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("tran");
            doc.AppendChild(root);
            root.SetAttribute("tran", _tranCode);
            root.SetAttribute("fun", _funCode);
            if (_errorCode != ERR_SUCCESS)
            {
                root.SetAttribute("errcode", _errorCode.ToString());
                root.SetAttribute("errormsg", _errorMsg);
            }
            else
            {
                // A message set together with ERR_SUCCESS is still sent, alongside the box and the
                // dataset.
                if (_errorMsg != null)
                    root.SetAttribute("errormsg", _errorMsg);

                XmlElement boxelem = doc.CreateElement("box");
                root.AppendChild(boxelem);
                _box.toXml(boxelem);

                if (_ds != null)
                {
                    XmlElement dselem = doc.CreateElement("dataset");
                    root.AppendChild(dselem);
                    DataExtend.WriteToXml(_ds, dselem);
                }
            }
            return doc;
        }

        /// <summary>
        /// An absent errcode attribute leaves _errorCode as it was, and the box and dataset are
        /// read only when that value is ERR_SUCCESS.
        /// </summary>
        public void fromXml(XmlDocument doc)
        {
            XmlElement root = (XmlElement)doc.SelectSingleNode("tran");
            if (root == null)
                throw new Exp("请求包不存在");
            _tranCode = root.GetAttribute("tran");
            _funCode = root.GetAttribute("fun");
            string errcode = root.GetAttribute("errcode");
            string errmsg = root.GetAttribute("errormsg");
            if (errcode.Length > 0)
            {
                _errorCode = int.Parse(errcode);
                _errorMsg = errmsg;
            }

            if (_errorCode == ERR_SUCCESS)
            {
                _errorMsg = errmsg;
                // A success document must contain a box element, because TrBox.fromXml reads from
                // it directly.
                XmlElement boxelem = (XmlElement)root.SelectSingleNode("box");
                _box.fromXml(boxelem);

                XmlElement dselem = (XmlElement)root.SelectSingleNode("dataset");
                if (dselem != null)
                {
                    // Tables are added to whatever TranDataSet already holds (a fresh set after
                    // the server-side constructor or clear), so a table name already present in
                    // it will clash.
                    DataExtend.ReadFromXml(TranDataSet, dselem);
                }
            }
        }
    }
}
