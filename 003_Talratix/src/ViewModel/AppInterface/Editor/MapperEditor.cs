/*
 * Models the mapper list editor's contents as a tree that is flattened into one list. Top
 * sections, either the app-variable section or one section per device link, contain rows; device
 * sections hold service subsections, which in turn hold row-group items wrapping RowGroupVM.
 * TotalCount counts a header plus all its descendants, and this drives the GlobalIndex arithmetic
 * that places new entries. Each section keeps row groups unique by target name. When a row group
 * raises RowsEmpty, its section unsubscribes and asks the shared IMapperListEditor to remove that
 * item.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Talratix.Model;
using Talratix.ViewModel;
using Nito.AsyncEx;
using Nito.AsyncEx.Synchronous;

namespace Talratix.ViewModel.AppInterface.Editor
{
    abstract class MapperBaseItem: BaseObservable
    {
        /// <summary>
        /// Flat position in the editor list. EnsureService assigns it for new services; otherwise
        /// callers must set it.
        /// </summary>
        public int GlobalIndex;
        public MapperBaseItem Parent { get; }
        public abstract bool IsHeader { get; }
        public abstract string Title { get; }
        public abstract int TotalCount { get; }
        public abstract void Detach();
        /// <summary>
        /// The shared editor that sections call back into when a row group must be removed.
        /// </summary>
        protected IMapperListEditor editor;

        public MapperBaseItem(MapperBaseItem parent, IMapperListEditor editor)
        {
            this.Parent = parent;
            this.editor = editor;
        }
    }

    abstract class MapperSectionHeaderItem : MapperBaseItem
    {
        public bool IsTopSection => Parent == null;
        public bool IsSubsection { get; }
        public List<MapperBaseItem> Items { get; private set; } = new List<MapperBaseItem>();
        public override bool IsHeader => true;
        /// <summary>
        /// Counts the header itself plus all nested items. For example, a device header holding one
        /// service with 3 row groups gives 1 + (1 + 3) = 5.
        /// </summary>
        public override int TotalCount
        {
            get
            {
                int sum = 1;
                foreach (MapperBaseItem item in Items)
                    sum += item.TotalCount;
                return sum;
            }
        }
        public bool IsExpanded
        {
            get => isExpanded;
            set
            {
                isExpanded = value;
                OnPropertyChanged(nameof(IsExpanded));
            }
        }
        private bool isExpanded = true;

        public MapperSectionHeaderItem(bool isSubsection, MapperBaseItem parent, IMapperListEditor ed) : base(parent, ed)
        {
            IsSubsection = isSubsection;
        }
        /// <summary>
        /// Only removes the item from this list; it does not detach the item or renumber
        /// GlobalIndex.
        /// </summary>
        public void RemoveItem(MapperBaseItem item)
        {
            Items.Remove(item);
        }
    }

    class MapperAppVarSection : MapperSectionHeaderItem
    {
        /// <summary>
        /// Localised once, when the type is first used.
        /// </summary>
        static readonly string AppVarSectionDisplayName = I18N.String(I18N.MprEdtrDAppVariablesDisplayName);
        public override string Title => AppVarSectionDisplayName;


        /// <summary>
        /// Ignores GlobalIndex, so it is the slot after the last child only when this section sits
        /// at index 0. For example, 3 items give 4.
        /// </summary>
        public int NextIndex => 1 + Items.Count;

        public MapperAppVarSection(IMapperListEditor ed) : base(false, parent: null, ed: ed)
        {
        }
        public override void Detach()
        {
        }

        /// <summary>
        /// Returns null when a row group for the same target name already exists, so callers must
        /// check the result. A new group is watched for RowsEmpty.
        /// </summary>
        public MapperRowGroupItem Add(MapperRule rule, MapperDef mapperDef)
        {
            var target = rule.Action.Target;
            if (FindItem(target.Name) == -1)
            {
                RowGroupVM rowgroup = new RowGroupVM(rule, mapperDef);
                rowgroup.RowsEmpty += RowGroupOnEmpty;
                MapperRowGroupItem sec = new MapperRowGroupItem(rowgroup, this, editor);
                Items.Add(sec);
                return sec;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Unsubscribes only after the group is found, then lets the editor remove the item.
        /// </summary>
        private void RowGroupOnEmpty(RowGroupVM sender)
        {
            var target = sender.Target;
            int index = FindItem(target.Name);
            if (index == -1)
            {
                DebugAlert.Fail($"RowGroup {target.Name} doesn't exist under service AppVar section");
                return;
            }

            sender.RowsEmpty -= RowGroupOnEmpty;
            editor.Remove(Items[index]);
        }

        /// <summary>
        /// Linear search that returns the first match. It casts every child, so this section must
        /// hold only row-group items.
        /// </summary>
        private int FindItem(string name)
        {
            for (int i = 0; i < Items.Count; i++)
            {
                MapperRowGroupItem rowGroupEntry = (MapperRowGroupItem) Items[i];
                if (rowGroupEntry.Name == name)
                    return i;
            }

            return -1;
        }
    }

    class MapperDeviceSection : MapperSectionHeaderItem
    {
        public string DeviceLinkName { get; private set; }

        public override string Title => DeviceLinkName;


        /// <summary>
        /// The first service is added immediately, so Items is never empty when EnsureService reads
        /// the last entry.
        /// </summary>
        public MapperDeviceSection(string deviceLinkName, string serviceName, IMapperListEditor ed) : base(false, parent: null, ed: ed)
        {
            DeviceLinkName = deviceLinkName;
            AddService(serviceName);
        }
        public override void Detach()
        {
        }

        /// <summary>
        /// A new service goes right after the last existing item: if the last service has
        /// GlobalIndex 4 and TotalCount 3, the new one gets 7. Returns null if the service already
        /// exists.
        /// </summary>
        public MapperServiceSection EnsureService(string name)
        {
            if (FindItem(name) == -1)
            {
                var last = Items[Items.Count - 1];
                int newIndex = last.GlobalIndex + last.TotalCount;
                MapperServiceSection section = new MapperServiceSection(name, this, editor);
                section.GlobalIndex = newIndex;
                Items.Add(section);
                return section;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// For a known service, returns the slot after its last row; otherwise returns the slot
        /// right after the device header.
        /// </summary>
        public int NextIndex(string serviceName)
        {
            int index = FindItem(serviceName);
            if (index != -1)
            {
                var item = Items[index];
                return item.GlobalIndex + item.TotalCount;
            }
            else
            {
                return GlobalIndex + 1;
            }
        }

        /// <summary>
        /// The service must already exist; if FindItem returns -1, Items[-1] throws
        /// ArgumentOutOfRangeException, so EnsureService has to come first.
        /// </summary>
        public MapperRowGroupItem Add(MapperRule rule, MapperDef mapperDef)
        {
            int index = FindItem(rule.Action.Target.ServiceName);
            return ((MapperServiceSection) Items[index]).Add(rule, mapperDef);
        }

        /// <summary>
        /// No duplicate check, and GlobalIndex stays at its default of 0.
        /// </summary>
        public void AddService(string serviceName)
        {
            MapperServiceSection section = new MapperServiceSection(serviceName, this, editor);
            Items.Add(section);
        }

        private int FindItem(string name)
        {
            for (int i = 0; i < Items.Count; i++)
            {
                MapperServiceSection serviceEntry = (MapperServiceSection) Items[i];
                if (serviceEntry.ServiceName == name)
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Exact, case-sensitive comparison.
        /// </summary>
        public bool DeviceSectionMatches(string targetDeviceLinkName)
        {
            return DeviceLinkName == targetDeviceLinkName;
        }
    }

    class MapperServiceSection : MapperSectionHeaderItem
    {
        public override string Title => ServiceName;
        public string ServiceName { get; }

        /// <summary>
        /// Service sections are always subsections under a device header.
        /// </summary>
        public MapperServiceSection(string name, MapperBaseItem parent, IMapperListEditor ed) : base(true, parent, ed)
        {
            ServiceName = name;
        }
        public override void Detach()
        {
        }
        /// <summary>
        /// Returns null for a duplicate target name, as in the app-variable section.
        /// </summary>
        public MapperRowGroupItem Add(MapperRule rule, MapperDef mapperDef)
        {
            if (FindItem(rule.Action.Target.Name) == -1)
            {
                RowGroupVM rowgroup = new RowGroupVM(rule, mapperDef);
                rowgroup.RowsEmpty += RowGroupOnEmpty;
                MapperRowGroupItem sec = new MapperRowGroupItem(rowgroup, this, editor);
                Items.Add(sec);
                return sec;
            }
            else
            {
                return null;
            }
        }

        private void RowGroupOnEmpty(RowGroupVM sender)
        {
            // Unsubscribes before the lookup, so the handler is dropped even when the group is not
            // found.
            sender.RowsEmpty -= RowGroupOnEmpty;
            var target = sender.Target;
            int index = FindItem(target.Name);
            if (index == -1)
            {
                DebugAlert.Fail($"RowGroup {target.Name} doesn't exist under service {ServiceName}");
                return;
            }

            editor.Remove(Items[index]);
        }

        private int FindItem(string name)
        {
            for (int i = 0; i < Items.Count; i++)
            {
                MapperRowGroupItem rowGroupEntry = (MapperRowGroupItem) Items[i];
                if (rowGroupEntry.Name == name)
                    return i;
            }

            return -1;
        }
    }

    class MapperRowGroupItem : MapperBaseItem
    {
        public RowGroupVM RowGroup { get; }
        public override bool IsHeader => false;
        public override string Title => String.Empty;
        /// <summary>
        /// Each row group takes exactly one slot in the flattened list.
        /// </summary>
        public override int TotalCount => 1;
        public string Name => RowGroup.Target.Name;


        public MapperRowGroupItem(RowGroupVM rg, MapperBaseItem parent, IMapperListEditor ed) : base(parent, ed)
        {
            RowGroup = rg;
        }

        /// <summary>
        /// Only row-group items release anything here; every header's Detach is empty.
        /// </summary>
        public override void Detach()
        {
            RowGroup.Detach();
        }
    }
}
