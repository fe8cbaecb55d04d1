/*
 * Stores a tree of fixed-size records in a page file, one record per page, and keeps an in-memory
 * index from record ID to page number and parent. The constructor scans every page to rebuild that
 * index, so the index itself is never saved. Read, Write and ReadSubItems find pages through the
 * index, while New appends a page at the end and registers it there. New IDs are one more than the
 * highest ID the index has seen.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

using Syvidex.IO;

namespace Syvidex.Data.Directory
{
    class DirectoryTable : IDisposable
    {
        /// <summary>
        /// Page layout: bytes 0-7 hold ID, 8-15 ParentID, 16-21 the six flag bytes, 22-23 the data
        /// length as a ushort, and data starts at byte 24; 24 header bytes plus MaxDataSize of 1000
        /// fill the 1024-byte page exactly.
        /// </summary>
        public struct Item
        {
            public const int Size = 1024;
            public const int MaxDataSize = 1000;

            public ulong ID;
            public ulong ParentID;
            public byte[] Flags;
            public byte[] Data;
        }

        /// <summary>
        /// Parent value for top-level items, so ReadSubItems(RootItem) lists the roots; the index
        /// also uses this value to mean that no ID has been seen yet.
        /// </summary>
        public const ulong RootItem = ulong.MaxValue;

        private PageStream pages;
        private DirectoryIndex index;

        public DirectoryTable(string path)
        {
            this.pages = new PageStream(path, Item.Size, true);
            this.RebuildIndex();
        }

        public void Dispose()
        {
            this.pages.Dispose();
        }

        public long Length
        {
            get
            {
                return this.pages.Length;
            }
        }

        // * * *

        private Item ReadAt(long i)
        {
            this.pages.Seek(i);
            byte[] buf = this.pages.Read();

            Item item = new Item();
            item.ID = BitConverter.ToUInt64(buf, 0);
            item.ParentID = BitConverter.ToUInt64(buf, 8);
            // Flags always come back as six bytes, and a record written with null Data reads back
            // with an empty array because its length field stays zero.
            item.Flags = new byte[6];
            Array.Copy(buf, 16, item.Flags, 0, item.Flags.Length);
            item.Data = new byte[BitConverter.ToUInt16(buf, 22)];
            Array.Copy(buf, 24, item.Data, 0, item.Data.Length);

            return item;
        }

        private void WriteAt(Item item, long i)
        {
            this.pages.Seek(i);

            byte[] buf = new byte[Item.Size];

            // ID //
            BitConverter.GetBytes(item.ID).CopyTo(buf, 0);

            // ParentID //
            BitConverter.GetBytes(item.ParentID).CopyTo(buf, 8);

            // Flags //
            if (item.Flags != null)
                item.Flags.CopyTo(buf, 16);

            // Data //
            if (item.Data != null)
            {
                // The length is stored ahead of the data so that ReadAt knows how many of the
                // trailing bytes belong to the item.
                BitConverter.GetBytes((ushort)item.Data.Length).CopyTo(buf, 22);
                item.Data.CopyTo(buf, 24);
            }

            this.pages.Write(buf);
        }

        public void Write(Item item)
        {
            // Only IDs already in the index can be overwritten; new records must come from New.
            long i = this.index.GetIndex(item.ID);

            if (i < 0)
                throw new Exception("Item ID does not exist.");

            this.WriteAt(item, i);
            // Keeps the parent held by the index in step with the page, so later ReadSubItems
            // calls see a moved item under its new parent.
            this.index.SetParentID(item.ID, item.ParentID);
        }

        public Item Read(ulong id)
        {
            long i = this.index.GetIndex(id);

            if (i < 0)
                throw new Exception("Item ID does not exist.");

            return this.ReadAt(i);
        }

        public Item[] ReadSubItems(ulong parentid)
        {
            // Children come back in the order they were added to the index, which after a reopen
            // is page order.
            long[] children = this.index.GetChildren(parentid);

            List<Item> items = new List<Item>();

            foreach (long i in children)
                items.Add(this.ReadAt(i));

            return items.ToArray();
        }

        public Item New(ulong parentid)
        {
            Item item = new Item();

            item.ID = this.index.NewID();
            item.ParentID = parentid;
            item.Flags = new byte[6];

            // Appending at page Length puts the new record after the last one, and that page
            // number becomes its index entry.
            long i = this.pages.Length;
            this.WriteAt(item, i);
            this.index.Add(i, item.ID, item.ParentID);

            return item;
        }

        // * * *

        private void RebuildIndex()
        {
            this.index = new DirectoryIndex(this.pages.Length);

            this.pages.Seek(0);

            // Reads pages one after another without seeking, so it relies on each Read moving to
            // the next page; only ID and ParentID are indexed.
            for (long i = 0; i < this.pages.Length; i++)
            {
                byte[] buf = this.pages.Read();

                this.index.Add(i, BitConverter.ToUInt64(buf, 0),
                    BitConverter.ToUInt64(buf, 8));
            }
        }

        // * * *

        /// <summary>
        /// Indexes content, provides methods to quickly
        /// locate pages based on ID and hierarchy.
        /// </summary>
        private class DirectoryIndex
        {
            private class IndexItem
            {
                public long Index;
                public ulong ID;
                public ulong ParentID;
            }

            // * * *

            private List<IndexItem> items;
            /// <summary>
            /// Starts at the RootItem value as a marker for no IDs yet. With default unchecked
            /// arithmetic NewID wraps it to 0, so the first item of an empty table gets ID 0.
            /// </summary>
            private ulong highest_id = ulong.MaxValue;

            public DirectoryIndex(long capacity)
            {
                this.items = new List<IndexItem>((int)capacity);
            }

            public void Add(long pageindex, ulong id, ulong parentid)
            {
                this.items.Add(new IndexItem { Index = pageindex, ID = id, ParentID = parentid });

                // The marker check lets the first added ID replace MaxValue even though that ID is
                // smaller.
                if (this.highest_id == DirectoryTable.RootItem || id > this.highest_id)
                    this.highest_id = id;
            }

            public long GetIndex(ulong id)
            {
                foreach (IndexItem i in this.items)
                {
                    if (i.ID == id)
                        return i.Index;
                }

                return -1;
            }

            public long[] GetChildren(ulong id)
            {
                List<long> l = new List<long>();

                foreach (IndexItem i in this.items)
                {
                    if (i.ParentID == id)
                        l.Add(i.Index);
                }

                return l.ToArray();
            }

            public void SetParentID(ulong id, ulong parentid)
            {
                foreach (IndexItem i in this.items)
                {
                    if (i.ID == id)
                        i.ParentID = parentid;
                }
            }

            public ulong NewID()
            {
                this.highest_id++;
                return this.highest_id;
            }
        }
    }
}
