/*
 * Splits each input line into output lines no wider than cols columns, counting characters above
 * code 256 as two columns and others as one.
 */
using System;
using System.IO;

namespace Taldaria.Misc
{
	public class TxtUtils
	{
        //Auto wrap text with given col numbers
		public static string WrapText(string txt, int cols)
		{
			if (cols <= 0)
				return txt;
			StringReader srdr = new StringReader(txt);
			StringWriter swtr = new StringWriter();
			string l = srdr.ReadLine();
			while (l != null)
			{
				// Twice the length is the widest the line could be, so a line that passes is
				// written unchanged; lines containing "[IMG@" are never split.
				if (l.Length * 2 <= cols || l.Contains("[IMG@"))
				{
					swtr.WriteLine(l);
					l = srdr.ReadLine();
				}
				else
				{
					char[] c = l.ToCharArray();
					//检查是否开始一个新的显示页
					if (c[0] == (char)12)
					{
						swtr.Write((char)12);
						// No new line is read here, so the remainder is checked again and each
						// leading form feed is written out in turn.
						l = new string(c, 1, c.Length - 1);
					}
					else
					{//检查是否一行已到列行
						int ccols = 0;
						int soff = 0;
						for (int i = 0; i < c.Length; i++)
						{
							if (c[i] > 256)
							{
								//宽字符放不下时，先另起新行
								if (ccols + 2 > cols && ccols > 0)
								{
									// With cols 3, two narrow characters and then a wide one: 2 +
									// 2 > 3, so the first two are written and the wide one starts
									// the next line.
									swtr.WriteLine(c, soff, i - soff);
									ccols = 0;
									soff = i;
								}
								ccols += 2;
							}
							else
								ccols += 1;
							//当字符数等于或大于列数宽度时，另起新行输出
							if (ccols >= cols)
							{
								swtr.WriteLine(c, soff, i - soff + 1);
								ccols = 0;
								soff = i + 1;
							}
						}
						//检查是否最后还有余下的部分
						if (soff < c.Length)
						{
							swtr.WriteLine(c, soff, c.Length - soff);
						}
						l = srdr.ReadLine();
					}

				}
			}
			swtr.Close();
			return swtr.ToString();
		}
	}
}
