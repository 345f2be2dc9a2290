/*
 * A set backed by a list. add skips values already present under List.Contains equality, so each
 * value appears once and insertion order is kept, and that order is what enumeration and toArray
 * expose. sub removes values. After Dispose the instance holds no list and must not be used again.
 */
using System;
using System.Collections.Generic;
namespace Taldaria.Misc
{
	public class MySet<T>:System.Collections.Generic.IEnumerable<T>,IDisposable
	{
		private List<T> _cont;
        public MySet()
        {
            _cont = new List<T>();
        }

        #region IEnumerable 成员

        public IEnumerator<T> GetEnumerator()
        {
            return _cont.GetEnumerator();         
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion



        public void Dispose()  
        {
            _cont.Clear();
            _cont = null;
        }

        public void add(T elem) {
            if (_cont.Contains(elem))
                return;
            _cont.Add(elem);
        }
        
		/// <summary>
		/// Adding a set to itself leaves it unchanged, because every item is already present and
		/// nothing changes during the enumeration.
		/// </summary>
		public void add(MySet<T> set) {
            foreach (T s in set)
            {
                if (!_cont.Contains(s))
                {
                    _cont.Add(s);
                }
            }
		}
        
        public void sub(T elem) 
		{
            if (_cont.Contains(elem))
                _cont.Remove(elem);
		}

		public void sub(MySet<T> set) 
		{
            foreach (T s in set)
            {
                if (_cont.Contains(s))
                {
                    _cont.Remove(s);
                }
            }
		}
		
        public T[] toArray()
		{
            return _cont.ToArray();
		}
        
        public Boolean Contains(T t) {
            return _cont.Contains(t);
        }
        
    }
}
