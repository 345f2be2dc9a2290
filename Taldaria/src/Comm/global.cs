/*
 * Supplies the shared plumbing of a socket protocol: type-name mapping and lenient parsing,
 * protocol constants, hashing and encryption helpers, a name/value property table, and message
 * framing. A frame is a type byte plus a payload held as a linked chain of CommBuffer segments,
 * and CommFrame.Length sums that chain. Comm.sendFrame writes a five-byte header, the type then
 * the four-byte BitConverter length, followed by every segment in order. recvFreame reads that
 * header back and rebuilds the payload as segments of at most DEF_BUFF_SIZE bytes. CommBuffStream
 * then reads such a chain front to back as a forward-only Stream.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Runtime.Remoting;
using System.Security.Principal;
using System.Security.Cryptography.X509Certificates;
using Taldaria.Misc;

namespace Taldaria.Comm
{
	/// <summary>
	/// Maps between CLR type names and the short type names used in messages, and parses text so
	/// that bad input yields a default value instead of an exception.
	/// </summary>
	public class MyConvert
	{
		/// <summary>
		/// Only the five CLR names listed have a short form; any other name, including null, falls
		/// to default and throws Exp naming the unknown type.
		/// </summary>
		public static string toCommTypeStr(string sysType)
		{
			switch (sysType)
			{
				case "System.String":
					return "string";
				case "System.Int32":
					return "int";
				case "System.Int64":
					return "long";
				case "System.Decimal":
					return "decimal";
				case "System.DateTime":
					return "datetime";
				default:
					throw new Exp(String.Format("转换出错：未知数据类型[{0}]", sysType));
			}
		}
		/// <summary>
		/// Inverse of toCommTypeStr over the same five names, so a round trip such as
		/// "System.Int64" to "long" and back returns the input; unknown names throw Exp.
		/// </summary>
		public static string toSysTypeStr(string commType)
		{
			switch (commType)
			{
				case "string":
					return "System.String";
				case "int":
					return "System.Int32";
				case "long":
					return "System.Int64";
				case "decimal":
					return "System.Decimal";
				case "datetime":
					return "System.DateTime";
				default:
					throw new Exp(String.Format("转换出错：未知数据类型[{0}]", commType));
			}
		}
		/// <summary>
		/// Null, empty and unparseable text all give 0, and so does overflow, since the catch
		/// swallows every Parse exception; "3000000000" exceeds Int32 and returns 0, so a result of
		/// 0 does not tell a real zero from a failure.
		/// </summary>
		public static Int32 toInt32(string val)
		{
			if (val == null) return 0;
			if (val.Length == 0) return 0;
			try
			{
				return Int32.Parse(val);
			}
			catch
			{
				return 0;
			}
		}
		/// <summary>
		/// Same fallback to 0 as toInt32; negative text such as "-1" is out of range for UInt32 and
		/// also comes back as 0.
		/// </summary>
		public static UInt32 toUInt32(string val)
		{
			if (val == null) return 0;
			if (val.Length == 0) return 0;
			try
			{
				return UInt32.Parse(val);
			}
			catch
			{
				return 0;
			}
		}
		public static Int64 toInt64(string val)
		{
			if (val == null) return 0;
			if (val.Length == 0) return 0;
			try
			{
				return Int64.Parse(val);
			}
			catch
			{
				return 0;
			}
		}
		/// <summary>
		/// Decimal.Parse follows the current culture, so "1,5" reads as 1.5 under a comma-decimal
		/// culture but as 15 under one that uses the comma for thousands; failures give 0.
		/// </summary>
		public static Decimal toDecimal(string val)
		{
			if (val == null) return new Decimal(0);
			if (val.Length == 0) return new Decimal(0);
			try
			{
				return Decimal.Parse(val);
			}
			catch
			{
				return new Decimal(0);
			}
		}
		/// <summary>
		/// Single and Double parsing use the same current-culture rules and the same fallback to 0
		/// as the other numeric helpers.
		/// </summary>
		public static Single toSingle(string val)
		{
			if (val == null) return 0;
			if (val.Length == 0) return 0;
			try
			{
				return Single.Parse(val);
			}
			catch
			{
				return 0;
			}
		}
		public static Double toDouble(string val)
		{
			if (val == null) return 0;
			if (val.Length == 0) return 0;
			try
			{
				return Double.Parse(val);
			}
			catch
			{
				return 0;
			}
		}
		/// <summary>
		/// Missing or unparseable dates return the CommConst.NULL_DATE sentinel rather than
		/// DateTime.MinValue, so callers test for that value to detect "no date".
		/// </summary>
		public static DateTime toDateTime(string val)
		{
			if (val == null) return CommConst.NULL_DATE;
			if (val.Length == 0) return CommConst.NULL_DATE;
			try
			{
				return DateTime.Parse(val);
			}
			catch
			{
				return CommConst.NULL_DATE;
			}
		}
		/// <summary>
		/// Accepts either spelling of a type, short or CLR name, and dispatches to the matching
		/// parser; strings pass through unchanged, even null, while the UInt32, Single and Double
		/// names have no branch and throw Exp like any unknown type.
		/// </summary>
		public static object toAnyType(string type, string val)
		{
			switch (type)
			{
				case "int":
				case "System.Int32":
					return toInt32(val);
				case "long":
				case "System.Int64":
					return toInt64(val);
				case "decimal":
				case "System.Decimal":
					return toDecimal(val);
				case "datetime":
				case "System.DateTime":
					return toDateTime(val);
				case "string":
				case "System.String":
					return val;
				default:
					throw new Exp(String.Format("转换出错：未知数据类型[{0}]", type));
			}
		}
	};

    /// <summary>
    /// Shared names for message elements and attributes, frame type codes, option flags, tables,
    /// columns, query parts and function names, so every side of the protocol spells them
    /// identically.
    /// </summary>
    public class CommConst
    {
        public const string TEXT_POSTFIX = ".text";

        public const string CM_PROG_NAME = @"prog_name";
        public const string ATTR_NAME = @"name";
        public const string ATTR_VALUE = @"value";
        public const string ST_INT32 = "System.Int32";
        public const string ST_INT64 = "System.Int64";
        public const string ST_DATETIME = "System.DateTime";
        public const string ST_DECIMAL = "System.Decimal";
        public const string ST_STRING = "System.String";

        /// <summary>
        /// Sentinel for "no date", returned by MyConvert.toDateTime for missing or unparseable
        /// text.
        /// </summary>
        public static DateTime NULL_DATE = new DateTime(1900, 1, 1);

        public const string CM_TRAN = @"tran";
        public const string CM_FILE = @"file";
        public const string CM_FUN = @"fun";
        public const string CM_DIR = @"dir";
        public const string CM_OPEN = @"open";
        public const string CM_FIELD = @"field";
        public const string CM_NAME = @"name";
        public const string CM_CODE = @"code";
        public const string CM_TYPE = @"type";
        public const string CM_POS = @"pos";
        public const string CM_LEN = @"len";
        public const string CM_RTN_CODE = @"rc";
        public const string CM_OK = @"ok";
        public const string CM_ERR = @"err";
        public const string CM_MSG = @"msg";
        public const string CM_INT = @"int";
        public const string CM_LONG= @"long";
        public const string CM_DECIMAL = @"decimal";
        public const string CM_DATETIME = @"datetime";
        public const string CM_DATASET = @"dataset";
        public const string CM_TABLE = @"table";
        public const string CM_STRING = @"string";
        public const string CM_BYTES = @"bytes";
        public const string CM_BOOL = @"bool";
        public const string CM_DATETIME_FORMAT = @"yyyy-MM-dd HH:mm:ss";
        public const string CM_DATE_FORMAT = @"yyyy-MM-dd";
        public const string CM_TIME_FORMAT = @"HH:mm:ss";
        public const string CM_REQUEST = @"request";
        public const string CM_RESPONSE = @"response";
        public const string CM_BOX = @"box";
        public const string CM_ERRCODE = @"errcode";
        public const string CM_ERRMSG = @"errormsg";
        public const string CM_READONLY = @"readonly";
        public const string CM_DATATABLE = @"datatable";
        public const string CM_MODEL = @"model";
        public const string CM_FOREIGN = @"foreign";
        public const string CM_TEXT = @"text";
        public const string CM_CAPTION = @"caption";
        public const string CM_KEY = @"key";
		public const string CM_NOT_AVAIL = @"N/A";
		public const string CM_VERSION = "version";
        
        public const string DIR_UPLOAD = @"up";
        public const string DIR_DOWNLOAD = @"down";

        public const string FM_TRAN = "tran";
        public const string FM_TABLE = "table";
        /// <summary>
        /// Composed at compile time from the two constants, giving "tran/table", just as
        /// FM_PANEL_PATH gives "tran/panel".
        /// </summary>
        public const string FM_TABLE_PATH = FM_TRAN + "/" + FM_TABLE;
        public const string FM_PANEL = "panel";
        public const string FM_PANEL_PATH = FM_TRAN + "/" + FM_PANEL;
        public const string FM_NAME = "name";
        public const string FM_FLDLIST = "fieldlist";
        public const string FM_ENLIST = "enlist";
        public const string FM_FUN = "fun";

        public const string CM_SESSION = @"$session";
        public const string CM_SERVICE = @"$service";
        public const string CM_TRAN_FMT = @"$tran_fmt";
        public const string CM_TRAN_CNT = @"$tran_cnt";
        public const string CM_TRAN_CODE = @"$tran_code";

		// 通讯内存定义

        public const byte TYPE_EROR = 0;
        /// <summary>
        /// Byte codes of the same width as CommFrame._type, the first byte Comm.sendFrame writes in
        /// each frame header; the request and response codes differ by one, as 10/11 and 20/21.
        /// </summary>
        public const byte TYPE_AUTH_REQ = 10;
        public const byte TYPE_AUTH_RSP = 11;
        public const byte TYPE_TRAN_REQ = 20;
        public const byte TYPE_TRAN_RSP = 21;
        public const byte TYPE_BIN = 13;
        public const byte TYPE_BINEND = 14;
        public const byte TYPE_FILE = 30;

        public const byte OPT_TRUE = 1;
        public const byte OPT_FALSE = 0;

        // 选项定义
        public const string OPT_CODE = "opt_code";
        public const string OPT_VALUE = "opt_value";
        public const string CM_TRUE = "true";
        public const string CM_FALSE = "false";
        // 交易属性定义
        public const string TR_VISIBLE = @"visible";
        public const string TR_EDITABLE = @"editable";
        public const string TR_NOTNULL = @"notnull";
        public const string TR_ENABLE = @"enable";
        public const string TR_PANEL = @"panel";
        public const string TR_PNL_INFO = @"panel_info";
        public const string TR_PARAM = @"param";
        public const string TR_TRAN_INFO = @"tran_info";
        public const string TR_TRAN = @"tran";
        public const string TR_INIT = @"init";
        public const string TR_TABLE = @"table";
        public const string TR_FUN = @"fun";
		public const string TR_CHILDTB = @"childtb";
		public const string TR_MAINTB = @"maintb";
		public const string TR_TBINFO = @"tbinfo";
        public const string TR_LOCKFLDS = @"lockflds";
        public const string TR_ICON = @"icon";
        public const string TR_TEXT = @"text";
        public const string TR_SEQNUM = @"seqnum";
        public const string TR_OK = @"ok";
        public const string TR_CANCEL = @"cancel";
        public const string TR_SELECT = @"select";
        public const string TR_INSERT = @"insert";
        public const string TR_UPDATE = @"update";
        public const string TR_DELETE = @"delete";
        public const string TR_QUERY = @"query";
        public const string TR_PROV = @"prov";
        public const string TR_UNPROV = @"unprov";
        public const string TR_PRINT = @"print";
        public const string TR_PREVIEW = @"print_preview";
        public const string TR_EDIT = @"edit";
        public const string TR_PROC = @"proc";
        public const string TR_CUSTOM = @"custom";
        public const string TR_NORMAL = @"normal";
        public const string TR_COPY = @"copy";
        public const string TR_HIDE = @"hide";
        public const string TR_DROPDOWN = @"dropdown";
        public const string TR_GROUP = @"group";
        public const string TR_CONFIRM = @"confirm";
        public const string TR_PROMPT = @"prompt";
        public const string TR_TIPTEXT = @"tiptext";
        public const string TR_MULTILINE = @"multiline";
        public const string TR_TRAN_NAME = @"tran_name";
        public const string TR_TRAN_CODE = @"tran_code";
		public const string TR_MAIN_TABLE = @"main_table";
		public const string TR_IS_PRIV = @"is_priv";
        public const string TR_COLUMNS = @"columns";
        public const string TR_FIELDS = @"fields";
        public const string TR_SELECTION = @"selection";
        public const string TR_FIELD = @"field";
        public const string TR_OPTION = @"option";
        public const string TR_VIEW_SWITCH = @"view_switch";
        public const string TR_BACK = @"back";
        public const string TR_FORWARD = @"forward";
        public const string TR_SQL = @"sql";
        public const string TR_WIDTH = @"width";
        public const string TR_SUMMARY = @"summary";

        // 系统表定义
		public const string TB_SELECTION = @"sys_selection";
        public const string TB_CALLED = @"called";
        public const string TB_SYSINFO = @"sysInfo";
        public const string TB_SYS_USER_TRAN = "sys_user_tran";

        public const string COL_ITEM_CODE = @"item_code";
        public const string COL_ITEM_NAME = @"item_name";
        public const string COL_INT_VALUE = @"int_value";
        public const string TB_RTN_BILL = @"rtn_bill";
        public const string COL_RTN_BILL_TYPE = @"bill_type";
        public const string COL_RTN_BILL_CODE = @"bill_code";
        // 查询结构
        public const string QRY_TABLE = @"table";
        public const string QRY_FIELD = @"field";
        public const string QRY_OPERATOR = @"operator";
        public const string QRY_VALUE = @"value";
        public const string QRY_CONDITION = @"condition";
        public const string QRY_EXWHERE = @"exwhere";
        public const string QRY_PARAM = @"param";
        public const string QRY_TYPE = @"type";

        public const string QRY_PAGENUM = @"pagenum";
        public const string QRY_CURRPAGE = @"currpage";
        public const string QRY_PAGESIZE = @"pagesize";

        public const string QRY_SQL_ALL = @"sql_all";
        public const string QRY_SQL_COUNT = @"sql_count";

        public const string QRY_OPR_LIKE = "包含";
        public const string QRY_OPR_START = "开始";
        public const string QRY_ORDER_BY = @"orderby";
        
        // 属性表格
        public const string TB_PROPERTY = @"property";
        public const string PROP_NAME = @"name";
        public const string PROP_VALUE = @"value";

		// 公共交易
        public const string FUN_GET_CHILDTB = @"$get_childtb";

        // 打开编辑交易，与frame文件中一致
        public const string FUN_OPEN_MODEL = @"$open_model";
        public const string FUN_INIT = @"init";
        public const string FUN_REFRESH = @"refresh";
        public const string FUN_GETPRTFMT = @"get_prtfmt";
        public const string FUN_UPDPRTFMT = @"upd_prtfmt";
        public const string FUN_GET_BY_KEY = @"get_by_key";
        
        public const string TB_PRTFMT = @"print_format";
        public const string FMT_NAME = @"fmt_name";
        public const string FMT_CONT = @"fmt_cont";
		
		/// <summary>
		/// Text form of NULL_DATE in the CM_DATETIME_FORMAT layout; it must stay in step with
		/// NULL_DATE if either changes.
		/// </summary>
		public const string NULL_DATE_STR = @"1900-01-01 00:00:00";
		
		//////////////////////////////////////////////////////////////////////////////
		// 
		// 自动完成定义
		// 
		//////////////////////////////////////////////////////////////////////////////
		public const string AUTO_COMP_TEXT = @"actxt";
		public const string AUTO_COMP_TABLE = @"actb";
		public const string AUTO_COMP_VALUE = @"value";

		public const int AUTO_COMP_NUM = 20;
		
		public const string FUN_AUTO_COMPLETE = "auto_comp";
		
        //////////////////////////////////////////////////////////////////////////////
        // 
        // 登录交易处理
        // 
        //////////////////////////////////////////////////////////////////////////////
        public const string FUN_CUSTOM_LOGIN = "custom_login";
        public const string FUN_LOCK_LOGIN = "lock_login";

        // 系统信息常量定义
        public const string INFO_USER_ID = "user_id";
        public const string INFO_USER_NAME = "user_name";
        public const string INFO_USER_LOGIN = "user_login";
        public const string INFO_SOFT_VER = "soft_ver";
        public const string INFO_DB_VER = "db_ver";
        public const string INFO_LIC_NUM = "lic_num";
        public const string INFO_LIC_USR = @"lic_usr";
        public const string INFO_USR_CORP = @"usr_corp";
		public const string OPT_VERSION = @"opt_version";
    }

    /// <summary>
    /// Static helpers for MD5 digests as lowercase hex, hex and Base64 conversion, Rijndael
    /// encryption of bytes and strings, and RSA with SHA-1 signing using certificates from the
    /// machine root store.
    /// </summary>
    public class SecurityFuns
    {
        // Create MD5 hex value from input
        public static string getMd5Hash(string input)
        {
            System.Security.Cryptography.MD5 md5Hash = System.Security.Cryptography.MD5.Create();
            // Hashes the UTF-8 bytes of the text, so the same string gives the same 32-character
            // hex digest on any machine.
            byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(input));
            return toHexStr(data);
        }

        /// <summary>
        /// One generator shared by every call to getRandomMd5Str.
        /// </summary>
        static RandomNumberGenerator _rand = RandomNumberGenerator.Create();

        public static string getMd5Hash(byte[] buff)
        {
            System.Security.Cryptography.MD5 md5Hash = System.Security.Cryptography.MD5.Create();
            byte[] data = md5Hash.ComputeHash(buff);
            return toHexStr(data);
        }

        // Verify a hash against a string.
        public static bool verifyMd5Hash(string input, string hash)
        {
            // Hash the input.
            string hashOfInput = getMd5Hash(input);

            // Create a StringComparer an compare the hashes.
            StringComparer comparer = StringComparer.OrdinalIgnoreCase;

            // Ordinal ignore-case comparison lets an upper-case hex hash match the lower-case
            // output of toHexStr.
            if (0 == comparer.Compare(hashOfInput, hash))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Two lowercase hex digits per byte in array order, so {0x0A, 0xFF} becomes "0aff"; an
        /// empty array gives an empty string.
        /// </summary>
        public static string toHexStr(byte[] value)
        {
            StringBuilder sBuilder = new StringBuilder();
            for (int i = 0; i < value.Length; i++)
            {
                sBuilder.Append(value[i].ToString("x2"));
            }
            return sBuilder.ToString();
        }

        /// <summary>
        /// Inverse of toHexStr: "0aff" yields {0x0A, 0xFF}; either letter case is accepted, an odd
        /// length throws Exp, and a non-hex pair makes Byte.Parse throw FormatException.
        /// </summary>
        public static byte[] fromHexStr(string hex)
        {
            if ((hex.Length & 1) != 0)
            {
                throw new Exp("十六进制字符串长度不对");
            }

            char[] chars = hex.ToCharArray();
            byte[] buff = new byte[chars.Length / 2];
            // Steps two characters at a time, so byte i/2 comes from characters i and i+1.
            for (int i = 0; i < chars.Length; i += 2)
            {
                string tmp = hex.Substring(i, 2);
                buff[i / 2] = Byte.Parse(tmp, System.Globalization.NumberStyles.HexNumber);
            }
            return buff;
        }

        /// <summary>
        /// Hashes 64 cryptographically random bytes, giving a fresh 32-character hex token on each
        /// call.
        /// </summary>
        public static string getRandomMd5Str()
        {
            byte[] buff = new byte[64];
            _rand.GetBytes(buff);
            return getMd5Hash(buff);
        }

        /// <summary>
        /// Streams the file through MD5 in 4096-byte chunks, so a large file is hashed without
        /// being loaded whole; a missing file makes the FileStream constructor throw.
        /// </summary>
        public static string getFileMd5(string filename)
        {
            FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read);

            try
            {
                System.Security.Cryptography.MD5 md5Hash = System.Security.Cryptography.MD5.Create();
                byte[] buff = new byte[4096];
                int rc = fs.Read(buff, 0, 4096);
                while (rc > 0)
                {
                    md5Hash.TransformBlock(buff, 0, rc, null, 0);
                    rc = fs.Read(buff, 0, 4096);
                }
                // The empty final block finishes the digest; md5Hash.Hash can only be read after
                // this call.
                md5Hash.TransformFinalBlock(buff, 0, 0);

                return toHexStr(md5Hash.Hash);
            }
            finally
            {
                // Runs even when reading or hashing throws, so the file handle is always released.
                fs.Close();
            }
        }

        /// <summary>
        /// Uses Rijndael with a 128-bit block and zero padding; the key bytes must be a valid AES
        /// length of 16, 24 or 32 bytes or setting Key throws, and the IV is the 16-byte MD5 of the
        /// key, which aesDecrypt derives the same way.
        /// </summary>
        public static byte[] aesEncrypt(byte[] value, byte[] key)
        {
            Rijndael rij = Rijndael.Create();
            rij.KeySize = 128;
            rij.BlockSize = 128;
            // Zero padding fills the last block with zero bytes, so a 20-byte input encrypts to 32
            // bytes and decrypts back to 32 bytes ending in 12 zeros.
            rij.Padding = PaddingMode.Zeros;
            rij.IV = System.Security.Cryptography.MD5.Create().ComputeHash(key);
            rij.Key = key;

            System.IO.MemoryStream fout = new System.IO.MemoryStream();

            CryptoStream encStream = new CryptoStream(fout, rij.CreateEncryptor(), CryptoStreamMode.Write);
            encStream.Write(value, 0, value.Length);
            encStream.Flush();
            // FlushFinalBlock emits the padded last block, so ToArray has to come after it to
            // include the final 16 bytes.
            encStream.FlushFinalBlock();
            byte[] res = fout.ToArray();
            encStream.Close();
            fout.Close();
            rij.Clear();

            return res;
        }

        /// <summary>
        /// Reverses aesEncrypt with the same settings and key-derived IV; the output keeps the zero
        /// padding, which callers must strip themselves, as aesStrDescrypt does.
        /// </summary>
        public static byte[] aesDecrypt(byte[] value, byte[] key)
        {
            Rijndael rij = Rijndael.Create();
            rij.KeySize = 128;
            rij.BlockSize = 128;
            rij.Padding = PaddingMode.Zeros;
            rij.Key = key;
            rij.IV = System.Security.Cryptography.MD5.Create().ComputeHash(key);

            System.IO.MemoryStream fileIn = new System.IO.MemoryStream(value);

            CryptoStream decStream = new CryptoStream(fileIn,
               rij.CreateDecryptor(), CryptoStreamMode.Read);

            // Create buffer to hold the decrypted data.
            System.IO.MemoryStream fout = new System.IO.MemoryStream();

            // BlockSize is counted in bits, so this is a 128-byte read chunk rather than one
            // cipher block; the loop reads until the CryptoStream is drained.
            byte[] buff = new byte[rij.BlockSize];
            int rc = 0;

            while ((rc = decStream.Read(buff, 0, buff.Length)) > 0)
            {
                fout.Write(buff, 0, rc);
            }
            fout.Flush();

            byte[] res = fout.ToArray();
            decStream.Close();
            fout.Close();
            rij.Clear();

            return res;
        }

        /// <summary>
        /// Encrypts the UTF-8 bytes of value under the UTF-8 bytes of key and returns lowercase
        /// hex; a 16-character ASCII key gives a 128-bit key, and a 5-byte value pads to one block
        /// and yields 32 hex digits.
        /// </summary>
        public static string aesStrEncrypt(string value, string key)
        {
            byte[] buff = Encoding.UTF8.GetBytes(value);

            byte[] enc = aesEncrypt(buff,
                Encoding.UTF8.GetBytes(key));

            string res = toHexStr(enc);
            return res;
        }

        /// <summary>
        /// Undoes aesStrEncrypt by converting hex to bytes, decrypting, decoding UTF-8 and cutting
        /// at the first NUL to drop the zero padding; a plaintext that itself held a NUL character
        /// comes back cut short at that point.
        /// </summary>
        public static string aesStrDescrypt(string value, string key)
        {
            byte[] buff = fromHexStr(value);

            byte[] desc = aesDecrypt(buff,
                Encoding.UTF8.GetBytes(key));

            string str = Encoding.UTF8.GetString(desc);
            string res = TrimZero(str);

            return res;
        }


        /// <summary>
        /// Returns the text before the first '\0', or the whole string when none occurs, so
        /// "ab\0\0" gives "ab".
        /// </summary>
        public static string TrimZero(string tmp)
        {
            int i = tmp.IndexOf('\0');
            if (i >= 0)
            {
                return tmp.Substring(0, i);
            }
            else
            {
                return tmp;
            }
        }

        /// <summary>
        /// Base64 text uses only ASCII characters, so storing it as ASCII bytes loses nothing and
        /// Base64Decode reverses it exactly; every 3 input bytes become 4 output bytes.
        /// </summary>
        public static byte[] Base64Encode(byte[] mem)
        {
            string str = Convert.ToBase64String(mem);
            byte[] ret = Encoding.ASCII.GetBytes(str);

            return ret;
        }

        /// <summary>
        /// Text that is not valid Base64 makes Convert.FromBase64String throw FormatException.
        /// </summary>
        public static byte[] Base64Decode(byte[] base64)
        {

            string data = Encoding.ASCII.GetString(base64);
            byte[] ret = Convert.FromBase64String(data);

            return ret;
        }


        /// <summary>
        /// Searches the local machine's root store by exact subject distinguished name; validOnly
        /// is false, so expired or unverifiable certificates still match, and the first of several
        /// matches is returned.
        /// </summary>
        public static X509Certificate2 getCert(string name)
        {
            X509Store store = new X509Store(StoreName.Root, StoreLocation.LocalMachine);
            try
            {
                store.Open(OpenFlags.ReadOnly);

                X509Certificate2Collection cers = store.Certificates.Find(
                    X509FindType.FindBySubjectDistinguishedName, name, false);

                if (cers.Count == 0)
                {
                    throw new Exp("找不到证书：" + name);
                }

                return cers[0];
            }
            finally
            {
                // Closes the store whether a certificate was returned or Exp was thrown.
                store.Close();
            }
        }


        /// <summary>
        /// Signs data with a SHA-1 digest using the named certificate's private key; the cast
        /// requires that key to be an RSACryptoServiceProvider.
        /// </summary>
        public static byte[] SignX509(byte[] data, string certName)
        {
            X509Certificate2 cert = getCert(certName);

            RSACryptoServiceProvider rc = (RSACryptoServiceProvider)cert.PrivateKey;

            byte[] ret = rc.SignData(data, new SHA1CryptoServiceProvider());

            return ret;
        }

        /// <summary>
        /// Checks a signature made by SignX509: keyinfo is a CSP key blob holding the RSA public
        /// key, and SHA-1 is used here as well so the digests match.
        /// </summary>
        public static bool Verify(byte[] data, byte[] sign, byte[] keyinfo)
        {
            RSACryptoServiceProvider rc = new RSACryptoServiceProvider();
            rc.ImportCspBlob(keyinfo);

            return rc.VerifyData(data,new SHA1CryptoServiceProvider(), sign);
        }
    }

    /// <summary>
    /// Named string-to-string property set that converts to and from a DataTable with name and
    /// value columns.
    /// </summary>
    public class PropTb
    {
        public string Name { get; set; }
        Dictionary<string, string> _props;
        public PropTb()
        {
            Name = CommConst.TB_PROPERTY;
            _props = new Dictionary<string, string>();
        }

        /// <summary>
        /// Replaces every current property with the table's rows and takes the table's name; a
        /// repeated name keeps the last row's value, and a DBNull cell fails the string cast.
        /// </summary>
        public void readFromTb(DataTable tb)
        {
            _props.Clear();
            Name = tb.TableName;

            foreach (DataRow r in tb.Rows)
            {
                _props[(string)r[CommConst.PROP_NAME]] = (string)r[CommConst.PROP_VALUE];
            }
        }

        /// <summary>
        /// Builds a new table from the TB_PROPERTY layout, renames it to Name so that readFromTb
        /// restores the name, and adds one row per entry in dictionary order.
        /// </summary>
        public DataTable writeToTb()
        {
            DataTable tb = TableStruct.DEFAULT.newTable(CommConst.TB_PROPERTY);
            tb.TableName = Name;
            DataRow r;

            foreach (KeyValuePair<string, string> kv in _props)
            {
                r = tb.NewRow();
                // The row is added before its cells are set, and the new table must have "name"
                // and "value" columns for the assignments below to succeed.
                tb.Rows.Add(r);
                r["name"] = kv.Key;
                r["value"] = kv.Value;
            }

            return tb;
        }

        /// <summary>
        /// Reading an unknown property returns String.Empty instead of throwing; setting one adds
        /// the key or overwrites its value.
        /// </summary>
        public string this[string prop]
        {
            get
            {
                if (_props.ContainsKey(prop))
                {
                    return _props[prop];
                }
                else
                {
                    return String.Empty;
                }
            }
            set
            {
                _props[prop] = value;
            }
        }
    }

    /// <summary>
    /// One segment of a singly linked payload chain: a byte array of which only the first _len
    /// bytes count, plus a link to the next segment.
    /// </summary>
    public class CommBuffer
    {
        byte[] _mem;
        int _len;

        public CommBuffer _next;

        public CommBuffer(byte[] mem)
        {
            _mem = mem;
            _len = mem.Length;
        }

        /// <summary>
        /// len may be shorter than the array, so a partly filled buffer can join a chain; values
        /// outside 0..mem.Length throw Exp.
        /// </summary>
        public CommBuffer(byte[] mem, int len)
        {
            _mem = mem;
            if (len < 0 || len > mem.Length)
            {
                throw new Exp("CommBuffer: len参数错");
            }
            _len = len;
        }

        public byte[] Mem
        {
            get { return _mem; }
        }

        /// <summary>
        /// Drops this segment's array and recursively disposes every following segment; afterwards
        /// LengthAll counts the emptied segments as zero.
        /// </summary>
        public void Dispose()
        {
            if (_mem != null)
            {
                _mem = null;
            }
            if (_next != null)
            {
                _next.Dispose();
            }
        }

        /// <summary>
        /// Counts the valid bytes from this segment to the end of the chain by recursion, so
        /// segments of 8192 and 100 bytes give 8292.
        /// </summary>
        public int LengthAll
        {
            get 
            {
                int len = 0;
                if (_mem != null)
                {
                    len = _len;
                }
                if (_next != null)
                {
                    len += _next.LengthAll;
                }
                return len;
            }
        }

        public int LengthSelf { get { return _len; } }

        /// <summary>
        /// Copies count bytes starting at offset startsrc of this segment only; Array.Copy throws
        /// if the range runs past either array.
        /// </summary>
        public void CopyOut(byte[] dest, int startdest, int startsrc, int count)
        {
            Array.Copy(_mem, startsrc, dest, startdest, count);
        }
    };


    /// <summary>
    /// A frame as a type byte plus the head of its payload chain; a null chain stands for an empty
    /// payload of length 0.
    /// </summary>
    public class CommFrame
    {
        /// <summary>
        /// recvFreame rejects any announced length above this before allocating anything for the
        /// payload.
        /// </summary>
        public static int MAX_FRAME_SIZE = 1024768;// 不能大于2^31-1
        /// <summary>
        /// Largest segment recvFreame allocates while receiving, so large payloads arrive as
        /// several chained arrays.
        /// </summary>
        public static int DEF_BUFF_SIZE = 8 * 1024;   // 8K 

        public Byte _type;
        public CommBuffer _buff;

        // 计算通讯总长度
        public int Length
        {
            get
            {
                if (_buff == null)
                {
                    return 0;
                }
                return _buff.LengthAll;
            }
        }

        public void Dispose()
        {
            if (_buff != null)
            {
                _buff.Dispose();
            }
        }
    }


    /// <summary>
    /// Forward-only, read-only Stream over a CommBuffer chain, letting stream consumers read a
    /// received payload without first copying it into a single array.
    /// </summary>
    public class CommBuffStream : Stream
    {
        CommBuffer _buff;
        /// <summary>
        /// Offset of the next unread byte within _buff, the current segment.
        /// </summary>
        int _start;

        public CommBuffStream(CommBuffer buff)
        {
            _buff = buff;
        }

        /// <summary>
        /// Skips segments that are read to the end, or empty, as long as a later segment exists;
        /// call it after construction when the chain may start with an empty segment, because
        /// CanRead only looks at the current segment.
        /// </summary>
        public void format()
        {
            if (_buff == null)
            {
                _start = 0;
                return;
            }

            while (_start >= _buff.LengthSelf && _buff._next != null)
            {
                _buff = _buff._next;
                _start = 0;
            }
        }

        /// <summary>
        /// Length and Position are unsupported because the stream only walks the chain forward and
        /// keeps no total.
        /// </summary>
        public override long Length
        {
            get { throw new NotSupportedException(); }
        }

        public override long Position
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }


        public override bool CanRead
        {
            get { 
                // A zero-length frame has no buffer, and reads nothing.
                if (_buff != null && _start < _buff.LengthSelf)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override void Flush()
        {
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override long Seek(long offset, System.IO.SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Copies up to count bytes across segment boundaries and returns how many were copied,
        /// fewer only when the chain runs out, then 0; with segments of 8192 and 100 bytes and
        /// count 8200 it copies 8192, moves on, copies 8 and leaves _start at 8.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            int cnt = 0;

            while (CanRead && cnt < count)
            {
                int buf_cnt = _buff.LengthSelf - _start;    // 本Buffer剩余的字符个数
                int need_cnt = count - cnt; // 总共需要的字符个数
                // Takes whichever is smaller, the rest of this segment or the rest of the request.
                int max_cnt = buf_cnt <= need_cnt ? buf_cnt : need_cnt;

                _buff.CopyOut(buffer, offset + cnt, _start, max_cnt);
                _start += max_cnt;
                cnt += max_cnt;

                // Moves on only when a next segment exists; on the last segment _start stays at
                // its end, which turns CanRead false and ends later reads.
                if (_start == _buff.LengthSelf && _buff._next != null)
                {
                    _buff = _buff._next;
                    _start = 0;
                }
            }

            return cnt;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }
    }


    /// <summary>
    /// Sends and receives CommFrames over one socket that the caller supplies already connected.
    /// </summary>
    public class Comm
    {
        Socket _sock;

        public Comm(Socket sock)
        {
            _sock = sock;
        }

        /// <summary>
        /// Writes the type byte and a four-byte length, then each segment in chain order, so a
        /// 300-byte frame of type 20 goes out as the byte 20, the four length bytes of 300, and
        /// then the 300 payload bytes.
        /// </summary>
        public void sendFrame(CommFrame frm)
        {
            // 发送帧头
            byte[] head = new byte[5];
            head[0] = frm._type;

            // BitConverter uses the machine's byte order, and recvFreame decodes with BitConverter
            // too, so both ends must share that order.
            byte[] len = BitConverter.GetBytes(frm.Length);
            head[1] = len[0];
            head[2] = len[1];
            head[3] = len[2];
            head[4] = len[3];
            _sock.Send(head);

            CommBuffer buff = frm._buff;
            int sum = 0;
            for (; buff != null; buff = buff._next)
            {
                int has_sent = 0;
                int this_sent = 0;  //本次发送的长度

                // 发送单个数据Buffer块
                while (has_sent < buff.LengthSelf)
                {
                    // Socket.Send may accept fewer bytes than requested, so the loop sends the
                    // rest of the segment until all LengthSelf bytes are out.
                    this_sent = _sock.Send(buff.Mem, has_sent, buff.LengthSelf - has_sent, SocketFlags.None);
                    if (this_sent < 0) { throw new Exp("发送数据出错"); }

                    has_sent += this_sent;
                }

                sum += buff.LengthSelf;
            }

            // Ensures that the bytes written equal the length announced in the header, which the
            // receiver relies on to find where the frame ends.
            if (sum != frm.Length)
            {
                throw new Exp("发送出错，发送长度与帧长度不一致");
            }
        }

        /// <summary>
        /// Reads one frame as type byte, four-byte length and payload; returns null if the
        /// connection ends or fails part-way, discarding whatever was already read.
        /// </summary>
        public CommFrame recvFreame()
        {
            CommFrame frm = new CommFrame();

            byte[] head = new byte[1];
            int rc = _sock.Receive(head);
            // A Receive result of 0 means the peer closed the connection before a new frame began.
            if (rc <= 0)
            {
                return null;
            }            
            frm._type = head[0];

            byte[] len = new byte[4];
            int hasLen = 0;
            // Receive may return fewer than four bytes, so the length bytes are gathered until all
            // four have arrived.
            while (hasLen < len.Length)
            {
                rc = _sock.Receive(len, hasLen, len.Length - hasLen, SocketFlags.None);
                if (rc <= 0)
                {
                    return null;
                }
                hasLen += rc;
            }

            int totalLen = BitConverter.ToInt32(len, 0);
            // Checked before any payload allocation, so an oversized length in the header cannot
            // cause a huge buffer.
            if (totalLen > CommFrame.MAX_FRAME_SIZE) { throw new Exp("帧长度太大"); }
            int restLen = totalLen; // 还需要读取的长度

            // 接收数据
            // 只要长度不为0，就需要读数据
            CommBuffer firstBuff = null;
            CommBuffer currentBuff = null;

            // A length of 0 skips this loop and yields a frame whose _buff is null; a length of
            // 20000 builds segments of 8192, 8192 and 3616 bytes.
            while (restLen > 0)
            {
                byte[] buffer = new byte[restLen > CommFrame.DEF_BUFF_SIZE ? CommFrame.DEF_BUFF_SIZE : restLen];

                int hasRecv = 0;
                int thisRecv = 0;  //本次接收的长度

                // 接收单个数据Buffer块
                while (hasRecv < buffer.Length)
                {
                    // Each segment is filled completely before the next one is allocated.
                    thisRecv = _sock.Receive(buffer, hasRecv, buffer.Length - hasRecv, SocketFlags.None);
                    if (thisRecv <= 0)
                    {
                        return null;
                    }

                    hasRecv += thisRecv;
                }
                restLen -= buffer.Length;

                // 建立CommBuffer
                CommBuffer buff = new CommBuffer(buffer);
                // currentBuff tracks the tail for appending, while firstBuff keeps the head that
                // is stored in the frame.
                if (currentBuff != null)
                {
                    currentBuff._next = buff;
                    currentBuff = currentBuff._next;
                }
                else
                {
                    currentBuff = buff;
                }
                if (firstBuff == null)
                {
                    firstBuff = buff;
                }
            }

            frm._buff = firstBuff;

            return frm;
        }

        /// <summary>
        /// For callers that treat a closed or broken connection as an error: a null result from
        /// recvFreame becomes an Exp.
        /// </summary>
        public CommFrame recvFreameExp()
        {
            CommFrame frm = recvFreame();
            if (frm == null)
            {
                throw new Exp("接收数据出错");
            }
            return frm;
        }
    };
}
