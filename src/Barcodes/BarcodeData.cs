using System;
using System.Collections.Generic;

namespace Syvidex.Barcodes
{
    /// <summary>
    /// This class represents any data that is encoded in a barcode, and a uniform way
    /// of accessing that data.
    /// </summary>
    public class BarcodeData
    {
        /// <summary>
        /// Initializes a new instance of the BarcodeData class.
        /// </summary>
        public BarcodeData()
        {
            // Items can hold several entries of the same type; Add never replaces an existing one.
            Items = new List<Item>();
        }

        /// <summary>
        /// The scan is linear and returns the first match, so later duplicates of a type are never
        /// found here.
        /// </summary>
        private int IndexOf(BarcodeDataType type)
        {
            for (int i = 0; i < Items.Count; i++)
                if (Items[i].Type == type)
                    return i;
            return -1;
        }
        /// <summary>
        /// Returns wether the BarcodeData instance contains BarcodeDataType type
        /// </summary>
        public bool Contains(BarcodeDataType type)
        {
            return IndexOf(type)>-1;
        }

        /// <summary>
        /// Returns data of type BarcodeDataType type if exists, otherwise null.
        /// </summary>
        public object GetData(BarcodeDataType type)
        {
            // Null is also returned when the stored data itself is null. Use Contains to tell that
            // apart from an absent type.
            int i = IndexOf(type);
            if (i>-1)
                return Items[i].Data;
            return null;
        }

        /// <summary>
        /// Adds a new item to the BarcodeData instance.
        /// </summary>
        public void Add(BarcodeDataType type, object data)
        {
            Items.Add(new Item(type, data));
        }

        /// <summary>
        /// The barcode type for the physical barcode.
        /// </summary>
        public BarcodeType BarcodeType { get; set; }

        /// <summary>
        /// The array of items in the BarcodeData instance.
        /// </summary>
        public List<Item> Items { get; private set; }

        /// <summary>
        /// Represents an Item in the array of data items.
        /// </summary>
        public class Item
        {
            /// <summary>
            /// Initializes a new Item.
            /// </summary>
            public Item(BarcodeDataType type, object data)
            {
                Type = type;
                Data = data;
            }

            /// <summary>
            /// The data item value.
            /// </summary>
            public object Data { get; set; }

            /// <summary>
            /// The data item type
            /// </summary>
            public BarcodeDataType Type { get; set; }
        }
    }
}
