/*
 * Keeps an editable mapper definition in step with a flat list of section headers and rows for a
 * list view. Refresh rebuilds everything: it detaches the old items, groups the definition's rules
 * into one app-variable section and one section per device link (each holding service
 * subsections), and flattens that tree into Items in display order. Rules added to Mappings
 * afterwards are slotted into both the tree and the flat list, and Remove takes items out of both.
 * Each item's GlobalIndex must equal its position in Items, because insertion and removal rely on
 * it, and ReindexGlobal restores this after each change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Talratix.Model;

namespace Talratix.ViewModel.AppInterface.Editor
{
    /// <summary>
    /// This class is used for a page to edit a custom mapper
    /// </summary>
    class MapperEditorVM : ConnectedViewModel, IMapperListEditor
    {
        public const string InterfaceIdentifierKey = "interfaceIdentifier";

        /// <summary>
        /// JSON text of the definition as it was when loaded or last saved; HasChanges compares
        /// against this baseline.
        /// </summary>
        private string originalMapperDef;
        private MapperDef EditableMapperDef;

        private MapperAppVarSection appSection;
        /// <summary>
        /// Device sections keyed by the rule target's DeviceLinkName; the order PopulateItems
        /// enumerates this dictionary is the order device sections appear in Items.
        /// </summary>
        private Dictionary<string, MapperDeviceSection> deviceSections;

        /// <summary>
        /// Serializes the whole definition on each read, so an edit that is later reversed until
        /// the JSON matches again reports no changes.
        /// </summary>
        public bool HasChanges => EditableMapperDef.ToJson().ToString() != originalMapperDef;
        public ObservableCollection<MapperBaseItem> Items { get; private set; } = new ObservableCollection<MapperBaseItem>();
        public MapperEditorVM(MapperDef def)
        {
            // With a null definition nothing is built: EditableMapperDef and the section fields
            // stay unset.
            if (def == null) { return; }

            EditableMapperDef = def;
            originalMapperDef = def.ToJson().ToString();

            Refresh();
        }
        
        public void Refresh()
        {
            // Every item from the previous build gets Detach called before PopulateItems clears
            // the list and replaces it.
            DetachItems();
            ConstructSections();
            PopulateItems();

            // Removing before adding keeps exactly one subscription however often Refresh runs;
            // otherwise each added rule would be handled once per earlier Refresh.
            EditableMapperDef.Mappings.CollectionChanged -= MappingsOnCollectionChanged;
            EditableMapperDef.Mappings.CollectionChanged += MappingsOnCollectionChanged;
        }

        private void MappingsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Remove, Replace, Move and Reset change nothing here; the tree and Items keep their
            // shape until Remove or Refresh updates them.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (var item in e.NewItems)
                    {
                        // Each added rule is placed on its own, so the bound list receives inserts
                        // instead of a full rebuild.
                        HandleNewRow( (MapperRule) item );
                    }                    
                    break;
                case NotifyCollectionChangedAction.Remove:
                    break;
                case NotifyCollectionChangedAction.Replace:
                    break;
                case NotifyCollectionChangedAction.Move:
                    break;
                case NotifyCollectionChangedAction.Reset:
                    break;
                default:
                    // Any action outside the five defined values throws.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Detaches every item currently in the list
        /// </summary>
        private void DetachItems()
        {
            foreach (var item in Items)
            {
                item.Detach();
            }
        }

        /// <summary>
        /// Goes through the definition and sets up the tree of different items
        /// </summary>
        private void ConstructSections()
        {
            // Both section holders are reset, so the tree is always built from scratch from the
            // current Mappings.
            appSection = null;
            deviceSections = new Dictionary<string, MapperDeviceSection>();

            foreach (MapperRule map in EditableMapperDef.Mappings)
            {
                ActionTarget target = map.Action.Target;
                // All app-variable rules share one section, created only when the first such rule
                // is met; with none, appSection stays null and no app header is listed.
                if (target.TargetType == ActionTarget.Type.AppVar)
                {
                    if (appSection == null)
                    {
                        appSection = new MapperAppVarSection(this);
                    }

                    appSection.Add(map, EditableMapperDef);
                }
                else
                {
                    MapperDeviceSection devSection = null;
                    // The first rule for a device link creates its section with that rule's
                    // service, and later rules reuse it; EnsureService then makes sure this rule's
                    // service has a subsection before the rule is added.
                    if (!deviceSections.TryGetValue(target.DeviceLinkName, out devSection))
                    {
                        devSection = new MapperDeviceSection(target.DeviceLinkName, target.ServiceName, this);
                        deviceSections.Add(target.DeviceLinkName, devSection);
                    }

                    devSection.EnsureService(target.ServiceName);
                    devSection.Add(map, EditableMapperDef);
                }
            }
        }

        /// <summary>
        /// Take the deep tree structure and flatten it to a single level to populate the android list with
        /// </summary>
        private void PopulateItems()
        {
            Items.Clear();

            // The app section comes first, with its rows directly under it (two levels).
            if (appSection != null)
            {
                Items.Add(appSection);
                foreach (var item in appSection.Items)
                {
                    Items.Add(item);
                }
            }

            // Device sections have three levels: device header, each service header, then that
            // service's rows; e.g. device A with service S holding rows r1 and r2 lists A, S, r1,
            // r2.
            foreach (var kvp in deviceSections)
            {
                Items.Add(kvp.Value);

                foreach (MapperSectionHeaderItem item in kvp.Value.Items)
                {
                    Items.Add(item);

                    foreach (var rowItem in item.Items)
                    {
                        Items.Add(rowItem);
                    }
                }
            }

            // Positions have only just been decided, so each GlobalIndex is assigned from the
            // final order.
            ReindexGlobal();
        }

        /// <summary>
        /// A UI change happened so we need to add the new row def to the tree and UI
        /// This will add the row definition in the tree structure and modify the flat tree
        /// in a way that's safe for binding.
        /// </summary>
        /// <param name="rowDef"></param>
        private void HandleNewRow(MapperRule rowDef)
        {
            ActionTarget target = rowDef.Action.Target;
            if (target.TargetType == ActionTarget.Type.AppVar)
            {
                // The app section is always the first entry in Items, so a newly created one goes
                // in at index 0.
                if (appSection == null)
                {
                    appSection = new MapperAppVarSection(this);
                    Items.Insert( 0 ,appSection );
                }

                // NextIndex is read before Add, giving the flat position the new row will take;
                // when Add returns null no new list row exists and nothing is inserted.
                int index = appSection.NextIndex;
                MapperRowGroupItem row = appSection.Add(rowDef, EditableMapperDef);                
                if (row != null)
                {
                    Items.Insert(index, row);
                }

                // Every entry after the insert has shifted, so indexes are recomputed.
                ReindexGlobal();
            }
            else
            {
                MapperDeviceSection devSection = null;
                if (!deviceSections.TryGetValue(target.DeviceLinkName, out devSection))
                {
                    devSection = new MapperDeviceSection(target.DeviceLinkName, target.ServiceName, this);
                    deviceSections.Add(target.DeviceLinkName, devSection);

                    //The device and service will be empty anyway so we don't need to worry
                    //about needing to insert those as there will be no row anyway
                    int startIndex = Items.Count;
                    // Both entries are appended at the end, so Items.Count gives their positions
                    // directly: with 7 items, the device header gets 7 and its first service
                    // header 8.
                    devSection.GlobalIndex = startIndex;
                    devSection.Items[0].GlobalIndex = startIndex + 1;
                    Items.Add(devSection);
                    Items.Add(devSection.Items[0]);
                }

                // A non-null return is a service subsection that must also go into the flat list,
                // at its own GlobalIndex.
                var serviceSection = devSection.EnsureService( target.ServiceName);
                if (serviceSection != null)
                {
                    Items.Insert(serviceSection.GlobalIndex, serviceSection);
                }
                
                // Read before Add, so it is the position the row will take within this service's
                // block.
                var index = devSection.NextIndex(target.ServiceName);
                var row = devSection.Add(rowDef, EditableMapperDef);
                if (row != null)
                {
                    row.GlobalIndex = index;
                    Items.Insert(index , row );
                }

                // When nothing was inserted, only the appended device and service headers changed,
                // and their indexes were already set above, so no reindex is needed.
                if (serviceSection != null || row != null)
                {
                    ReindexGlobal();
                }
            }
        }

        /// <summary>
        /// Removing the last child of a header removes the header instead, up to two levels:
        /// deleting the only row of a device's only service removes the whole device section. The
        /// chosen item's GlobalIndex locates it in Items, so indexes must be current on entry.
        /// </summary>
        public void Remove(MapperBaseItem item)
        {
            MapperBaseItem toRemove = item;

            //Remove the top section if there isn't any different types for it
            if(toRemove.Parent != null)
            {
                var parent = (MapperSectionHeaderItem) toRemove.Parent;                    
                if (parent.Items.Count ==1)
                {
                    toRemove = parent;
                    if (parent.Parent != null)
                    {
                        var grandparent = (MapperSectionHeaderItem) parent.Parent;
                        if (grandparent.Items.Count == 1)
                        {
                            toRemove = grandparent;
                        }
                    }
                }
            }

            //If its a header item, its more complex because we need to
            //remove all the items under it as well
            if (toRemove.IsHeader)
            {
                var h = (MapperSectionHeaderItem) toRemove;
                // TotalCount is the number of flat entries this header spans, used as the number
                // of removals below.
                int count = h.TotalCount;

                if (h.IsSubsection)
                {
                    ((MapperSectionHeaderItem)h.Parent).RemoveItem( h);
                }

                // Each RemoveAt at the same index takes the next entry because the list shifts
                // left: with GlobalIndex 4 and TotalCount 3, the entries first at 4, 5 and 6 go.
                for (int i = 0; i < count; i++)
                {
                    Items.RemoveAt(h.GlobalIndex);
                }
                
                // Top-level headers are also cleared from the section fields so a later add
                // creates a fresh section; device sections are looked up by Title.
                if (!h.IsSubsection)
                {
                    if (h == appSection)
                    {
                        appSection = null;
                    }
                    else if (deviceSections.ContainsKey(h.Title))
                    {
                        deviceSections.Remove(h.Title);
                    }
                }
            }
            else
            {
                // A plain row is removed from the flat list and from its parent header's children;
                // the parent must be a header for the cast to succeed.
                Items.RemoveAt(toRemove.GlobalIndex);
                ((MapperSectionHeaderItem)toRemove.Parent).RemoveItem(toRemove);
            }

            ReindexGlobal();
        }

        /// <summary>
        /// Sets each entry's GlobalIndex to its 0-based position in Items, in one pass over the
        /// whole list.
        /// </summary>
        public void ReindexGlobal()
        {
            int testIndex = 0;
            foreach (var item in Items)
            {
                item.GlobalIndex = testIndex;
                testIndex++;
            }
        }

        /// <summary>
        /// Linear scan of the flat list; returns the first row group whose RowGroup has a row for
        /// mappingId, or null when none does.
        /// </summary>
        public MapperBaseItem GetItem(int mappingId)
        {
            foreach (var item in Items)
            {
                if (item is MapperRowGroupItem groupItem
                    && groupItem.RowGroup.GetRowVM(mappingId) != null)
                {
                    return item;
                }
            }

            return null;
        }

        public List<MapperSectionHeaderItem> GetTopSections()
        {
            var list = new List<MapperSectionHeaderItem>();

            if (appSection != null)
            {
                list.Add(appSection);
            }

            // deviceSections is only created once sections have been built, so it can still be
            // null here.
            if (deviceSections != null)
            {
                foreach (var kvp in deviceSections)
                {
                    list.Add(kvp.Value);
                }
            }

            return list;
        }

        /// <summary>
        /// Makes the current JSON the new baseline, so HasChanges reads false until the next edit.
        /// </summary>
        public void HandleSaveSuccessful()
        {
            originalMapperDef = EditableMapperDef.ToJson().ToString();
        }
    }
}
