/*
 * File-system helpers. AssertDir creates a directory, including missing parents, only when it is
 * absent, and getFileSizeTxt renders a file's length in binary units with two decimals.
 */
using System;
using System.IO;





namespace Taldaria.Misc
{
    public class IOUtils
    {
        /// <summary>
        /// Each constant is 1024 times the previous one, so SIZE_M is 1,048,576 and SIZE_T is
        /// 1024^4.
        /// </summary>
        public const long SIZE_K = 1 * 1024;
        public const long SIZE_M = SIZE_K * 1024;
        public const long SIZE_G = SIZE_M * 1024;
        public const long SIZE_T = SIZE_G * 1024;

        /// <summary>
        /// 确保路径
        /// </summary>
        /// <param name="path"></param>
        public static void AssertDir(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        //获取文件大小，显示格式化的文件打小
        public static string getFileSizeTxt(string fpath)
        {
            try
            {
                FileInfo finfo = new FileInfo(fpath);
                string fzsize;
                double size = finfo.Length;
                // The comparisons are strict, so exactly 1024 bytes prints as "1024Byte" while
                // 1536 bytes prints as "1.50KB". F2 follows the current culture's decimal
                // separator.
                if (finfo.Length > SIZE_T)
                {
                    fzsize = string.Format("{0:F2}TB", size / SIZE_T);
                }
                else if (finfo.Length > SIZE_G)
                {
                    fzsize = string.Format("{0:F2}GB", size / SIZE_G);
                }
                else if (finfo.Length > SIZE_M)
                {
                    fzsize = string.Format("{0:F2}MB", size / SIZE_M);
                }
                else if (finfo.Length > SIZE_K)
                {
                    fzsize = string.Format("{0:F2}KB", size / SIZE_K);
                }
                else
                {
                    fzsize = string.Format("{0:D}Byte", finfo.Length);
                }
                return fzsize;
            }
            catch (Exception)
            {
                // Any failure, such as a missing file, yields "0" with no unit.
                return "0";
            }
        }
    }
}
