/*
 * Holds one label type's configuration as plain properties, exposed to COM only through
 * ILabelSettings. Nothing here loads, saves or checks values: every setter stores what it is
 * given, and SyncState is stored alongside the other values.
 */
namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    using System;
    using System.Runtime.InteropServices;

    [ClassInterface(ClassInterfaceType.None), Guid("C0279E0B-F142-4C12-B1CB-6051797B8304")]
    public class LabelSettings : ILabelSettings
    {
        /// <summary>
        /// With no constructor, every field starts at its default: AdditionalInfo and all strings
        /// null, bools false, numbers 0, and SyncState the zero value of SettingSyncState.
        /// </summary>
        private LabelsAdditionalInfos _AdditionalInfo;
        private byte _LabelTypeID;
        private bool _LabelEnabled;
        private string _LabelTitle;
        private string _Description;
        private bool _AllowNoName;
        private string _MessageBoard;
        /// <summary>
        /// A byte, not a bool, so values beyond 0 and 1 can be stored; nothing here limits the
        /// range.
        /// </summary>
        private byte _IncludeCheckinAndCheckout;
        private byte _AutoLogoutType;
        /// <summary>
        /// Kept as text and never parsed here, so a malformed time is found only by whatever reads
        /// it; it sits beside AutoLogoutType, which is a separate byte.
        /// </summary>
        private string _AutoLogoutTime;
        private string _NameLabelPrefix;
        /// <summary>
        /// A short, so values from -32768 to 32767 fit; the class does not tie it to
        /// PreloadListFreeform.
        /// </summary>
        private short _PreloadCategoryID;
        private bool _PreloadListFreeform;
        private SettingSyncState _SyncState;

        public LabelsAdditionalInfos AdditionalInfo
        {
            get
            {
                return this._AdditionalInfo;
            }
            set
            {
                this._AdditionalInfo = value;
            }
        }

        public byte LabelTypeID
        {
            get
            {
                return this._LabelTypeID;
            }
            set
            {
                this._LabelTypeID = value;
            }
        }

        /// <summary>
        /// Defaults to false, so a label built here is disabled until set.
        /// </summary>
        public bool LabelEnabled
        {
            get
            {
                return this._LabelEnabled;
            }
            set
            {
                this._LabelEnabled = value;
            }
        }

        public string LabelTitle
        {
            get
            {
                return this._LabelTitle;
            }
            set
            {
                this._LabelTitle = value;
            }
        }

        public string Description
        {
            get
            {
                return this._Description;
            }
            set
            {
                this._Description = value;
            }
        }

        public bool AllowNoName
        {
            get
            {
                return this._AllowNoName;
            }
            set
            {
                this._AllowNoName = value;
            }
        }

        public string MessageBoard
        {
            get
            {
                return this._MessageBoard;
            }
            // May hold null or text of any length; nothing here trims or limits it.
            set
            {
                this._MessageBoard = value;
            }
        }

        public byte IncludeCheckinAndCheckout
        {
            get
            {
                return this._IncludeCheckinAndCheckout;
            }
            set
            {
                this._IncludeCheckinAndCheckout = value;
            }
        }

        public byte AutoLogoutType
        {
            get
            {
                return this._AutoLogoutType;
            }
            set
            {
                this._AutoLogoutType = value;
            }
        }

        public string AutoLogoutTime
        {
            get
            {
                return this._AutoLogoutTime;
            }
            set
            {
                this._AutoLogoutTime = value;
            }
        }

        public string NameLabelPrefix
        {
            get
            {
                return this._NameLabelPrefix;
            }
            set
            {
                this._NameLabelPrefix = value;
            }
        }

        public short PreloadCategoryID
        {
            get
            {
                return this._PreloadCategoryID;
            }
            set
            {
                this._PreloadCategoryID = value;
            }
        }

        public bool PreloadListFreeform
        {
            get
            {
                return this._PreloadListFreeform;
            }
            set
            {
                this._PreloadListFreeform = value;
            }
        }

        /// <summary>
        /// Assigning any other property leaves SyncState unchanged, so code that edits a label must
        /// update it separately.
        /// </summary>
        public SettingSyncState SyncState
        {
            get
            {
                return this._SyncState;
            }
            set
            {
                this._SyncState = value;
            }
        }
    }
}
