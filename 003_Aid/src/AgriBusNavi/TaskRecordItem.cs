/*
 * Holds one stored work record for a field. It keeps user and device identifiers, the field name,
 * status and description, and start and end times. It also keeps start and end readings of
 * cumulative distance, work width and area counters, plus field area, GNSS source, implement
 * offset and section-control settings. Every stored property's setter calls SetModified only when
 * the value actually changes. Per-task distance and area are the end readings minus the start
 * readings, with a wrap correction for distance and worked area. OverWriteExceptIdWith copies
 * another record's state in without raising that flag, and records are fetched newest StartTime
 * first.
 */
using Aid.AgriBusNavi;
using Aid.AgriBusNavi.Sync;
using Aid.Geometry;
using Aid.GeoInfo;
using System;
using System.Text.Json;

namespace Aid.AgriBusNavi
{
    /// <summary>
    /// The attribute and the FetchOrder constant below carry the same clause, so both list records
    /// with the latest StartTime first.
    /// </summary>
    [FetchOrder("ORDER BY StartTime DESC")]
    public class TaskRecordItem : GeoInfoItem
    {
        /// <summary>
        /// Storage table name for these records, kept as a compile-time constant.
        /// </summary>
        public const string TableName = "TaskRecords";

        public const string FetchOrder = "ORDER BY StartTime DESC";

        /// <summary>
        /// Leaves every stored value at its field initializer: empty strings, zero numbers, null
        /// GnssSource, and a 64-slot zero section-width array. StartTime and EndTime both hold the
        /// local time at construction.
        /// </summary>
        public TaskRecordItem()
        {

        }

        /// <summary>
        /// documentId goes both to the base constructor, as its last argument, and to
        /// PropsDocumentId. PropsDocumentId is read-only afterwards and is not copied by
        /// OverWriteExceptIdWith.
        /// </summary>
        public TaskRecordItem(GeoInfoModule gimod, string connectUserName, string sessionId, string documentId, BehaviorOnSyncEnum behaviorOnSaveToStorage, BehaviorOnSyncEnum behaviorOnSyncConnect, bool forDemo)
            : base(gimod, connectUserName, sessionId, behaviorOnSaveToStorage, behaviorOnSyncConnect, forDemo, documentId)
        {
            this.PropsDocumentId = documentId;
        }

        public string PropsDocumentId { get;}

        private string _FieldItemKey = string.Empty;

        /// <summary>
        /// Like every stored property in this class, the setter compares with the current value and
        /// calls SetModified only on a difference. Assigning the same value again leaves the change
        /// flag alone. The string comparison is ordinal and case-sensitive.
        /// </summary>
        public string FieldItemKey
        {
            get
            {
                return _FieldItemKey;
            }
            set
            {
                if (value != _FieldItemKey)
                {
                    _FieldItemKey = value;
                    this.SetModified();
                }
            }
        }

        private string _GroupId = string.Empty;

        public string GroupId
        {
            get
            {
                return _GroupId;
            }
            set
            {
                if (value != _GroupId)
                {
                    _GroupId = value;
                    this.SetModified();
                }
            }
        }

        private string _FacebookUid = string.Empty;

        public string FacebookUid
        {
            get
            {
                return _FacebookUid;
            }
            set
            {
                if (value != _FacebookUid)
                {
                    _FacebookUid = value;
                    this.SetModified();
                }
            }
        }

        private string _GoogleUid = string.Empty;

        public string GoogleUid
        {
            get
            {
                return _GoogleUid;
            }
            set
            {
                if (value != _GoogleUid)
                {
                    _GoogleUid = value;
                    this.SetModified();
                }
            }
        }

        private string _DeviceId = string.Empty;

        public string DeviceId
        {
            get
            {
                return _DeviceId;
            }
            set
            {
                if (value != _DeviceId)
                {
                    _DeviceId = value;
                    this.SetModified();
                }
            }
        }

        private string _FieldName = string.Empty;

        public string FieldName
        {
            get
            {
                return _FieldName;
            }
            set
            {
                if (value != _FieldName)
                {
                    _FieldName = value;
                    this.SetModified();
                }
            }
        }

        private string _Status = string.Empty;

        public string Status
        {
            get
            {
                return _Status;
            }
            set
            {
                if (value != _Status)
                {
                    _Status = value;
                    this.SetModified();
                }
            }
        }

        private string _Description = string.Empty;

        public string Description
        {
            get
            {
                return _Description;
            }
            set
            {
                if (value != _Description)
                {
                    _Description = value;
                    this.SetModified();
                }
            }
        }

        /// <summary>
        /// DateTime inequality compares ticks only, so a value that differs only in Kind is not
        /// treated as a change.
        /// </summary>
        private DateTime _StartTime = DateTime.Now;

        public DateTime StartTime
        {
            get
            {
                return _StartTime;
            }
            set
            {
                if (value != _StartTime)
                {
                    _StartTime = value;
                    this.SetModified();
                }
            }
        }

        /// <summary>
        /// The OnStarted and OnEnded values are readings of running totals, not per-task amounts.
        /// The per-task figures are the differences computed in Distance, WorkedArea and
        /// OverlappedArea further down.
        /// </summary>
        private double _DistanceOnStarted = 0d;

        public double DistanceOnStarted
        {
            get
            {
                return _DistanceOnStarted;
            }
            set
            {
                // For doubles, assigning NaN always counts as a change because NaN never equals
                // itself, including when the stored value is already NaN.
                if (value != _DistanceOnStarted)
                {
                    _DistanceOnStarted = value;
                    this.SetModified();
                }
            }
        }

        private double _WorkWidthOnStarted = 0d;

        public double WorkWidthOnStarted
        {
            get
            {
                return _WorkWidthOnStarted;
            }
            set
            {
                if (value != _WorkWidthOnStarted)
                {
                    _WorkWidthOnStarted = value;
                    this.SetModified();
                }
            }
        }

        private double _WorkedAreaOnStarted = 0d;

        public double WorkedAreaOnStarted
        {
            get
            {
                return _WorkedAreaOnStarted;
            }
            set
            {
                if (value != _WorkedAreaOnStarted)
                {
                    _WorkedAreaOnStarted = value;
                    this.SetModified();
                }
            }
        }

        private double _OverlappedAreaOnStarted = 0d;

        public double OverlappedAreaOnStarted
        {
            get
            {
                return _OverlappedAreaOnStarted;
            }
            set
            {
                if (value != _OverlappedAreaOnStarted)
                {
                    _OverlappedAreaOnStarted = value;
                    this.SetModified();
                }
            }
        }

        private double _OutOfFieldAreaOnStarted = 0d;

        public double OutOfFieldAreaOnStarted
        {
            get
            {
                return _OutOfFieldAreaOnStarted;
            }
            set
            {
                if (value != _OutOfFieldAreaOnStarted)
                {
                    _OutOfFieldAreaOnStarted = value;
                    this.SetModified();
                }
            }
        }

        private DateTime _EndTime = DateTime.Now;

        public DateTime EndTime
        {
            get
            {
                return _EndTime;
            }
            set
            {
                if (value != _EndTime)
                {
                    _EndTime = value;
                    this.SetModified();
                }
            }
        }

        private double _DistanceOnEnded = 0d;

        public double DistanceOnEnded
        {
            get
            {
                return _DistanceOnEnded;
            }
            set
            {
                if (value != _DistanceOnEnded)
                {
                    _DistanceOnEnded = value;
                    this.SetModified();
                }
            }
        }

        private double _WorkWidthOnEnded = 0d;

        public double WorkWidthOnEnded
        {
            get
            {
                return _WorkWidthOnEnded;
            }
            set
            {
                if (value != _WorkWidthOnEnded)
                {
                    _WorkWidthOnEnded = value;
                    this.SetModified();
                }
            }
        }

        private double _WorkedAreaOnEnded = 0d;

        public double WorkedAreaOnEnded
        {
            get
            {
                return _WorkedAreaOnEnded;
            }
            set
            {
                if (value != _WorkedAreaOnEnded)
                {
                    _WorkedAreaOnEnded = value;
                    this.SetModified();
                }
            }
        }

        private double _OverlappedAreaOnEnded = 0d;

        public double OverlappedAreaOnEnded
        {
            get
            {
                return _OverlappedAreaOnEnded;
            }
            set
            {
                if (value != _OverlappedAreaOnEnded)
                {
                    _OverlappedAreaOnEnded = value;
                    this.SetModified();
                }
            }
        }

        private double _OutOfFieldAreaOnEnded = 0d;

        public double OutOfFieldAreaOnEnded
        {
            get
            {
                return _OutOfFieldAreaOnEnded;
            }
            set
            {
                if (value != _OutOfFieldAreaOnEnded)
                {
                    _OutOfFieldAreaOnEnded = value;
                    this.SetModified();
                }
            }
        }

        public bool Complete
        {
            get
            {
                return true;
            }
            set
            {
                this.SetModified();
            }
        }

        private double _FieldArea = 0;

        public double FieldArea
        {
            get
            {
                return _FieldArea;
            }
            set
            {
                if (value != _FieldArea)
                {
                    _FieldArea = value;
                    this.SetModified();
                }
            }
        }


        /// <summary>
        /// Null means no source is recorded. Nullable comparison treats null and null as equal, so
        /// clearing an already empty value raises no flag.
        /// </summary>
        private GnssSourceEnum? _GnssSource = null;

        public GnssSourceEnum? GnssSource
        {
            get
            {
                return _GnssSource;
            }
            set
            {
                if (value != _GnssSource)
                {
                    _GnssSource = value;
                    this.SetModified();
                }
            }
        }

        /// <summary>
        /// This setter compares the whole vector. The X, Y and Z properties below each compare and
        /// write a single component of this same field, raising the flag only when that component
        /// changes.
        /// </summary>
        private Vector3 _ImplmentOffset = Vector3.Zero;

        public Vector3 ImplmentOffset
        {
            get
            {
                return _ImplmentOffset;
            }
            set
            {
                if (value != _ImplmentOffset)
                {
                    _ImplmentOffset = value;
                    this.SetModified();
                }
            }
        }

        public double ImplmentOffsetX
        {
            get
            {
                return _ImplmentOffset.X;
            }
            set
            {
                if (value != _ImplmentOffset.X)
                {
                    _ImplmentOffset.X = value;
                    this.SetModified();
                }
            }
        }

        public double ImplmentOffsetY
        {
            get
            {
                return _ImplmentOffset.Y;
            }
            set
            {
                if (value != _ImplmentOffset.Y)
                {
                    _ImplmentOffset.Y = value;
                    this.SetModified();
                }
            }
        }

        public double ImplmentOffsetZ
        {
            get
            {
                return _ImplmentOffset.Z;
            }
            set
            {
                if (value != _ImplmentOffset.Z)
                {
                    _ImplmentOffset.Z = value;
                    this.SetModified();
                }
            }
        }

        private bool _UseSectionControl = false;

        public bool UseSectionControl
        {
            get
            {
                return _UseSectionControl;
            }
            set
            {
                if (value != _UseSectionControl)
                {
                    _UseSectionControl = value;
                    this.SetModified();
                }
            }
        }

        /// <summary>
        /// Stored as given; the setter does not relate it to MaxSections or to the length of
        /// SectionWidthList.
        /// </summary>
        private int _NumOfSections = 0;

        public int NumOfSections
        {
            get
            {
                return _NumOfSections;
            }
            set
            {
                if (value != _NumOfSections)
                {
                    _NumOfSections = value;
                    this.SetModified();
                }
            }
        }

        /// <summary>
        /// Length of the section-width array a new record starts with.
        /// </summary>
        public const int MaxSections = 64;

        private double[] _SectionWidthList = new double[MaxSections];

        /// <summary>
        /// The getter returns the stored array itself, and the setter compares references. Writing
        /// elements through the returned array therefore does not call SetModified; only assigning
        /// a different array does.
        /// </summary>
        public double[] SectionWidthList
        {
            get
            {
                return _SectionWidthList;
            }
            set
            {
                if (value != _SectionWidthList)
                {
                    _SectionWidthList = value;
                    this.SetModified();
                }
            }
        }

        /// <summary>
        /// JSON text form of SectionWidthList, a plain number array such as [1.5,1.5,0,...]; a
        /// default record serializes 64 entries. The setter always assigns a freshly deserialized
        /// array, so any non-null result counts as a change. The text "null" yields a null array,
        /// and text that is not valid JSON throws JsonException.
        /// </summary>
        public string SectionWidthListJson
        {
            get
            {
                return JsonSerializer.Serialize(SectionWidthList);
            }
            set
            {
                this.SectionWidthList = JsonSerializer.Deserialize<double[]>(value);
            }
        }

        public double Distance
        {
            get
            {
                // Example: a start reading of 999,999,500 and an end reading of 300 give
                // -999,999,200, which the correction below turns into 800.
                var value = this.DistanceOnEnded - this.DistanceOnStarted;
                if (value<0d)
                {
                    //値が累積しているフォームの値で1mmでも戻った場合は、大きな値に変化している。
                    //この値を2進数に変換すると1の補数表記となり、符号部分が1になる。
                    //これを強引に戻されたことにより、値が小さくなったものと考える。
                    value += (double) 1000000000; //10億mm
                }
                return value;
            }
        }

        public double WorkedArea
        {
            get
            {
                // Same correction as Distance: a start of 400 and an end of 100 give -300, which
                // is returned as 999,999,700.
                var value = this.WorkedAreaOnEnded - this.WorkedAreaOnStarted;
                if (value < 0d)
                {
                    //値が累積しているフォームの値で1mmでも戻った場合は、大きな値に変化している。
                    //この値を2進数に変換すると1の補数表記となり、符号部分が1になる。
                    //これを強引に戻されたことにより、値が小さくなったものと考える。
                    value += (double) 1000000000; //10億mm
                }
                return value;
            }
        }

        public double OverlappedArea
        {
            get
            {
                // Plain end-minus-start difference: 12.5 at start and 20 at end gives 7.5.
                return this.OverlappedAreaOnEnded - this.OverlappedAreaOnStarted;
            }
        }



        /// <summary>
        /// These two public fields bypass SetModified and are not copied by OverWriteExceptIdWith.
        /// </summary>
        public string FieldItemPropsPath = string.Empty;

        public string RootTaskItemPropsIdToBeMerged = string.Empty;

        /// <summary>
        /// Copies the stored fields without going through the setters, so no change flag is raised
        /// here. ImplmentOffset, UseSectionControl, NumOfSections and the section widths are
        /// copied too.
        /// </summary>
        public void OverWriteExceptIdWith(TaskRecordItem item)
        {
            // The base state is copied first; this class's fields are then written directly to
            // their backing fields.
            base.OverWriteExceptIdWith(item);
            _FieldItemKey = item._FieldItemKey;
            _GroupId = item._GroupId;
            _FacebookUid = item._FacebookUid;
            _GoogleUid = item._GoogleUid;
            _DeviceId = item._DeviceId;
            _FieldName = item._FieldName;
            _Status = item._Status;
            _Description = item._Description;
            _StartTime = item._StartTime;
            _DistanceOnStarted = item._DistanceOnStarted;
            _WorkWidthOnStarted = item._WorkWidthOnStarted;
            _WorkedAreaOnStarted = item._WorkedAreaOnStarted;
            _OverlappedAreaOnStarted = item._OverlappedAreaOnStarted;
            _OutOfFieldAreaOnStarted = item._OutOfFieldAreaOnStarted;
            _EndTime = item._EndTime;
            _DistanceOnEnded = item._DistanceOnEnded;
            _WorkWidthOnEnded = item._WorkWidthOnEnded;
            _WorkedAreaOnEnded = item._WorkedAreaOnEnded;
            _OverlappedAreaOnEnded = item._OverlappedAreaOnEnded;
            _OutOfFieldAreaOnEnded = item._OutOfFieldAreaOnEnded;
            _FieldArea = item._FieldArea;
            _GnssSource = item._GnssSource;
            _ImplmentOffset = item._ImplmentOffset;
            _UseSectionControl = item._UseSectionControl;
            _NumOfSections = item._NumOfSections;
            // Clone gives this record its own array, so later edits to one record's widths do not
            // show in the other. A null source array stays null.
            _SectionWidthList = (double[])item._SectionWidthList?.Clone();
        }
    }
}
