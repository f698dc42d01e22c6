// Stand-in for MvvmLight's Android adapters (GalaSoft.MvvmLight.Helpers): CachingViewHolder keeps found views
// and bindings per holder; ObservableRecyclerAdapter and ObservableAdapter show a list and follow its
// INotifyCollectionChanged changes; tapping an item view raises ItemClick with the old and new selection.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Android.Content;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace GalaSoft.MvvmLight.Helpers
{
    public class CachingViewHolder : RecyclerView.ViewHolder
    {
        readonly Dictionary<int, View> _views = new();
        readonly Dictionary<object, Binding> _bindings = new();
        public CachingViewHolder(View itemView) : base(itemView) { }
        public T FindCachedViewById<T>(int id) where T : View
        {
            if (_views.TryGetValue(id, out var v)) return v as T;
            var f = ItemView.FindViewById<T>(id);
            if (f != null) _views[id] = f;
            return f;
        }
        public void SaveBinding(object key, Binding binding) { if (_bindings.TryGetValue(key, out var old) && old != binding) old.Detach(); _bindings[key] = binding; }
        public Binding DeleteBinding(object key)
        {
            if (!_bindings.TryGetValue(key, out var b)) return null;
            _bindings.Remove(key); b.Detach(); return b;
        }
        public event EventHandler<EventArgs> Clicked;
        internal void RaiseClicked() => Clicked?.Invoke(this, EventArgs.Empty);
    }

    public class ObservableRecyclerAdapter<TItem, THolder> : RecyclerView.Adapter where THolder : RecyclerView.ViewHolder
    {
        IList<TItem> _dataSource;
        int _selected = -1; View _selectedView;
        public ObservableRecyclerAdapter() { }
        public ObservableRecyclerAdapter(IList<TItem> dataSource, Action<THolder, TItem, int> bindViewHolderDelegate, Func<ViewGroup, int, THolder> createViewHolderDelegate = null, Action<int, View, int, View> clickCallback = null)
        {
            DataSource = dataSource; BindViewHolderDelegate = bindViewHolderDelegate; CreateViewHolderDelegate = createViewHolderDelegate;
            if (clickCallback != null) ItemClick += clickCallback;
        }
        public ObservableRecyclerAdapter(IList<TItem> dataSource, Action<THolder, TItem, int> bindViewHolderDelegate, int cellLayoutId, Action<int, View, int, View> clickCallback = null)
            : this(dataSource, bindViewHolderDelegate, null, clickCallback) { CellLayoutId = cellLayoutId; }

        public IList<TItem> DataSource
        {
            get => _dataSource;
            set
            {
                if (_dataSource is INotifyCollectionChanged old) old.CollectionChanged -= OnCollectionChanged;
                _dataSource = value;
                if (_dataSource is INotifyCollectionChanged n) n.CollectionChanged += OnCollectionChanged;
                NotifyDataSetChanged();
            }
        }
        public Action<THolder, TItem, int> BindViewHolderDelegate { get; set; }
        public Func<ViewGroup, int, THolder> CreateViewHolderDelegate { get; set; }
        public int CellLayoutId { get; set; }
        public event Action<int, View, int, View> ItemClick;
        public TItem SelectedItem => _selected >= 0 && _selected < (_dataSource?.Count ?? 0) ? _dataSource[_selected] : default;
        public event EventHandler SelectionChanged;
        public ObservableRecyclerAdapter<TItem, THolder> SetViewHolderFactory(Func<ViewGroup, int, THolder> factory) { CreateViewHolderDelegate = factory; return this; }
        public TItem GetItem(int position) => _dataSource[position];
        public override int ItemCount => _dataSource?.Count ?? 0;

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            THolder holder;
            if (CreateViewHolderDelegate != null) holder = CreateViewHolderDelegate(parent, viewType);
            else
            {
                var view = LayoutInflater.From(parent.Context).Inflate(CellLayoutId, parent, false);
                holder = (THolder)Activator.CreateInstance(typeof(THolder), view);
            }
            holder.ItemView.Click += (s, e) => OnItemClick(holder);
            return holder;
        }

        void OnItemClick(THolder holder)
        {
            var oldPos = _selected; var oldView = _selectedView;
            _selected = holder.AdapterPosition; _selectedView = holder.ItemView;
            (holder as CachingViewHolder)?.RaiseClicked();
            ItemClick?.Invoke(oldPos, oldView, _selected, _selectedView);
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position) => BindViewHolderDelegate?.Invoke((THolder)holder, _dataSource[position], position);

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add: NotifyItemRangeInserted(e.NewStartingIndex, e.NewItems.Count); break;
                case NotifyCollectionChangedAction.Remove: NotifyItemRangeRemoved(e.OldStartingIndex, e.OldItems.Count); break;
                case NotifyCollectionChangedAction.Replace: NotifyItemRangeChanged(e.NewStartingIndex, e.NewItems.Count); break;
                default: NotifyDataSetChanged(); break;
            }
        }
    }

    public class ObservableAdapter<T> : BaseAdapter<T>
    {
        IList<T> _dataSource;
        public IList<T> DataSource
        {
            get => _dataSource;
            set
            {
                if (_dataSource is INotifyCollectionChanged old) old.CollectionChanged -= OnChanged;
                _dataSource = value;
                if (_dataSource is INotifyCollectionChanged n) n.CollectionChanged += OnChanged;
                NotifyDataSetChanged();
            }
        }
        public Func<int, T, View, View> GetTemplateDelegate { get; set; }
        void OnChanged(object s, NotifyCollectionChangedEventArgs e) => NotifyDataSetChanged();
        public override int Count => _dataSource?.Count ?? 0;
        public override T this[int position] => _dataSource[position];
        public override long GetItemId(int position) => position;
        public override View GetView(int position, View convertView, ViewGroup parent) => GetTemplateDelegate?.Invoke(position, _dataSource[position], convertView);
    }

    public static class ExtensionsAndroid
    {
        public static ObservableAdapter<T> GetAdapter<T>(this IList<T> list, Func<int, T, View, View> getTemplateDelegate) => new ObservableAdapter<T> { DataSource = list, GetTemplateDelegate = getTemplateDelegate };
        public static ObservableRecyclerAdapter<T, THolder> GetRecyclerAdapter<T, THolder>(this IList<T> list, Action<THolder, T, int> bindViewHolderDelegate, Func<ViewGroup, int, THolder> createViewHolderDelegate, Action<int, View, int, View> clickCallback = null) where THolder : RecyclerView.ViewHolder
            => new ObservableRecyclerAdapter<T, THolder>(list, bindViewHolderDelegate, createViewHolderDelegate, clickCallback);
        public static ObservableRecyclerAdapter<T, CachingViewHolder> GetRecyclerAdapter<T>(this IList<T> list, Action<CachingViewHolder, T, int> bindViewHolderDelegate, int cellLayoutId, Action<int, View, int, View> clickCallback = null)
            => new ObservableRecyclerAdapter<T, CachingViewHolder>(list, bindViewHolderDelegate, cellLayoutId, clickCallback);
    }
}
