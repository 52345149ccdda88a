/*
 * Entry of a preloaded list: a position, an ID, a full name and an optional filter, exposed to COM
 * through IPreloadedData. Outside this assembly all four values are read-only after construction;
 * inside it only ID stays fixed.
 */
namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    using System;
    using System.Runtime.InteropServices;

    [ClassInterface(ClassInterfaceType.None), Guid("84E1ED1F-911B-4FE3-B9D7-19EC005E61E7")]
    public class PreloadedData : IPreloadedData
    {
        private int _ID;
        private short _Index;
        private string _FullName;
        private string _Filter;

        /// <summary>
        /// Without a filter argument, Filter is set to null; the second constructor stores
        /// FilterValue as given, null included.
        /// </summary>
        public PreloadedData(short index, int Id, string fullName)
        {
            // Assignments go through the property setters, which store values unchecked.
            this.Index = index;
            this.ID = Id;
            this.FullName = fullName;
            this.Filter = null;
        }

        public PreloadedData(short index, int Id, string fullName, string FilterValue)
        {
            this.Index = index;
            this.ID = Id;
            this.FullName = fullName;
            this.Filter = FilterValue;
        }

        public int ID
        {
            get
            {
                return this._ID;
            }
            // Private, so ID can change only inside this class, where only the constructors set
            // it.
            private set
            {
                this._ID = value;
            }
        }

        public short Index
        {
            get
            {
                return this._Index;
            }
            internal set
            {
                this._Index = value;
            }
        }

        public string FullName
        {
            get
            {
                return this._FullName;
            }
            internal set
            {
                this._FullName = value;
            }
        }

        public string Filter
        {
            get
            {
                return this._Filter;
            }
            internal set
            {
                this._Filter = value;
            }
        }
    }
}
