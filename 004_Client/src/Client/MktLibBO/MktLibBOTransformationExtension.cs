/*
 * Converts market-data payloads into the client's business objects. Single order-book,
 * market-maker and ten-level quote records become L2Data depth rows. Keyed update streams
 * (string-keyed, numeric FlexBuffer-keyed, or a column-style ExpandoObject) are applied to objects
 * field by field through one routing rule driven by the static name sets. Trend fields set both
 * the value and a companion "Trend" property, time and date-time fields go through the two
 * converters, Symbol unwraps a sequence to its first item, and anything else is copied unchanged.
 * Each update method returns whether at least one field was written.
 */
using Client.Global.Enums;
using Client.Global.Extensions;
using Client.Global.StaticStores;
using Client.MktLibBO.BusinessObjects;
using NLog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Globalization;
using System.Linq;

namespace Client.MktLibBO
{
    /// <summary>
    /// Stateless apart from the read-only name sets, so every method depends only on its arguments
    /// and the target object.
    /// </summary>
    public static class MktLibBOTransformationExtension
    {
        private static readonly ILogger _logger = LogManager.GetLogger("ClientMktLibBOLogger");
        /// <summary>
        /// Fields whose updates arrive as a value paired with a trend code; the code is stored in a
        /// property named after the field plus "Trend", e.g. Bid and BidTrend.
        /// </summary>
        private static HashSet<string> ValueWithTrendName = new HashSet<string>() { "Ask", "Bid", "Last", "Change", "PercentChange", "Ask1", "Bid1", "PrePostMarketTrade", "Price" };
        /// <summary>
        /// Fields converted to TimeSpan before being set; the trend check runs first, so a name
        /// must not rely on being in both sets.
        /// </summary>
        private static HashSet<string> TimeValueName = new HashSet<string>() { "TradeTime", "AskTime", "BidTime", "Ask1Time", "Bid1Time", "OrderTime", "PrePostMarketTradeTime", "Time" };
        /// <summary>
        /// Fields converted to DateTime before being set.
        /// </summary>
        private static HashSet<string> DateTimeValueName = new HashSet<string>() { "DateTime" };

        /// <summary>
        /// Accepts a long or a string; any other type, including null or a boxed int, yields
        /// TimeSpan.Zero rather than throwing.
        /// </summary>
        public static TimeSpan ConvertMktTimeToTimeSpan(object mktTime)
        {
            if (mktTime is long lTime)
            {
                // The long is divided by 100 and used as 100 ns ticks, so its unit is nanoseconds;
                // 1_000_000_000 becomes 10_000_000 ticks, one second, and integer division drops
                // sub-tick digits.
                return TimeSpan.FromTicks(lTime / 100);
            }
            else if (mktTime is string strTime)
            {
                strTime.ThrowArgIfNull(nameof(strTime));
                // "hh:mm:ss." is 9 characters plus up to 7 fraction digits, so anything past 16
                // characters would break ParseExact and is cut off.
                if (strTime.Length > 16)
                {
                    strTime = strTime.Remove(16);
                }
                else if (strTime.Length < 9)
                {
                    // A bare "09:30:00" gets a trailing dot so it matches the format; FFFFFFF
                    // allows zero fraction digits, giving 9:30:00.
                    strTime += ".";
                }

                // Malformed text throws FormatException here; callers in the string-keyed path do
                // not catch it.
                return TimeSpan.ParseExact(strTime, @"hh\:mm\:ss\.FFFFFFF", CultureInfo.InvariantCulture);
            }
            return TimeSpan.Zero;
        }

        /// <summary>
        /// Same input rules as ConvertMktTimeToTimeSpan, but an unmatched type yields
        /// DateTime.MinValue.
        /// </summary>
        public static DateTime ConvertMktTimeToDateTime(object mktTime)
        {
            if (mktTime is long lTime)
            {
                return new DateTime(lTime / 100);
            }
            else if (mktTime is string strTime)
            {
                strTime.ThrowArgIfNull(nameof(strTime));
                // Requires the full "2024-01-02 09:30:00.5" shape with no truncation;
                // RoundtripKind leaves the Kind unspecified since the text carries no offset.
                return DateTime.ParseExact(strTime, "yyyy-MM-dd HH:mm:ss.FFFFFFF", CultureInfo.GetCultureInfo("en-US"), DateTimeStyles.RoundtripKind);
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// Maps one order-book entry to a book row keyed by its order id; a null participant is
        /// shown as "NDSQ", and any side other than "B" is treated as ask.
        /// </summary>
        public static L2Data ToL2Data(this OrderBookData orderBookData)
        {
            return new L2Data
            {
                Price = orderBookData.OrderPrice,
                MapKey = orderBookData.OrderId,
                Maker = orderBookData.Participant ?? "NDSQ",
                MakerDescription = orderBookData.Participant ?? "NDSQ",
                BidOrAsk = orderBookData.OrderBuySell == "B" ? 'B' : 'A',
                Rank = 0,
                Size = orderBookData.OrderSize,
                Time = orderBookData.OrderTime,
                IsBook = true,
            };
        }

        /// <summary>
        /// Yields exactly two rows, ask first then bid; the "A:" and "B:" prefixes keep one maker's
        /// two sides from colliding on MapKey.
        /// </summary>
        public static IEnumerable<L2Data> ToL2Data(this MarketMakerQuoteData marketMakerQuoteData)
        {
            List<L2Data> retVal = new List<L2Data>();
            retVal.Add(new L2Data
            {
                Price = marketMakerQuoteData.Ask,
                MapKey = "A:" + marketMakerQuoteData.MarketMakerId,
                Maker = marketMakerQuoteData.MarketMakerId,
                MakerDescription = marketMakerQuoteData.MarketMakerId,
                BidOrAsk = 'A',
                Rank = 0,
                Size = marketMakerQuoteData.AskSize,
                Time = marketMakerQuoteData.AskTime,
                IsBook = false,
            });

            retVal.Add(new L2Data
            {
                Price = marketMakerQuoteData.Bid,
                MapKey = "B:" + marketMakerQuoteData.MarketMakerId,
                Maker = marketMakerQuoteData.MarketMakerId,
                MakerDescription = marketMakerQuoteData.MarketMakerId,
                BidOrAsk = 'B',
                Rank = 0,
                Size = marketMakerQuoteData.BidSize,
                Time = marketMakerQuoteData.BidTime,
                IsBook = false,
            });

            return retVal;
        }

        /// <summary>
        /// Flattens up to ten ask and ten bid levels into rows whose Rank is the zero-based level.
        /// </summary>
        public static IEnumerable<L2Data> ToL2Data(this BBO10QuoteData bBO10QuoteData)
        {
            // Exchange codes found after the symbol separator are shown by name; unlisted codes
            // are shown as the raw code.
            Dictionary<string, string> ExchangeMapping = new Dictionary<string, string>()
            {
                {"EA","ARCA" },
                {"EI","NSDQ" },
                {"OB","NYSE" },
            };

            List<L2Data> retVal = new List<L2Data>();
            string[] splitRetVal = bBO10QuoteData.Symbol?.Split(new char[] { '.', '-' });
            // "AAPL.EA" splits to ["AAPL","EA"], giving prefix "EA" and maker "ARCA"; a null
            // symbol or one without '.' or '-' gives an empty prefix.
            string exPrefix = splitRetVal != null && splitRetVal.Length >= 2 ? splitRetVal[1] : "";
            PropertyDescriptorCollection propertyDescriptorList = PropertyDescriptorStore.GetPropertyDescriptorCollection(bBO10QuoteData);
            // Properties Ask1..Ask10 and Bid1..Bid10 are read by name, level i from Ask{i + 1}. A missing property or a zero
            // price skips that level, and a missing size or time defaults to 0 or zero.
            for (int i = 0; i < 10; i++)
            {
                // The cast requires the property to be typed double or double?; a property holding
                // another numeric type would throw InvalidCastException.
                var askPrice = (double?)propertyDescriptorList.Find($"Ask{i + 1}", false)?.GetValue(bBO10QuoteData) ?? 0;
                if (askPrice != 0)
                {
                    // MapKey "A0:EA" marks level 0 (property Ask1) for that exchange, so updates
                    // of the same level replace the same row.
                    retVal.Add(new L2Data
                    {
                        Price = askPrice,
                        MapKey = $"A{i}:{exPrefix}",
                        Maker = ExchangeMapping.ContainsKey(exPrefix) ? ExchangeMapping[exPrefix] : exPrefix,
                        MakerDescription = ExchangeMapping.ContainsKey(exPrefix) ? ExchangeMapping[exPrefix] : exPrefix,
                        BidOrAsk = 'A',
                        Rank = i,
                        Size = (long?)propertyDescriptorList.Find($"Ask{i + 1}Size", false)?.GetValue(bBO10QuoteData) ?? 0,
                        Time = (TimeSpan?)propertyDescriptorList.Find($"Ask{i + 1}Time", false)?.GetValue(bBO10QuoteData) ?? TimeSpan.Zero,
                        IsBook = false,
                    });
                }

                var bidPrice = (double?)propertyDescriptorList.Find($"Bid{i + 1}", false)?.GetValue(bBO10QuoteData) ?? 0;
                if (bidPrice != 0)
                {
                    retVal.Add(new L2Data
                    {
                        Price = bidPrice,
                        MapKey = $"B{i}:{exPrefix}",
                        Maker = ExchangeMapping.ContainsKey(exPrefix) ? ExchangeMapping[exPrefix] : exPrefix,
                        MakerDescription = ExchangeMapping.ContainsKey(exPrefix) ? ExchangeMapping[exPrefix] : exPrefix,
                        BidOrAsk = 'B',
                        Rank = i,
                        Size = (long?)propertyDescriptorList.Find($"Bid{i + 1}Size", false)?.GetValue(bBO10QuoteData) ?? 0,
                        Time = (TimeSpan?)propertyDescriptorList.Find($"Bid{i + 1}Time", false)?.GetValue(bBO10QuoteData) ?? TimeSpan.Zero,
                        IsBook = false,
                    });
                }
            }

            return retVal;
        }

        /// <summary>
        /// Applies string-keyed updates in order, so a repeated key leaves its last value. Null
        /// input returns false, and a SetValue failure propagates and stops the loop.
        /// </summary>
        public static bool UpdateMarketDataWith(this IGetSetValue baseObject, IEnumerable<KeyValuePair<string, object>> updates)
        {
            if (updates == null)
                return false;

            bool updated = false;
            foreach (var kv in updates)
            {
                if (ValueWithTrendName.Contains(kv.Key))
                {
                    // Trend fields arrive as a two-item list [value, trend] whose trend is a boxed
                    // long; a non-list value falls through to the plain copy below.
                    if (kv.Value is List<object> list)
                    {
                        baseObject.SetValue(kv.Key, list[0]);
                        baseObject.SetValue(kv.Key + "Trend", (DataTrend)(int)(long)list[1]);
                        updated = true;
                        continue;
                    }
                }

                if (TimeValueName.Contains(kv.Key))
                {
                    baseObject.SetValue(kv.Key, ConvertMktTimeToTimeSpan(kv.Value));
                    updated = true;
                }
                else if (DateTimeValueName.Contains(kv.Key))
                {
                    baseObject.SetValue(kv.Key, ConvertMktTimeToDateTime(kv.Value));
                    updated = true;
                }
                else if (kv.Key == "Symbol")
                {
                    // A plain string is IEnumerable<char>, not IEnumerable<object>, so it is set
                    // as is; only an object sequence is reduced to its first item.
                    if (kv.Value is IEnumerable<object> arr)
                    {
                        baseObject.SetValue(kv.Key, arr.First());
                    }
                    else
                    {
                        baseObject.SetValue(kv.Key, kv.Value);
                    }
                    updated = true;
                }
                else
                {
                    baseObject.SetValue(kv.Key, kv.Value);
                    updated = true;
                }
            }

            return updated;
        }

        /// <summary>
        /// Same routing as the string-keyed overload, but keys are numeric FlexBufferProtocolField
        /// values turned into field names.
        /// </summary>
        public static bool UpdateMarketDataWith(this IGetSetValue baseObject, IEnumerable<KeyValuePair<uint, object>> updates)
        {
            if (updates == null)
                return false;

            bool updated = false;
            using (var enumerator = updates.GetEnumerator())
            {
                // The enumerator is driven by hand because a trend field consumes two consecutive
                // entries.
                while (enumerator.MoveNext())
                {
                    try
                    {
                        var (flexBufferKey, flexBufferValue) = enumerator.Current;
                        var fieldName = ((FlexBufferProtocolField)flexBufferKey).FastEnumToString();

                        if (ValueWithTrendName.Contains(fieldName))
                        {
                            // The entry after a trend field carries its trend code;
                            // Convert.ToInt32 accepts any boxed numeric type.
                            baseObject.SetValue(fieldName, flexBufferValue);
                            enumerator.MoveNext();
                            flexBufferValue = enumerator.Current.Value;
                            baseObject.SetValue(fieldName + "Trend", (DataTrend)Convert.ToInt32(flexBufferValue));
                            updated = true;
                        }
                        else if (TimeValueName.Contains(fieldName))
                        {
                            baseObject.SetValue(fieldName, ConvertMktTimeToTimeSpan(flexBufferValue));
                            updated = true;
                        }
                        else if (DateTimeValueName.Contains(fieldName))
                        {
                            baseObject.SetValue(fieldName, ConvertMktTimeToDateTime(flexBufferValue));
                            updated = true;
                        }
                        else if (fieldName == "Symbol")
                        {
                            if (flexBufferValue is IEnumerable<object> arr)
                            {
                                baseObject.SetValue(fieldName, arr.First());
                            }
                            else
                            {
                                baseObject.SetValue(fieldName, flexBufferValue);
                            }
                            updated = true;
                        }
                        else
                        {
                            baseObject.SetValue(fieldName, flexBufferValue);
                            updated = true;
                        }
                    }
                    catch (Exception) { }
                }
            }

            return updated;
        }

        /// <summary>
        /// Builds count new T objects and appends them to objectArr without clearing it. A
        /// list-valued property supplies element [index] to object index, and a scalar is copied to
        /// every object.
        /// </summary>
        public static bool UpdateMarketDataWith<T>(this List<T> objectArr, ExpandoObject updates, int count) where T : new()
        {
            bool updated = false;
            var baseObjectPropertyCollection = PropertyDescriptorStore.GetPropertyDescriptorCollection(typeof(T));
            for (int index = 0; index < count; ++index)
            {
                T baseObject = new();
                foreach (PropertyDescriptor pd in baseObjectPropertyCollection)
                {
                    if (updates.ExistsValue(pd.Name))
                    {
                        object objValues = updates.GetValueOrDefault(pd.Name);
                        if (objValues is List<object> arr)
                        {
                            // For count 2 and Price = [[1.5, 1], [1.6, 2]], object 0 receives the
                            // inner list [1.5, 1], which the trend branch then splits.
                            objValues = arr[index];
                        }

                        if (ValueWithTrendName.Contains(pd.Name))
                        {
                            if (objValues is List<object> list)
                            {
                                pd.SetValue(baseObject, list[0]);
                                // The Trend companion is set only if T declares it; otherwise Find
                                // returns null and only the value is kept.
                                baseObjectPropertyCollection.Find(pd.Name + "Trend", false)?.SetValue(baseObject, (DataTrend)(int)(long)list[1]);
                                updated = true;
                                continue;
                            }
                        }

                        if (TimeValueName.Contains(pd.Name))
                        {
                            pd.SetValue(baseObject, ConvertMktTimeToTimeSpan(objValues));
                            updated = true;
                        }
                        else if (DateTimeValueName.Contains(pd.Name))
                        {
                            pd.SetValue(baseObject, ConvertMktTimeToDateTime(objValues));
                            updated = true;
                        }
                        else if (pd.Name == "Symbol")
                        {
                            if (objValues is IEnumerable<object> symbolValues)
                            {
                                pd.SetValue(baseObject, symbolValues.First());
                            }
                            else
                            {
                                pd.SetValue(baseObject, objValues);
                            }
                            updated = true;
                        }
                        else
                        {
                            pd.SetValue(baseObject, objValues);
                            updated = true;
                        }
                    }
                }
                // Every index adds an object, even when no property of T was found in updates, so
                // objectArr always grows by count.
                objectArr.Add(baseObject);
            }
            return updated;
        }
    }
}
