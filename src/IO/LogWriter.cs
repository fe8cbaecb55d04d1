/*
 * Formats log messages into timestamped lines and appends them to a file. LogWriterBase builds
 * each line from the current time to the millisecond, " | ", the cleaned message and a newline,
 * then hands it to WriteData. LogWriter opens its file on the first write and writes each line as
 * UTF-8, flushing after every line.
 */
using System;
using System.IO;
using System.Text;

namespace Syvidex.IO
{
    public abstract class LogWriterBase
    {
        private static readonly string NEWLINE = Environment.NewLine;

        protected abstract void WriteData(string data);

        // * * *

        public void Write(string message)
        {
            this.WriteData(String.Format("{0:yyyy-MM-dd HH:mm:ss.fff} | {1}{2}",
                DateTime.Now, Function.CleanString(message), NEWLINE));
        }

        /// <summary>
        /// The message serves as the format string, so literal braces in it must be doubled.
        /// </summary>
        public void Write(string message, params object[] args)
        {
            this.Write(String.Format(message, args));
        }

        public void Write(Exception x)
        {
            this.Write("*** {0}: {1} [{2}]", x.GetType(), x.Message, x.StackTrace);
        }
    }

    public class LogWriter : LogWriterBase, IDisposable
    {
        private FileStream file = null;
        private string filename;
        private bool disablewriting;

        public LogWriter(string filename)
        {
            this.filename = filename;
        }

        public void Dispose()
        {
            if (this.file != null)
            {
                try
                {
                    file.Close();
                    this.file = null;
                }
                catch { }
            }
        }

        ~LogWriter()
        {
            this.Dispose();
        }

        // * * *

        protected override void WriteData(string data)
        {
            // With writing disabled the file is not even opened.
            if (this.DisableWriting)
                return;

            if (this.file == null)
                this.InitializeFile();

            byte[] buf = Encoding.UTF8.GetBytes(data);

            try
            {
                this.file.Write(buf, 0, buf.Length);
                this.file.Flush();
            }
            catch (IOException)
            {
                // After an IOException the file is closed and reopened and the line is written
                // once more; a failure during this retry is swallowed.
                try
                {
                    this.Dispose();
                    this.InitializeFile();
                    this.file.Write(buf, 0, buf.Length);
                    this.file.Flush();
                }
                catch { }
            }
        }

        private void InitializeFile()
        {
            // OpenOrCreate followed by a seek to the end appends to an existing log, and
            // FileShare.ReadWrite lets other readers and writers open the file at the same time.
            this.file = new FileStream(this.filename, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite);
            this.file.Seek(0, SeekOrigin.End);
        }



        // * * *

        public bool DisableWriting
        {
            set
            {
                this.disablewriting = value;
            }
            get
            {
                return this.disablewriting;
            }
        }
    }
}
