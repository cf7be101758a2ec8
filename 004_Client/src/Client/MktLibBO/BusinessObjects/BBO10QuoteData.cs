/*
 * Holds a flat, bindable record with ten numbered Ask levels and ten numbered Bid levels, plus
 * fourteen record-level identity, date, lot-size and state fields. Each level has a double price
 * and long count and size, and level 1 of each side also has a TimeSpan time and a nullable
 * DataTrend. Every setter passes a changed value to BindableBase.SetValue, which stores it and
 * raises PropertyChanged for bound views. GetValue and SetValue reach the same properties by their
 * exact names, so generic readers and writers can use them. Writes made by key still go through
 * the property setters and raise the same notifications.
 */
namespace Client.MktLibBO.BusinessObjects
{
    using System;
    using DevExpress.Mvvm;
    using Client.Global;
    using Entity.Attributes;

    /// <summary>
    /// Every field keeps its default value until it is set: prices and lot sizes are 0.0, counts,
    /// sizes and ids are 0, times are TimeSpan.Zero, trends are null and strings are null. A
    /// consumer therefore cannot tell an unset level from a level whose values really are zero.
    /// </summary>
    [Mappable()]
    public class BBO10QuoteData : DevExpress.Mvvm.BindableBase, IGetSetValue
    {
        /// <summary>
        /// Backing field for Ask1. Inside this class, each backing field is written only through
        /// its property's setter, including writes that arrive by key through SetValue(string,
        /// object), so no write here skips the change notification.
        /// </summary>
        private double _Ask1;
        
        private long _Ask1Count;
        
        private long _Ask1Size;
        
        /// <summary>
        /// Only level 1 of each side carries a time and a trend. Levels 2 to 10 hold only price,
        /// count and size, so code that walks all levels by building key names must treat these two
        /// keys separately.
        /// </summary>
        private TimeSpan _Ask1Time;
        
        /// <summary>
        /// Nullable, so the absence of a trend can be represented. It starts as null, and GetValue
        /// boxes a null trend to a plain null reference, which is the same result an unknown key
        /// produces.
        /// </summary>
        private DataTrend? _Ask1Trend;
        
        /// <summary>
        /// Levels 2 to 10 repeat the same price, count and size triple, and only the number in the
        /// name tells one level from another. No code here checks or keeps any ordering between the
        /// prices of different levels.
        /// </summary>
        private double _Ask2;
        
        private long _Ask2Count;
        
        private long _Ask2Size;
        
        private double _Ask3;
        
        private long _Ask3Count;
        
        private long _Ask3Size;
        
        private double _Ask4;
        
        private long _Ask4Count;
        
        private long _Ask4Size;
        
        private double _Ask5;
        
        private long _Ask5Count;
        
        private long _Ask5Size;
        
        private double _Ask6;
        
        private long _Ask6Count;
        
        private long _Ask6Size;
        
        private double _Ask7;
        
        private long _Ask7Count;
        
        private long _Ask7Size;
        
        private double _Ask8;
        
        private long _Ask8Count;
        
        private long _Ask8Size;
        
        private double _Ask9;
        
        private long _Ask9Count;
        
        private long _Ask9Size;
        
        private double _Ask10;
        
        private long _Ask10Count;
        
        private long _Ask10Size;
        
        /// <summary>
        /// The Bid side mirrors the Ask side field for field, including the extra time and trend on
        /// level 1. A change to one side's layout needs the matching change on the other side and
        /// in both switch statements.
        /// </summary>
        private double _Bid1;
        
        private long _Bid1Count;
        
        private long _Bid1Size;
        
        private TimeSpan _Bid1Time;
        
        private DataTrend? _Bid1Trend;
        
        private double _Bid2;
        
        private long _Bid2Count;
        
        private long _Bid2Size;
        
        private double _Bid3;
        
        private long _Bid3Count;
        
        private long _Bid3Size;
        
        private double _Bid4;
        
        private long _Bid4Count;
        
        private long _Bid4Size;
        
        private double _Bid5;
        
        private long _Bid5Count;
        
        private long _Bid5Size;
        
        private double _Bid6;
        
        private long _Bid6Count;
        
        private long _Bid6Size;
        
        private double _Bid7;
        
        private long _Bid7Count;
        
        private long _Bid7Size;
        
        private double _Bid8;
        
        private long _Bid8Count;
        
        private long _Bid8Size;
        
        private double _Bid9;
        
        private long _Bid9Count;
        
        private long _Bid9Size;
        
        private double _Bid10;
        
        private long _Bid10Count;
        
        private long _Bid10Size;
        
        /// <summary>
        /// The remaining fields describe the record as a whole rather than a level. The date fields
        /// are kept as raw strings, and nothing in this class parses or checks their format.
        /// </summary>
        private string _ClientIdentity;
        
        private long _Context;
        
        private string _CreateDate;
        
        private long _EntityType;
        
        private string _LastUpdateDate;
        
        private string _LocalCode;
        
        /// <summary>
        /// LotSize and QuoteLotSize are doubles, while the level counts and sizes are longs. No
        /// code here relates them to each other, for example by dividing a size by a lot size.
        /// </summary>
        private double _LotSize;
        
        private long _PermissionId;
        
        private string _QuoteDate;
        
        private double _QuoteLotSize;
        
        private string _ResetDate;
        
        private long _State;
        
        private string _Symbol;
        
        /// <summary>
        /// Stored like any other long. Nothing here increments it or compares it with an earlier
        /// value, so updates arriving out of order are accepted as they come.
        /// </summary>
        private long _UpdateId;

        /// <summary>
        /// Every property below has this shape. The getter returns the backing field, and the
        /// setter calls BindableBase.SetValue only when the new value differs; that call stores the
        /// value and raises PropertyChanged with the literal name passed in. The literal must match
        /// the property name exactly, or bindings are told about a name that does not exist and the
        /// real property looks unchanged to them.
        /// </summary>
        public double Ask1
        {
            get
            {
                return this._Ask1;
            }
            set
            {
                // The double != operator is used here. A NaN never compares equal to a stored NaN,
                // so it always reaches the base SetValue. 0.0 and -0.0 compare equal, so writing
                // one over the other stops here and the old sign is kept.
                if ((this._Ask1 != value))
                {
                    // This three-argument call resolves to the base class's generic SetValue(ref
                    // T, T, string), not to this class's SetValue(string, object). Overload
                    // resolution picks it because of the ref argument and the argument count.
                    this.SetValue(ref this._Ask1, value, "Ask1");
                }
            }
        }
        
        /// <summary>
        /// Counts and sizes are compared by exact value. Negative numbers are accepted, because no
        /// setter checks the range of its input.
        /// </summary>
        public long Ask1Count
        {
            get
            {
                return this._Ask1Count;
            }
            set
            {
                if ((this._Ask1Count != value))
                {
                    this.SetValue(ref this._Ask1Count, value, "Ask1Count");
                }
            }
        }
        
        public long Ask1Size
        {
            get
            {
                return this._Ask1Size;
            }
            set
            {
                if ((this._Ask1Size != value))
                {
                    this.SetValue(ref this._Ask1Size, value, "Ask1Size");
                }
            }
        }
        
        /// <summary>
        /// TimeSpan equality compares tick counts. Two spans that look the same when displayed, but
        /// differ below the displayed precision, still count as a change and raise a notification.
        /// </summary>
        public TimeSpan Ask1Time
        {
            get
            {
                return this._Ask1Time;
            }
            set
            {
                if ((this._Ask1Time != value))
                {
                    this.SetValue(ref this._Ask1Time, value, "Ask1Time");
                }
            }
        }
        
        public DataTrend? Ask1Trend
        {
            get
            {
                return this._Ask1Trend;
            }
            set
            {
                // The lifted != on DataTrend? treats two nulls as equal and a null against any
                // value as different. Clearing a trend that is already null raises nothing, while
                // going from a value to null does notify.
                if ((this._Ask1Trend != value))
                {
                    this.SetValue(ref this._Ask1Trend, value, "Ask1Trend");
                }
            }
        }
        
        /// <summary>
        /// From level 2 on, the properties behave exactly like the level 1 ones, including the
        /// equality guard. A feed that rewrites all ten levels with unchanged values raises no
        /// notifications for the unchanged entries.
        /// </summary>
        public double Ask2
        {
            get
            {
                return this._Ask2;
            }
            set
            {
                if ((this._Ask2 != value))
                {
                    this.SetValue(ref this._Ask2, value, "Ask2");
                }
            }
        }
        
        public long Ask2Count
        {
            get
            {
                return this._Ask2Count;
            }
            set
            {
                if ((this._Ask2Count != value))
                {
                    this.SetValue(ref this._Ask2Count, value, "Ask2Count");
                }
            }
        }
        
        public long Ask2Size
        {
            get
            {
                return this._Ask2Size;
            }
            set
            {
                if ((this._Ask2Size != value))
                {
                    this.SetValue(ref this._Ask2Size, value, "Ask2Size");
                }
            }
        }
        
        /// <summary>
        /// Each property of a level raises its own event, so a full update of one level can fire up
        /// to three separate PropertyChanged events. A listener running between them can see a new
        /// price paired with the old count and size.
        /// </summary>
        public double Ask3
        {
            get
            {
                return this._Ask3;
            }
            set
            {
                if ((this._Ask3 != value))
                {
                    this.SetValue(ref this._Ask3, value, "Ask3");
                }
            }
        }
        
        public long Ask3Count
        {
            get
            {
                return this._Ask3Count;
            }
            set
            {
                if ((this._Ask3Count != value))
                {
                    this.SetValue(ref this._Ask3Count, value, "Ask3Count");
                }
            }
        }
        
        public long Ask3Size
        {
            get
            {
                return this._Ask3Size;
            }
            set
            {
                if ((this._Ask3Size != value))
                {
                    this.SetValue(ref this._Ask3Size, value, "Ask3Size");
                }
            }
        }
        
        public double Ask4
        {
            get
            {
                return this._Ask4;
            }
            set
            {
                if ((this._Ask4 != value))
                {
                    this.SetValue(ref this._Ask4, value, "Ask4");
                }
            }
        }
        
        public long Ask4Count
        {
            get
            {
                return this._Ask4Count;
            }
            set
            {
                if ((this._Ask4Count != value))
                {
                    this.SetValue(ref this._Ask4Count, value, "Ask4Count");
                }
            }
        }
        
        public long Ask4Size
        {
            get
            {
                return this._Ask4Size;
            }
            set
            {
                if ((this._Ask4Size != value))
                {
                    this.SetValue(ref this._Ask4Size, value, "Ask4Size");
                }
            }
        }
        
        public double Ask5
        {
            get
            {
                return this._Ask5;
            }
            set
            {
                if ((this._Ask5 != value))
                {
                    this.SetValue(ref this._Ask5, value, "Ask5");
                }
            }
        }
        
        public long Ask5Count
        {
            get
            {
                return this._Ask5Count;
            }
            set
            {
                if ((this._Ask5Count != value))
                {
                    this.SetValue(ref this._Ask5Count, value, "Ask5Count");
                }
            }
        }
        
        public long Ask5Size
        {
            get
            {
                return this._Ask5Size;
            }
            set
            {
                if ((this._Ask5Size != value))
                {
                    this.SetValue(ref this._Ask5Size, value, "Ask5Size");
                }
            }
        }
        
        public double Ask6
        {
            get
            {
                return this._Ask6;
            }
            set
            {
                if ((this._Ask6 != value))
                {
                    this.SetValue(ref this._Ask6, value, "Ask6");
                }
            }
        }
        
        public long Ask6Count
        {
            get
            {
                return this._Ask6Count;
            }
            set
            {
                if ((this._Ask6Count != value))
                {
                    this.SetValue(ref this._Ask6Count, value, "Ask6Count");
                }
            }
        }
        
        /// <summary>
        /// Size and count are separate longs with no relation checked between them. A level may
        /// hold a count of zero with a nonzero size, or the reverse.
        /// </summary>
        public long Ask6Size
        {
            get
            {
                return this._Ask6Size;
            }
            set
            {
                if ((this._Ask6Size != value))
                {
                    this.SetValue(ref this._Ask6Size, value, "Ask6Size");
                }
            }
        }
        
        public double Ask7
        {
            get
            {
                return this._Ask7;
            }
            set
            {
                if ((this._Ask7 != value))
                {
                    this.SetValue(ref this._Ask7, value, "Ask7");
                }
            }
        }
        
        public long Ask7Count
        {
            get
            {
                return this._Ask7Count;
            }
            set
            {
                if ((this._Ask7Count != value))
                {
                    this.SetValue(ref this._Ask7Count, value, "Ask7Count");
                }
            }
        }
        
        public long Ask7Size
        {
            get
            {
                return this._Ask7Size;
            }
            set
            {
                if ((this._Ask7Size != value))
                {
                    this.SetValue(ref this._Ask7Size, value, "Ask7Size");
                }
            }
        }
        
        public double Ask8
        {
            get
            {
                return this._Ask8;
            }
            set
            {
                if ((this._Ask8 != value))
                {
                    this.SetValue(ref this._Ask8, value, "Ask8");
                }
            }
        }
        
        public long Ask8Count
        {
            get
            {
                return this._Ask8Count;
            }
            set
            {
                if ((this._Ask8Count != value))
                {
                    this.SetValue(ref this._Ask8Count, value, "Ask8Count");
                }
            }
        }
        
        public long Ask8Size
        {
            get
            {
                return this._Ask8Size;
            }
            set
            {
                if ((this._Ask8Size != value))
                {
                    this.SetValue(ref this._Ask8Size, value, "Ask8Size");
                }
            }
        }
        
        public double Ask9
        {
            get
            {
                return this._Ask9;
            }
            set
            {
                if ((this._Ask9 != value))
                {
                    this.SetValue(ref this._Ask9, value, "Ask9");
                }
            }
        }
        
        public long Ask9Count
        {
            get
            {
                return this._Ask9Count;
            }
            set
            {
                if ((this._Ask9Count != value))
                {
                    this.SetValue(ref this._Ask9Count, value, "Ask9Count");
                }
            }
        }
        
        public long Ask9Size
        {
            get
            {
                return this._Ask9Size;
            }
            set
            {
                if ((this._Ask9Size != value))
                {
                    this.SetValue(ref this._Ask9Size, value, "Ask9Size");
                }
            }
        }
        
        /// <summary>
        /// Level 10 is the last Ask level, and there is no array or level count behind these
        /// properties. Adding an eleventh level means adding a field, a property, a GetValue case
        /// and a SetValue case.
        /// </summary>
        public double Ask10
        {
            get
            {
                return this._Ask10;
            }
            set
            {
                if ((this._Ask10 != value))
                {
                    this.SetValue(ref this._Ask10, value, "Ask10");
                }
            }
        }
        
        public long Ask10Count
        {
            get
            {
                return this._Ask10Count;
            }
            set
            {
                if ((this._Ask10Count != value))
                {
                    this.SetValue(ref this._Ask10Count, value, "Ask10Count");
                }
            }
        }
        
        public long Ask10Size
        {
            get
            {
                return this._Ask10Size;
            }
            set
            {
                if ((this._Ask10Size != value))
                {
                    this.SetValue(ref this._Ask10Size, value, "Ask10Size");
                }
            }
        }
        
        /// <summary>
        /// The Bid properties are independent of the Ask ones. Setting Bid1 above Ask1 is accepted,
        /// and nothing here checks that the two sides stay apart.
        /// </summary>
        public double Bid1
        {
            get
            {
                return this._Bid1;
            }
            set
            {
                if ((this._Bid1 != value))
                {
                    this.SetValue(ref this._Bid1, value, "Bid1");
                }
            }
        }
        
        public long Bid1Count
        {
            get
            {
                return this._Bid1Count;
            }
            set
            {
                if ((this._Bid1Count != value))
                {
                    this.SetValue(ref this._Bid1Count, value, "Bid1Count");
                }
            }
        }
        
        public long Bid1Size
        {
            get
            {
                return this._Bid1Size;
            }
            set
            {
                if ((this._Bid1Size != value))
                {
                    this.SetValue(ref this._Bid1Size, value, "Bid1Size");
                }
            }
        }
        
        /// <summary>
        /// Like Ask1Time, only level 1 carries a time. The two level-1 times are not compared with
        /// each other or with any of the date fields.
        /// </summary>
        public TimeSpan Bid1Time
        {
            get
            {
                return this._Bid1Time;
            }
            set
            {
                if ((this._Bid1Time != value))
                {
                    this.SetValue(ref this._Bid1Time, value, "Bid1Time");
                }
            }
        }
        
        public DataTrend? Bid1Trend
        {
            get
            {
                return this._Bid1Trend;
            }
            set
            {
                if ((this._Bid1Trend != value))
                {
                    this.SetValue(ref this._Bid1Trend, value, "Bid1Trend");
                }
            }
        }
        
        public double Bid2
        {
            get
            {
                return this._Bid2;
            }
            set
            {
                if ((this._Bid2 != value))
                {
                    this.SetValue(ref this._Bid2, value, "Bid2");
                }
            }
        }
        
        /// <summary>
        /// Writing the same long twice raises one notification, on the first write only. For
        /// example, setting 5 and then 5 again notifies once, and the second call stops at the
        /// guard.
        /// </summary>
        public long Bid2Count
        {
            get
            {
                return this._Bid2Count;
            }
            set
            {
                if ((this._Bid2Count != value))
                {
                    this.SetValue(ref this._Bid2Count, value, "Bid2Count");
                }
            }
        }
        
        public long Bid2Size
        {
            get
            {
                return this._Bid2Size;
            }
            set
            {
                if ((this._Bid2Size != value))
                {
                    this.SetValue(ref this._Bid2Size, value, "Bid2Size");
                }
            }
        }
        
        public double Bid3
        {
            get
            {
                return this._Bid3;
            }
            set
            {
                if ((this._Bid3 != value))
                {
                    this.SetValue(ref this._Bid3, value, "Bid3");
                }
            }
        }
        
        public long Bid3Count
        {
            get
            {
                return this._Bid3Count;
            }
            set
            {
                if ((this._Bid3Count != value))
                {
                    this.SetValue(ref this._Bid3Count, value, "Bid3Count");
                }
            }
        }
        
        public long Bid3Size
        {
            get
            {
                return this._Bid3Size;
            }
            set
            {
                if ((this._Bid3Size != value))
                {
                    this.SetValue(ref this._Bid3Size, value, "Bid3Size");
                }
            }
        }
        
        public double Bid4
        {
            get
            {
                return this._Bid4;
            }
            set
            {
                if ((this._Bid4 != value))
                {
                    this.SetValue(ref this._Bid4, value, "Bid4");
                }
            }
        }
        
        public long Bid4Count
        {
            get
            {
                return this._Bid4Count;
            }
            set
            {
                if ((this._Bid4Count != value))
                {
                    this.SetValue(ref this._Bid4Count, value, "Bid4Count");
                }
            }
        }
        
        public long Bid4Size
        {
            get
            {
                return this._Bid4Size;
            }
            set
            {
                if ((this._Bid4Size != value))
                {
                    this.SetValue(ref this._Bid4Size, value, "Bid4Size");
                }
            }
        }
        
        public double Bid5
        {
            get
            {
                return this._Bid5;
            }
            set
            {
                if ((this._Bid5 != value))
                {
                    this.SetValue(ref this._Bid5, value, "Bid5");
                }
            }
        }
        
        public long Bid5Count
        {
            get
            {
                return this._Bid5Count;
            }
            set
            {
                if ((this._Bid5Count != value))
                {
                    this.SetValue(ref this._Bid5Count, value, "Bid5Count");
                }
            }
        }
        
        public long Bid5Size
        {
            get
            {
                return this._Bid5Size;
            }
            set
            {
                if ((this._Bid5Size != value))
                {
                    this.SetValue(ref this._Bid5Size, value, "Bid5Size");
                }
            }
        }
        
        public double Bid6
        {
            get
            {
                return this._Bid6;
            }
            set
            {
                if ((this._Bid6 != value))
                {
                    this.SetValue(ref this._Bid6, value, "Bid6");
                }
            }
        }
        
        public long Bid6Count
        {
            get
            {
                return this._Bid6Count;
            }
            set
            {
                if ((this._Bid6Count != value))
                {
                    this.SetValue(ref this._Bid6Count, value, "Bid6Count");
                }
            }
        }
        
        public long Bid6Size
        {
            get
            {
                return this._Bid6Size;
            }
            set
            {
                if ((this._Bid6Size != value))
                {
                    this.SetValue(ref this._Bid6Size, value, "Bid6Size");
                }
            }
        }
        
        public double Bid7
        {
            get
            {
                return this._Bid7;
            }
            set
            {
                if ((this._Bid7 != value))
                {
                    this.SetValue(ref this._Bid7, value, "Bid7");
                }
            }
        }
        
        public long Bid7Count
        {
            get
            {
                return this._Bid7Count;
            }
            set
            {
                if ((this._Bid7Count != value))
                {
                    this.SetValue(ref this._Bid7Count, value, "Bid7Count");
                }
            }
        }
        
        public long Bid7Size
        {
            get
            {
                return this._Bid7Size;
            }
            set
            {
                if ((this._Bid7Size != value))
                {
                    this.SetValue(ref this._Bid7Size, value, "Bid7Size");
                }
            }
        }
        
        public double Bid8
        {
            get
            {
                return this._Bid8;
            }
            set
            {
                if ((this._Bid8 != value))
                {
                    this.SetValue(ref this._Bid8, value, "Bid8");
                }
            }
        }
        
        public long Bid8Count
        {
            get
            {
                return this._Bid8Count;
            }
            set
            {
                if ((this._Bid8Count != value))
                {
                    this.SetValue(ref this._Bid8Count, value, "Bid8Count");
                }
            }
        }
        
        public long Bid8Size
        {
            get
            {
                return this._Bid8Size;
            }
            set
            {
                if ((this._Bid8Size != value))
                {
                    this.SetValue(ref this._Bid8Size, value, "Bid8Size");
                }
            }
        }
        
        public double Bid9
        {
            get
            {
                return this._Bid9;
            }
            set
            {
                if ((this._Bid9 != value))
                {
                    this.SetValue(ref this._Bid9, value, "Bid9");
                }
            }
        }
        
        public long Bid9Count
        {
            get
            {
                return this._Bid9Count;
            }
            set
            {
                if ((this._Bid9Count != value))
                {
                    this.SetValue(ref this._Bid9Count, value, "Bid9Count");
                }
            }
        }
        
        public long Bid9Size
        {
            get
            {
                return this._Bid9Size;
            }
            set
            {
                if ((this._Bid9Size != value))
                {
                    this.SetValue(ref this._Bid9Size, value, "Bid9Size");
                }
            }
        }
        
        /// <summary>
        /// This is the last Bid level, and it mirrors Ask10 in how it is stored, compared and
        /// notified.
        /// </summary>
        public double Bid10
        {
            get
            {
                return this._Bid10;
            }
            set
            {
                if ((this._Bid10 != value))
                {
                    this.SetValue(ref this._Bid10, value, "Bid10");
                }
            }
        }
        
        public long Bid10Count
        {
            get
            {
                return this._Bid10Count;
            }
            set
            {
                if ((this._Bid10Count != value))
                {
                    this.SetValue(ref this._Bid10Count, value, "Bid10Count");
                }
            }
        }
        
        public long Bid10Size
        {
            get
            {
                return this._Bid10Size;
            }
            set
            {
                if ((this._Bid10Size != value))
                {
                    this.SetValue(ref this._Bid10Size, value, "Bid10Size");
                }
            }
        }
        
        /// <summary>
        /// String != compares content ordinally, not by reference, so assigning an equal string
        /// from another source raises nothing. Null and the empty string are different values, so
        /// switching between them does notify.
        /// </summary>
        public string ClientIdentity
        {
            get
            {
                return this._ClientIdentity;
            }
            set
            {
                if ((this._ClientIdentity != value))
                {
                    this.SetValue(ref this._ClientIdentity, value, "ClientIdentity");
                }
            }
        }
        
        /// <summary>
        /// Context, EntityType, PermissionId and State are plain longs. This class does not
        /// interpret them and accepts any value.
        /// </summary>
        public long Context
        {
            get
            {
                return this._Context;
            }
            set
            {
                if ((this._Context != value))
                {
                    this.SetValue(ref this._Context, value, "Context");
                }
            }
        }
        
        /// <summary>
        /// Dates are held as text. Comparing or sorting them as strings matches time order only
        /// when every writer uses one fixed-width format, and this class imposes none.
        /// </summary>
        public string CreateDate
        {
            get
            {
                return this._CreateDate;
            }
            set
            {
                if ((this._CreateDate != value))
                {
                    this.SetValue(ref this._CreateDate, value, "CreateDate");
                }
            }
        }
        
        public long EntityType
        {
            get
            {
                return this._EntityType;
            }
            set
            {
                if ((this._EntityType != value))
                {
                    this.SetValue(ref this._EntityType, value, "EntityType");
                }
            }
        }
        
        public string LastUpdateDate
        {
            get
            {
                return this._LastUpdateDate;
            }
            set
            {
                if ((this._LastUpdateDate != value))
                {
                    this.SetValue(ref this._LastUpdateDate, value, "LastUpdateDate");
                }
            }
        }
        
        public string LocalCode
        {
            get
            {
                return this._LocalCode;
            }
            set
            {
                if ((this._LocalCode != value))
                {
                    this.SetValue(ref this._LocalCode, value, "LocalCode");
                }
            }
        }
        
        /// <summary>
        /// The setter accepts any double, including zero or negative lot sizes, since no range is
        /// checked.
        /// </summary>
        public double LotSize
        {
            get
            {
                return this._LotSize;
            }
            set
            {
                if ((this._LotSize != value))
                {
                    this.SetValue(ref this._LotSize, value, "LotSize");
                }
            }
        }
        
        public long PermissionId
        {
            get
            {
                return this._PermissionId;
            }
            set
            {
                if ((this._PermissionId != value))
                {
                    this.SetValue(ref this._PermissionId, value, "PermissionId");
                }
            }
        }
        
        public string QuoteDate
        {
            get
            {
                return this._QuoteDate;
            }
            set
            {
                if ((this._QuoteDate != value))
                {
                    this.SetValue(ref this._QuoteDate, value, "QuoteDate");
                }
            }
        }
        
        public double QuoteLotSize
        {
            get
            {
                return this._QuoteLotSize;
            }
            set
            {
                if ((this._QuoteLotSize != value))
                {
                    this.SetValue(ref this._QuoteLotSize, value, "QuoteLotSize");
                }
            }
        }
        
        public string ResetDate
        {
            get
            {
                return this._ResetDate;
            }
            set
            {
                if ((this._ResetDate != value))
                {
                    this.SetValue(ref this._ResetDate, value, "ResetDate");
                }
            }
        }
        
        public long State
        {
            get
            {
                return this._State;
            }
            set
            {
                if ((this._State != value))
                {
                    this.SetValue(ref this._State, value, "State");
                }
            }
        }
        
        /// <summary>
        /// Symbol and LocalCode are free text. Nothing here trims, changes case or validates them,
        /// so any lookup that compares them sees exactly what was written.
        /// </summary>
        public string Symbol
        {
            get
            {
                return this._Symbol;
            }
            set
            {
                if ((this._Symbol != value))
                {
                    this.SetValue(ref this._Symbol, value, "Symbol");
                }
            }
        }
        
        public long UpdateId
        {
            get
            {
                return this._UpdateId;
            }
            set
            {
                if ((this._UpdateId != value))
                {
                    this.SetValue(ref this._UpdateId, value, "UpdateId");
                }
            }
        }
        
        /// <summary>
        /// Reads a property by its exact name and returns it boxed as object. Prices and lot sizes
        /// come back as double, counts and ids as long, times as TimeSpan, trends as DataTrend or
        /// null, and text as string. Each call for a value-typed key allocates a new box.
        /// </summary>
        public object GetValue(string key)
        {
            // Keys are compared case-sensitively and ordinally, so "ask1" or " Ask1" falls to
            // default. A null key also falls to default rather than throwing. Each case returns
            // either a boxed copy or an immutable string, so changing the result never writes back
            // into this instance.
            switch (key)
            {
                case "Ask1":
                    return this.Ask1;
                case "Ask1Count":
                    return this.Ask1Count;
                case "Ask1Size":
                    return this.Ask1Size;
                // Ask1Time comes back as a boxed TimeSpan, which is exactly what the cast in
                // SetValue expects. A GetValue followed by SetValue on this key therefore
                // round-trips without conversion.
                case "Ask1Time":
                    return this.Ask1Time;
                // A null trend and an unknown key both return null. From the result alone, a
                // caller cannot tell whether Ask1Trend is unset or the key was misspelled.
                case "Ask1Trend":
                    return this.Ask1Trend;
                case "Ask2":
                    return this.Ask2;
                case "Ask2Count":
                    return this.Ask2Count;
                case "Ask2Size":
                    return this.Ask2Size;
                case "Ask3":
                    return this.Ask3;
                case "Ask3Count":
                    return this.Ask3Count;
                case "Ask3Size":
                    return this.Ask3Size;
                case "Ask4":
                    return this.Ask4;
                case "Ask4Count":
                    return this.Ask4Count;
                case "Ask4Size":
                    return this.Ask4Size;
                case "Ask5":
                    return this.Ask5;
                case "Ask5Count":
                    return this.Ask5Count;
                case "Ask5Size":
                    return this.Ask5Size;
                case "Ask6":
                    return this.Ask6;
                case "Ask6Count":
                    return this.Ask6Count;
                case "Ask6Size":
                    return this.Ask6Size;
                case "Ask7":
                    return this.Ask7;
                case "Ask7Count":
                    return this.Ask7Count;
                case "Ask7Size":
                    return this.Ask7Size;
                case "Ask8":
                    return this.Ask8;
                case "Ask8Count":
                    return this.Ask8Count;
                case "Ask8Size":
                    return this.Ask8Size;
                case "Ask9":
                    return this.Ask9;
                case "Ask9Count":
                    return this.Ask9Count;
                case "Ask9Size":
                    return this.Ask9Size;
                case "Ask10":
                    return this.Ask10;
                case "Ask10Count":
                    return this.Ask10Count;
                case "Ask10Size":
                    return this.Ask10Size;
                // The Bid cases follow the Ask cases in the same order and return the same boxed
                // types.
                case "Bid1":
                    return this.Bid1;
                case "Bid1Count":
                    return this.Bid1Count;
                case "Bid1Size":
                    return this.Bid1Size;
                case "Bid1Time":
                    return this.Bid1Time;
                case "Bid1Trend":
                    return this.Bid1Trend;
                case "Bid2":
                    return this.Bid2;
                case "Bid2Count":
                    return this.Bid2Count;
                case "Bid2Size":
                    return this.Bid2Size;
                case "Bid3":
                    return this.Bid3;
                case "Bid3Count":
                    return this.Bid3Count;
                case "Bid3Size":
                    return this.Bid3Size;
                case "Bid4":
                    return this.Bid4;
                case "Bid4Count":
                    return this.Bid4Count;
                case "Bid4Size":
                    return this.Bid4Size;
                case "Bid5":
                    return this.Bid5;
                case "Bid5Count":
                    return this.Bid5Count;
                case "Bid5Size":
                    return this.Bid5Size;
                case "Bid6":
                    return this.Bid6;
                case "Bid6Count":
                    return this.Bid6Count;
                case "Bid6Size":
                    return this.Bid6Size;
                case "Bid7":
                    return this.Bid7;
                case "Bid7Count":
                    return this.Bid7Count;
                case "Bid7Size":
                    return this.Bid7Size;
                case "Bid8":
                    return this.Bid8;
                case "Bid8Count":
                    return this.Bid8Count;
                case "Bid8Size":
                    return this.Bid8Size;
                case "Bid9":
                    return this.Bid9;
                case "Bid9Count":
                    return this.Bid9Count;
                case "Bid9Size":
                    return this.Bid9Size;
                case "Bid10":
                    return this.Bid10;
                case "Bid10Count":
                    return this.Bid10Count;
                case "Bid10Size":
                    return this.Bid10Size;
                // From here on the keys are the record-level fields. String values come back as
                // the stored reference, which is null for a field that has never been assigned.
                case "ClientIdentity":
                    return this.ClientIdentity;
                case "Context":
                    return this.Context;
                case "CreateDate":
                    return this.CreateDate;
                case "EntityType":
                    return this.EntityType;
                case "LastUpdateDate":
                    return this.LastUpdateDate;
                case "LocalCode":
                    return this.LocalCode;
                case "LotSize":
                    return this.LotSize;
                case "PermissionId":
                    return this.PermissionId;
                case "QuoteDate":
                    return this.QuoteDate;
                case "QuoteLotSize":
                    return this.QuoteLotSize;
                case "ResetDate":
                    return this.ResetDate;
                case "State":
                    return this.State;
                case "Symbol":
                    return this.Symbol;
                case "UpdateId":
                    return this.UpdateId;
                // Unknown keys return null here, while SetValue ignores them without any effect. A
                // misspelled key therefore raises no error whether it is read or written.
                default:
                    return null;
            }
        }
        
        /// <summary>
        /// Writes a property by name: it converts the object to the property's type, then assigns
        /// through the setter, so the equality guard and PropertyChanged apply as they do for
        /// direct assignment. When Convert or a cast throws, the assignment never runs, so the
        /// property is left unchanged.
        /// </summary>
        public void SetValue(string key, object value)
        {
            // Both switches list the same 78 keys, so every key that GetValue reads is writable
            // here. A key matching no case leaves the switch with no assignment, no notification
            // and no exception.
            switch (key)
            {
                case "Ask1":
                    this.Ask1 = Convert.ToDouble(value);
                    break;
                case "Ask1Count":
                    // Convert.ToInt64 rounds a fractional input to the nearest integer, with ties
                    // going to the even one: 2.5 stores 2 and 3.5 stores 4. A string must be an
                    // integer literal, so "12.0" throws FormatException. A double outside the long
                    // range throws OverflowException.
                    this.Ask1Count = Convert.ToInt64(value);
                    break;
                case "Ask1Size":
                    this.Ask1Size = Convert.ToInt64(value);
                    break;
                case "Ask1Time":
                    // Unlike the numeric keys, the time is unboxed rather than converted, so the
                    // value must already be a boxed TimeSpan. A null value throws
                    // NullReferenceException, and a string holding a formatted time throws
                    // InvalidCastException.
                    this.Ask1Time = ((TimeSpan)(value));
                    break;
                case "Ask1Trend":
                    // This cast accepts null, which clears the trend, or a boxed DataTrend. It
                    // does not try to parse a trend from text or numbers.
                    this.Ask1Trend = ((System.Nullable<DataTrend>)(value));
                    break;
                case "Ask2":
                    this.Ask2 = Convert.ToDouble(value);
                    break;
                case "Ask2Count":
                    this.Ask2Count = Convert.ToInt64(value);
                    break;
                case "Ask2Size":
                    this.Ask2Size = Convert.ToInt64(value);
                    break;
                case "Ask3":
                    this.Ask3 = Convert.ToDouble(value);
                    break;
                case "Ask3Count":
                    this.Ask3Count = Convert.ToInt64(value);
                    break;
                case "Ask3Size":
                    this.Ask3Size = Convert.ToInt64(value);
                    break;
                case "Ask4":
                    this.Ask4 = Convert.ToDouble(value);
                    break;
                case "Ask4Count":
                    this.Ask4Count = Convert.ToInt64(value);
                    break;
                case "Ask4Size":
                    this.Ask4Size = Convert.ToInt64(value);
                    break;
                case "Ask5":
                    this.Ask5 = Convert.ToDouble(value);
                    break;
                case "Ask5Count":
                    this.Ask5Count = Convert.ToInt64(value);
                    break;
                case "Ask5Size":
                    this.Ask5Size = Convert.ToInt64(value);
                    break;
                case "Ask6":
                    this.Ask6 = Convert.ToDouble(value);
                    break;
                case "Ask6Count":
                    this.Ask6Count = Convert.ToInt64(value);
                    break;
                case "Ask6Size":
                    this.Ask6Size = Convert.ToInt64(value);
                    break;
                case "Ask7":
                    this.Ask7 = Convert.ToDouble(value);
                    break;
                case "Ask7Count":
                    this.Ask7Count = Convert.ToInt64(value);
                    break;
                case "Ask7Size":
                    this.Ask7Size = Convert.ToInt64(value);
                    break;
                case "Ask8":
                    this.Ask8 = Convert.ToDouble(value);
                    break;
                case "Ask8Count":
                    this.Ask8Count = Convert.ToInt64(value);
                    break;
                case "Ask8Size":
                    this.Ask8Size = Convert.ToInt64(value);
                    break;
                case "Ask9":
                    this.Ask9 = Convert.ToDouble(value);
                    break;
                case "Ask9Count":
                    this.Ask9Count = Convert.ToInt64(value);
                    break;
                case "Ask9Size":
                    this.Ask9Size = Convert.ToInt64(value);
                    break;
                case "Ask10":
                    this.Ask10 = Convert.ToDouble(value);
                    break;
                case "Ask10Count":
                    this.Ask10Count = Convert.ToInt64(value);
                    break;
                case "Ask10Size":
                    this.Ask10Size = Convert.ToInt64(value);
                    break;
                case "Bid1":
                    // The Bid keys use the same conversions as their Ask counterparts, so the
                    // rounding, culture and null rules above apply to them unchanged.
                    this.Bid1 = Convert.ToDouble(value);
                    break;
                case "Bid1Count":
                    this.Bid1Count = Convert.ToInt64(value);
                    break;
                case "Bid1Size":
                    this.Bid1Size = Convert.ToInt64(value);
                    break;
                case "Bid1Time":
                    // The same unboxing rule as Ask1Time applies: only a boxed TimeSpan succeeds.
                    this.Bid1Time = ((TimeSpan)(value));
                    break;
                case "Bid1Trend":
                    this.Bid1Trend = ((System.Nullable<DataTrend>)(value));
                    break;
                case "Bid2":
                    this.Bid2 = Convert.ToDouble(value);
                    break;
                case "Bid2Count":
                    this.Bid2Count = Convert.ToInt64(value);
                    break;
                case "Bid2Size":
                    this.Bid2Size = Convert.ToInt64(value);
                    break;
                case "Bid3":
                    this.Bid3 = Convert.ToDouble(value);
                    break;
                case "Bid3Count":
                    this.Bid3Count = Convert.ToInt64(value);
                    break;
                case "Bid3Size":
                    this.Bid3Size = Convert.ToInt64(value);
                    break;
                case "Bid4":
                    this.Bid4 = Convert.ToDouble(value);
                    break;
                case "Bid4Count":
                    this.Bid4Count = Convert.ToInt64(value);
                    break;
                case "Bid4Size":
                    this.Bid4Size = Convert.ToInt64(value);
                    break;
                case "Bid5":
                    this.Bid5 = Convert.ToDouble(value);
                    break;
                case "Bid5Count":
                    this.Bid5Count = Convert.ToInt64(value);
                    break;
                case "Bid5Size":
                    this.Bid5Size = Convert.ToInt64(value);
                    break;
                case "Bid6":
                    this.Bid6 = Convert.ToDouble(value);
                    break;
                case "Bid6Count":
                    this.Bid6Count = Convert.ToInt64(value);
                    break;
                case "Bid6Size":
                    this.Bid6Size = Convert.ToInt64(value);
                    break;
                case "Bid7":
                    this.Bid7 = Convert.ToDouble(value);
                    break;
                case "Bid7Count":
                    this.Bid7Count = Convert.ToInt64(value);
                    break;
                case "Bid7Size":
                    this.Bid7Size = Convert.ToInt64(value);
                    break;
                case "Bid8":
                    this.Bid8 = Convert.ToDouble(value);
                    break;
                case "Bid8Count":
                    this.Bid8Count = Convert.ToInt64(value);
                    break;
                case "Bid8Size":
                    this.Bid8Size = Convert.ToInt64(value);
                    break;
                case "Bid9":
                    this.Bid9 = Convert.ToDouble(value);
                    break;
                case "Bid9Count":
                    this.Bid9Count = Convert.ToInt64(value);
                    break;
                case "Bid9Size":
                    this.Bid9Size = Convert.ToInt64(value);
                    break;
                case "Bid10":
                    this.Bid10 = Convert.ToDouble(value);
                    break;
                case "Bid10Count":
                    this.Bid10Count = Convert.ToInt64(value);
                    break;
                case "Bid10Size":
                    this.Bid10Size = Convert.ToInt64(value);
                    break;
                case "ClientIdentity":
                    // Convert.ToString turns null into an empty string and any other object into
                    // its ToString text. Writes through this path never leave ClientIdentity null,
                    // and a number passed here is stored in its culture-dependent text form.
                    this.ClientIdentity = Convert.ToString(value);
                    break;
                case "Context":
                    this.Context = Convert.ToInt64(value);
                    break;
                case "CreateDate":
                    // A boxed DateTime passed here is stored as its current-culture ToString text,
                    // not in a fixed date format. What lands in CreateDate therefore depends on
                    // the machine's culture settings.
                    this.CreateDate = Convert.ToString(value);
                    break;
                case "EntityType":
                    this.EntityType = Convert.ToInt64(value);
                    break;
                case "LastUpdateDate":
                    this.LastUpdateDate = Convert.ToString(value);
                    break;
                case "LocalCode":
                    this.LocalCode = Convert.ToString(value);
                    break;
                case "LotSize":
                    // A lot size of 100 passed as a boxed int stores 100.0. A later write of 100.0
                    // then compares equal at the guard and raises no notification.
                    this.LotSize = Convert.ToDouble(value);
                    break;
                case "PermissionId":
                    this.PermissionId = Convert.ToInt64(value);
                    break;
                case "QuoteDate":
                    this.QuoteDate = Convert.ToString(value);
                    break;
                case "QuoteLotSize":
                    this.QuoteLotSize = Convert.ToDouble(value);
                    break;
                case "ResetDate":
                    this.ResetDate = Convert.ToString(value);
                    break;
                case "State":
                    this.State = Convert.ToInt64(value);
                    break;
                case "Symbol":
                    this.Symbol = Convert.ToString(value);
                    break;
                case "UpdateId":
                    // UpdateId uses the same long conversion as the counts, and nothing here
                    // rejects an id lower than the stored one.
                    this.UpdateId = Convert.ToInt64(value);
                    break;
            }
        }
    }
}
