/*
 * Splits a character stream into lines. putString feeds characters one at a time. Ordinary
 * characters go into a fixed ring buffer of 8192 chars. Characters that match the line break (CRLF
 * by default) are only counted in _matched and are not stored. When the whole break has matched,
 * the buffered text is taken out as one line without the break, and LineEvent is raised. Text
 * without a break keeps accumulating until the buffer is full, and then storeChar throws.
 */
using System;

namespace Taldaria.Device
{
    public class LineEventArgs:EventArgs
    {
        private String _cont;

        public String Text { get { return _cont; } }

        public LineEventArgs(String cont)
        {
            _cont = cont;
        }
    }

    public class LineReader
    {
        public const int DEF_BUFFSIZE = 8192;
        public const String DEF_LINEBREAK = "\r\n";
        /// <summary>
        /// Ring buffer. _start is the index of the first unread char and _len is the number of
        /// chars stored.
        /// </summary>
        private char[] _buff;

        private char[] _lineBreak;
        public String LineBreak
        {
            get { return new String(_lineBreak); }
            set { _lineBreak = value.ToCharArray(); }
        }

        public event LineEventHandler LineEvent;

        private int _start;
        private int _len;
        /// <summary>
        /// The number of leading break chars matched so far. These chars are not in _buff.
        /// </summary>
        private int _matched;

        private int _size;

        public LineReader()
        {
            _size = DEF_BUFFSIZE;
            _buff = new char[_size];
            _start = 0;
            _len = 0;
            LineBreak = DEF_LINEBREAK;
            _matched = 0;
        }

        private String read()
        {
            String ret;
            // When the text does not wrap it is one slice. Otherwise it is two slices. For
            // example, size 8192, _start 8190 and _len 5 give chars 8190 and 8191, then chars 0 to
            // 2, and _start becomes 3.
            if (_start + _len <= _size)
            {
                ret = new String(_buff, _start, _len);
                _start += _len;
                _len = 0;
            }
            else
            {
                String left = new String(_buff, _start, _size - _start);
                String right = new String(_buff, 0, _start + _len - _size);
                ret = left+right;
                _start = (_start + _len) % _size;
                _len = 0;
            }
            _matched = 0;
            return ret;
        }

        /// <summary>
        /// Returns any unfinished text and resets to an empty buffer at index 0. A partly matched
        /// break is dropped.
        /// </summary>
        public String Clear()
        {
            String str = read();
            _start = 0;
            _len = 0;
            _matched = 0;
            return str;
        }

        private void storeChar(char c)
        {
            // The buffer is full when 8192 chars are held without a completed break.
            if (_len >= _size)
                throw new Taldaria.Misc.Exp("LineReader：缓存溢出");
            int put = (_start + _len) % _size;
            _buff[put] = c;
            ++_len;
        }

        private void putChar(char c)
        {
            // With "\r\n", '\r' raises _matched to 1 and '\n' raises it to 2, which completes the
            // break. read then takes the line and resets _matched.
            if (c == _lineBreak[_matched])
            {
                ++_matched;
                if (_matched == _lineBreak.Length)
                {
                    String line = read();
                    // The event is raised on the thread that called putString, before putString
                    // returns.
                    if(LineEvent!=null)
                        LineEvent(this, new LineEventArgs(line));
                }
            }
            else
            {
                // A partial break match followed by a different char is not a break. The matched
                // chars go back into the text, e.g. "\rX" stores "\rX", and the char is tried again
                // as the start of a break, so "\r\r\n" stores "\r" and ends the line.
                if (_matched != 0)
                {
                    for (int i = 0; i < _matched; ++i)
                    {
                        storeChar(_lineBreak[i]);
                    }
                    _matched = 0;
                    putChar(c);
                    return;
                }
                storeChar(c);
            }
        }

        public void putString(string str)
        {
            for (int i = 0; i < str.Length; ++i)
            {
                putChar(str[i]);
            }
        }

        //事件处理函数代理
        public delegate void LineEventHandler(Object sender, LineEventArgs arg);
    }
}
