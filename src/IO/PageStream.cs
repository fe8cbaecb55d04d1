/*
 * Treats a file as a series of fixed-size pages. Seek moves to the page number times the page
 * size, and each Read or Write then moves one page on from there. The file is opened read-write
 * while other handles may only read it, and Length counts whole pages only, dropping a partial
 * page at the end.
 */
using System;
using System.IO;

namespace Syvidex.IO
{
    public class PageStream : IDisposable
    {
        private FileStream file;
        private int pagesize;

        public PageStream(string path, int pagesize, bool create)
        {
            this.file = new FileStream(path, create ? FileMode.OpenOrCreate : FileMode.Open, FileAccess.ReadWrite, FileShare.Read);
            this.pagesize = pagesize;
        }

        public void Dispose()
        {
            this.file.Dispose();
        }

        public long Length
        {
            get
            {
                return this.file.Length / this.pagesize;
            }
        }

        public void Seek(long page)
        {
            this.file.Seek(page * this.pagesize, SeekOrigin.Begin);
        }

        public byte[] Read()
        {
            byte[] page = new byte[this.pagesize];
            // Any bytes this read does not fill, as past the end of the file, stay zero in the
            // returned page.
            this.file.Read(page, 0, page.Length);
            return page;
        }

        public void Write(byte[] page)
        {
            // Exactly pagesize bytes are written, so a shorter array makes FileStream.Write throw.
            this.file.Write(page, 0, this.pagesize);
        }
    }
}
