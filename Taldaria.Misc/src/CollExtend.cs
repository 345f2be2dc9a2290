/*
 * Except keeps, in order and with duplicates, the items of first that Equals no item of second, so
 * [1,1,2,3] minus [3] gives [1,1,2]. Its nested scan enumerates second once per item of first.
 * count walks a sequence to count its items.
 */
using System;
using System.Collections.Generic;

namespace Taldaria.Misc
{
    public class CollExtend
    {
        public static IEnumerable<T> Except<T>(IEnumerable<T> first, IEnumerable<T> second)
        {
            List<T> rtn = new List<T>();
            foreach (T value in first)
            {
                bool find = false;
                foreach (T value2 in second)
                {
                    if (value.Equals(value2))
                    {
                        find = true;
                    }
                }
                if (!find)
                {
                    rtn.Add(value);
                }
            }
            return rtn;
        }

        public static int count<T>(IEnumerable<T> first)
        {
            int i = 0;
            foreach (T value in first)
            {
                i++;
            }
            return i;
        }
    }

    
}
