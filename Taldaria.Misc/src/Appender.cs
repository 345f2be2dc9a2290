/*
 * A small logging framework: TinyLog stamps each message with the local date and time to
 * milliseconds and passes it to every Appender in its list, and each appender writes it to a file
 * or the console. Filtering happens twice. TinyLog drops messages below its LogLevel, and each
 * appender drops those below its own AppLevel, so a message is written only where it clears both.
 * Appenders are registered by adding them to the Appenders list; with none registered, nothing is
 * written.
 */
using System;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Collections.Generic;
using Taldaria.Misc;



namespace Taldaria.Misc
{
    public enum Level
    {
        /// <summary>
        /// Every filter compares these values with &lt;, so only their order by severity matters:
        /// WARN (5) passes an INFO (3) threshold, while DEBUG (1) does not.
        /// </summary>
        DEBUG = 1,
        INFO = 3,
        WARN = 5,
        ERROR = 7
    }

    public abstract class Appender
    {
        public abstract void Append(Level level, String value);

        public Level AppLevel { get; set; }

        /// <summary>
        /// Appenders built without a level start at INFO, so they skip DEBUG messages.
        /// </summary>
        public Appender() { AppLevel = Level.INFO; }
        public Appender(Level level) { AppLevel = level; }
    }


    
    public class FileAppender : Appender
    {
        private string fileName;
        public FileAppender(string filename)
        {
            fileName = filename;
        }

        public FileAppender(Level level,string filename) : base(level)
        {
            fileName = filename;
        }

        public override void Append(Level level, string value)
        {
            if (level < AppLevel) return;

            FileStream fs = null;
            StreamWriter wr = null;
            try
            {
                // The file is opened in append mode, which creates it when missing, and is closed
                // again after each message, so no handle stays open between calls. Any failure is
                // rethrown as an Exception naming the file, with the original as its inner
                // exception.
                fs = new FileStream(fileName, FileMode.Append);
                wr = new StreamWriter(fs);
                wr.WriteLine(value);
            }
            catch (Exception e)
            {
                throw new Exception(string.Format( "写日志文件{0}出错", fileName), e);
            }
            finally
            {
                if (wr != null) wr.Close();
                if (fs != null) fs.Close();
            }
        }
    }

    public class TinyLog
    {
        List<Appender> appenders;

        public String Name{ get ; set; }

        public Level LogLevel { get; set; }

        //这个函数取得日志等级
        public static Level getLevelByName(String level)
        {
            // Matching ignores case through ToUpper, so "warn" gives WARN; any other name throws
            // Exp.
            switch (level.ToUpper())
            {
                case "DEBUG":
                    return Level.DEBUG;

                case "INFO":
                    return Level.INFO;

                case "WARN":
                    return Level.WARN;

                case "ERROR":
                    return Level.ERROR;

                default:
                    throw new Exp("未知日志级别：" + level);
            }
        }

        public TinyLog(String name)
        {
            Name = name;
            LogLevel = Level.INFO;
            appenders = new List<Appender>();
        }

        public TinyLog(String name,Level level)
        {
            Name = name;
            LogLevel = level;
            appenders = new List<Appender>();
        }

        public List<Appender> Appenders
        {
            get
            {
                return appenders;
            }
        }
        public void Log(Level level, String fmt, Object[] values)
        {
            if (level < LogLevel) return;

            // Braces in fmt are placeholders, so literal braces must be doubled. The overloads
            // that take a single string skip String.Format and write braces as they are.
            String msg = String.Format(fmt, values);
            StringBuilder sb = new StringBuilder();
            sb.Append(DateTime.Now.ToString("yyyy'-'MM'-'dd' 'HH:mm:ss.fff"));
            sb.Append(" ");
            sb.Append(msg);
            msg = sb.ToString();

            // Appenders run in list order. An exception from one, such as FileAppender's write
            // error, ends the loop, so later appenders miss the message and the caller receives
            // the exception.
            foreach (Appender appender in appenders)
            {
                appender.Append(level, msg);
            }
        }

        public void Log(Level level, String value)
        {
            if (level < LogLevel) return;

            StringBuilder sb = new StringBuilder();
            sb.Append(DateTime.Now.ToString("yyyy'-'MM'-'dd' 'HH:mm:ss.fff"));
            sb.Append(" ");
            sb.Append(value);
            string msg = sb.ToString();
            foreach (Appender appender in appenders)
            {
                appender.Append(level, msg);
            }
        }

        public void Info(String fmt, params Object[] values)
        {
            Log(Level.INFO, fmt, values);
        }

        public void Info(String value)
        {
            Log(Level.INFO, value);
        }

        public void Warn(String fmt, params Object[] values)
        {
            Log(Level.WARN, fmt, values);
        }

        public void Warn(String value)
        {
            Log(Level.WARN, value);
        }

        public void Error(String fmt, params Object[] values)
        {
            Log(Level.ERROR, fmt, values);
        }

        public void Error(String value)
        {
            Log(Level.ERROR, value);
        }

        public void Debug(String fmt, params Object[] values)
        {
            Log(Level.DEBUG, fmt, values);
        }

        public void Debug(String value)
        {
            Log(Level.DEBUG, value);
        }
    }

    public class ConsoleAppender : Appender
    {

        public ConsoleAppender() { }
        public ConsoleAppender(Level level) : base(level) { }
        public override void Append(Level level, String value)
        {
            if (level < AppLevel) return;
            Console.WriteLine(value);
        }
    }
}
