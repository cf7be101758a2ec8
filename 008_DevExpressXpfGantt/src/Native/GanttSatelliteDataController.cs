/*
 * Builds the column set (property descriptors) of a satellite list from its item properties, plus
 * complex dotted-path columns and unbound columns taken from the mapping delegates. SetListSource
 * rebuilds Columns. When properties are not yet available for a non-null list, it remembers that,
 * and a later call with isFirstRow true retries. Unbound columns look up their mapping on every
 * read or write through the field-name delegate. They then read or write the mapped path through
 * the same column collection, reached lazily because it is built after them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DevExpress.Data;
using DevExpress.Data.Access;
using DevExpress.Mvvm.Native;

namespace DevExpress.Xpf.Gantt.Native {
    internal class GanttSatelliteDataController<TColumnBindingSource>
        where TColumnBindingSource : struct
    {
        public PropertyDescriptorWithCachedNameCollection Columns { get; private set; } = new PropertyDescriptorWithCachedNameCollection();

        /// <summary>
        /// True while the last non-null list produced no columns and waiting was requested; only
        /// then does an isFirstRow call go ahead.
        /// </summary>
        bool waitForFirstRow;

        readonly Func<IEnumerable<TColumnBindingSource>> AllIds;
        readonly Func<TColumnBindingSource, IMappingData> GetMappingDataById;
        readonly Func<string, TColumnBindingSource?> GetMappingByUnboundColumnFieldName;

        public GanttSatelliteDataController(Func<IEnumerable<TColumnBindingSource>> AllIds, Func<TColumnBindingSource, IMappingData> GetMappingDataById, Func<string, TColumnBindingSource?> GetMappingByUnboundColumnFieldName) {
            this.AllIds = AllIds;
            this.GetMappingDataById = GetMappingDataById;
            this.GetMappingByUnboundColumnFieldName = GetMappingByUnboundColumnFieldName;
        }
        public void SetListSource(IList value, bool waitForFirstRow, bool isFirstRow = false) {
            if(isFirstRow && !this.waitForFirstRow)
                return;

            var newList = value == null ? null : PopulateColumns(value, waitForFirstRow);
            // Keeps waiting only if waiting was requested, a list exists and no columns came back.
            // Columns itself is never left null.
            this.waitForFirstRow = waitForFirstRow && value != null && newList == null;
            Columns = newList ?? new PropertyDescriptorWithCachedNameCollection();
        }
        PropertyDescriptorWithCachedNameCollection PopulateColumns(IList list, bool waitForFirstItem) {
            return SimpleDataController.GetItemProperties(list, waitForFirstItem).Match(
                 properties => {
                     // WithReturnValue gives the lambda a Lazy of its own result, so unbound
                     // descriptors made inside can later look up sibling columns by path.
                     return LinqExtensions.WithReturnValue<PropertyDescriptorWithCachedNameCollection>(columnsLazy => {
                         var columns_mappingProvider = new PropertyDescriptorWithCachedNameCollection_ColumnMappingProvider(columnsLazy, this);
                         // Order is plain properties, then complex paths, then unbound columns;
                         // when properties are null, only the mapped columns are produced.
                         var rawProperties = (properties != null ? DataListDescriptor.GetFastProperties(properties).Cast<PropertyDescriptor>() : EmptyArray<PropertyDescriptor>.Instance)
                             .Concat(GetComplexColumns().Select(x => new ComplexPropertyDescriptorReflection(null, x)))
                             .Concat(GetUnboundColumns().Select(x => new UnboundPropertyDescriptor(columns_mappingProvider, x)));

                         return new PropertyDescriptorWithCachedNameCollection(rawProperties.Select(x => new PropertyDescriptorWithCachedName(x)));
                     });
                 },
                 null
             );
        }
        IEnumerable<string> GetComplexColumns() {
            // Only non-empty, non-dot paths that contain a dot become complex columns, for example
            // Owner.Name.
            return AllIds().Select(x => GetMappingDataById(x).Path).Where(x => !x.IsEmptyOrDot() && x.Contains('.'));
        }
        IEnumerable<UnboundColumnInfo> GetUnboundColumns() {
            foreach(var x in AllIds()) {
                var mappingData = GetMappingDataById(x);
                if(!mappingData.HasMapping)
                    continue;
                // Mappings that resolve as a path are skipped. The rest become unbound columns
                // named by the mapping's field name and typed by its column type.
                if(mappingData.AsPath() != null)
                    continue;
                yield return new UnboundColumnInfo(mappingData.UnboundColumnFieldName, mappingData.UnboundColumnType, true);
            }
        }

        sealed class PropertyDescriptorWithCachedNameCollection_ColumnMappingProvider {
            public readonly Lazy<PropertyDescriptorWithCachedNameCollection> Columns;
            public readonly GanttSatelliteDataController<TColumnBindingSource> MappingProvider;

            public PropertyDescriptorWithCachedNameCollection_ColumnMappingProvider(Lazy<PropertyDescriptorWithCachedNameCollection> columns, GanttSatelliteDataController<TColumnBindingSource> mappingProvider) {
                Columns = columns;
                MappingProvider = mappingProvider;
            }
        }
        /// <summary>
        /// Visibility, read-only state and type come from the UnboundColumnInfo. ComponentType is
        /// IList, and reset and serialisation are never offered.
        /// </summary>
        sealed class UnboundPropertyDescriptor : PropertyDescriptor {
            readonly PropertyDescriptorWithCachedNameCollection_ColumnMappingProvider columns_mappingProvider;
            readonly UnboundColumnInfo unboundInfo;

            GanttSatelliteDataController<TColumnBindingSource> MappingProvider => columns_mappingProvider.MappingProvider;

            public UnboundPropertyDescriptor(PropertyDescriptorWithCachedNameCollection_ColumnMappingProvider columns_mappingProvider, UnboundColumnInfo unboundInfo) : base(unboundInfo.Name, null) {
                this.unboundInfo = unboundInfo;
                this.columns_mappingProvider = columns_mappingProvider;
            }

            public override bool IsBrowsable => unboundInfo.Visible;
            public override bool IsReadOnly => unboundInfo.ReadOnly;
            public override string Category => string.Empty;
            public override Type PropertyType => unboundInfo.DataType;
            public override Type ComponentType => typeof(IList);

            public override void ResetValue(object component) { }
            public override bool CanResetValue(object component) { return false; }
            public override bool ShouldSerializeValue(object component) { return false; }
            public override object GetValue(object component) {
                // An unknown field name throws here, while SetValue just returns. With an empty or
                // dot path, the whole component goes to Convert. Otherwise the mapped column's
                // value goes to Convert, or null when that column is missing.
                var key = MappingProvider.GetMappingByUnboundColumnFieldName(Name);
                if(!key.HasValue)
                    throw new InvalidOperationException();
                var mappingData = MappingProvider.GetMappingDataById(key.Value);
                if(!mappingData.HasMapping)
                    return null;
                var value = mappingData.Path.IsEmptyOrDot() ? component : columns_mappingProvider.Columns.Value[mappingData.Path]?.PropertyDescriptor.GetValue(component);
                return mappingData.Convert(value);
            }
            public override void SetValue(object component, object value) {
                var key = MappingProvider.GetMappingByUnboundColumnFieldName(Name);
                if(!key.HasValue)
                    return;
                var mappingData = MappingProvider.GetMappingDataById(key.Value);
                if(!mappingData.HasMapping)
                    return;
                // An empty or dot path maps the whole item, which cannot be assigned, so the write
                // is dropped. A missing target column also drops it, after ConvertBack has already
                // run.
                if(mappingData.Path.IsEmptyOrDot())
                    return;
                var convertedValue = mappingData.ConvertBack(value);
                var property = columns_mappingProvider.Columns.Value[mappingData.Path];
                if(property == null)
                    return;
                property.PropertyDescriptor.SetValueFrom(component, convertedValue);
            }
        }
    }
}
