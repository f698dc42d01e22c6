using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json.Linq;
using Talratix.Model;

namespace Talratix
{
    /// <summary>
    /// Parameter list of a command node. Unlike elements, a command may have no parameters;
    /// the list is valid when every parameter is.
    /// </summary>
    class DdeParams : BaseObservable
    {
        public ObservableCollection<DdeNodeLeaf> Params { get; } = new ObservableCollection<DdeNodeLeaf>();

        public bool IsValid => Params.All(p => p.IsValid);

        public bool HasParams => Params.Count > 0;

        public int Count => Params.Count;

        /// <summary>
        /// Builds one leaf for each key, sorted by the saved sort order.
        /// </summary>
        public void FromJson(string parentId, JObject json, DdeContext context)
        {
            var list = new List<DdeNodeLeaf>();
            foreach (var kvp in json)
            {
                var leaf = context.CreateNodeChild(parentId, NodeLeafTarget.CommandParam, DdeCreationFlags.None);
                leaf.FromJson(kvp.Key, (JObject)kvp.Value);
                list.Add(leaf);
            }
            list.Sort(new AscendingSorter());

            Params.Clear();
            foreach (var leaf in list)
                Params.Add(leaf);
            OnPropertyChanged("IsValid");
        }

        /// <summary>
        /// Renumbers SortOrder from the list position, then writes the params keyed by name.
        /// </summary>
        public JObject ToJson()
        {
            for (int i = 0; i < Params.Count; i++)
                Params[i].SortOrder = i;

            var json = new JObject();
            foreach (var param in Params)
                json[param.Name] = param.ToJson();
            return json;
        }

        public void AddChildIds(List<string> list)
        {
            list.AddRange(Params.Select(p => p.Id));
        }

        public void Add(DdeNodeLeaf leaf)
        {
            Params.Add(leaf);
            OnPropertyChanged("IsValid");
        }

        public void Remove(DdeNodeLeaf leaf)
        {
            Params.Remove(leaf);
            OnPropertyChanged("IsValid");
        }

        /// <summary>
        /// At most one parameter stays expanded; tapping an open one closes it.
        /// </summary>
        public void Toggle(DdeNodeLeaf leaf)
        {
            bool expand = !leaf.IsExpanded;
            foreach (var param in Params)
                param.IsExpanded = false;
            leaf.IsExpanded = expand;
        }
    }
}
