// Stand-in for MvvmLight's Android platform part (GalaSoft.MvvmLight.Helpers), which the netstandard package
// lacks. It really binds: a source property change (INotifyPropertyChanged, or a view's change event) reaches the
// target, and in two-way mode a target change (its PropertyChanged, its view event, or the event named by
// UpdateSourceTrigger) reaches the source. Property paths like () => vm.Item.Name are followed level by level.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace GalaSoft.MvvmLight.Helpers
{
    public enum BindingMode { Default = 0, OneTime = 1, OneWay = 2, TwoWay = 3 }

    public abstract class Binding
    {
        public BindingMode Mode { get; protected set; }
        public object Source { get; protected set; }
        public object Target { get; protected set; }
        public string SourcePath { get; protected set; }
        public string TargetPath { get; protected set; }
        public event EventHandler ValueChanged;
        protected void RaiseValueChanged() => ValueChanged?.Invoke(this, EventArgs.Empty);
        public abstract void Detach();
        public abstract void ForceUpdateValueFromSourceToTarget();
        public abstract void ForceUpdateValueFromTargetToSource();
    }

    /// <summary>One observed property path: owner objects level by level, each watched for its next member.</summary>
    sealed class PropertyPath
    {
        readonly List<MemberInfo> _members = new();
        readonly Func<object> _root;
        readonly object[] _owners;
        readonly List<Action> _unhook = new();
        readonly Action _changed;
        string _trigger; // event name replacing the default observation of the last level
        internal static readonly Dictionary<string, string> ViewEvents = new() { ["Text"] = "TextChanged", ["Checked"] = "CheckedChange", ["Progress"] = "ProgressChanged", ["Rating"] = "RatingBarChange", ["Value"] = "ValueChanged" };

        public PropertyPath(LambdaExpression expr, object rootHint, Action changed)
        {
            _changed = changed;
            var e = expr.Body;
            if (e is UnaryExpression u && (u.NodeType == ExpressionType.Convert || u.NodeType == ExpressionType.ConvertChecked)) e = u.Operand;
            var chain = new List<MemberExpression>();
            while (e is MemberExpression m) { chain.Insert(0, m); e = m.Expression; }
            if (chain.Count == 0) throw new ArgumentException("The binding expression must name a property: " + expr);
            // The root is the object holding the first member that is not a captured variable or field of
            // a closure: leading members whose owner is a compiler closure are folded into the root.
            int skip = 0;
            while (skip < chain.Count - 1 && IsClosureHop(chain[skip])) skip++;
            var rootExpr = chain[skip].Expression;
            _root = rootExpr == null ? () => null : Expression.Lambda<Func<object>>(Expression.Convert(rootExpr, typeof(object))).Compile();
            _members.AddRange(chain.Skip(skip).Select(m => m.Member));
            _owners = new object[_members.Count];
            Path = string.Join(".", _members.Select(m => m.Name));
        }

        static bool IsClosureHop(MemberExpression m) =>
            m.Expression is ConstantExpression c && c.Value != null && c.Value.GetType().IsDefined(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute), false);

        public string Path { get; }
        public string LastName => _members[_members.Count - 1].Name;
        public object LastOwner => _owners[_owners.Length - 1];
        public Type LastType => _members[_members.Count - 1] is PropertyInfo p ? p.PropertyType : ((FieldInfo)_members[_members.Count - 1]).FieldType;

        public void SetTrigger(string eventName) { _trigger = eventName; Hook(); }

        static object Read(MemberInfo m, object o) => o == null ? null : m is PropertyInfo p ? p.GetValue(o) : ((FieldInfo)m).GetValue(o);

        /// <summary>Re-reads the owners and re-attaches the observers.</summary>
        public void Hook()
        {
            Unhook();
            object o = _root();
            for (int i = 0; i < _members.Count; i++)
            {
                _owners[i] = o;
                if (o != null) Observe(o, _members[i].Name, i == _members.Count - 1);
                o = Read(_members[i], o);
            }
        }

        void Observe(object owner, string name, bool last)
        {
            if (last && _trigger != null) { HookEvent(owner, _trigger); return; }
            if (owner is INotifyPropertyChanged npc)
            {
                PropertyChangedEventHandler h = (s, e) => { if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name) { if (!last) Hook(); _changed(); } };
                npc.PropertyChanged += h; _unhook.Add(() => npc.PropertyChanged -= h);
            }
            else if (last && ViewEvents.TryGetValue(name, out var ev) && owner.GetType().GetEvent(ev) != null) HookEvent(owner, ev);
        }

        void HookEvent(object owner, string eventName)
        {
            var ev = owner.GetType().GetEvent(eventName) ?? throw new ArgumentException($"Event not found: {eventName} on {owner.GetType().Name}");
            var invoke = ev.EventHandlerType.GetMethod("Invoke");
            var ps = invoke.GetParameters().Select(p => Expression.Parameter(p.ParameterType)).ToArray();
            Action a = () => _changed();
            var body = Expression.Invoke(Expression.Constant(a));
            var d = Expression.Lambda(ev.EventHandlerType, body, ps).Compile();
            ev.AddEventHandler(owner, d);
            _unhook.Add(() => ev.RemoveEventHandler(owner, d));
        }

        public void Unhook() { foreach (var u in _unhook) u(); _unhook.Clear(); }

        public bool TryGet(out object value)
        {
            object o = _root();
            foreach (var m in _members) { if (o == null) { value = null; return false; } o = Read(m, o); }
            value = o; return true;
        }

        public void Set(object value)
        {
            object o = _root();
            for (int i = 0; i < _members.Count - 1; i++) { o = Read(_members[i], o); if (o == null) return; }
            var last = _members[_members.Count - 1];
            if (last is PropertyInfo p) p.SetValue(o, value); else ((FieldInfo)last).SetValue(o, value);
        }
    }

    public class Binding<TSource, TTarget> : Binding
    {
        readonly PropertyPath _source, _target;
        readonly TSource _fallbackValue, _targetNullValue;
        Func<TSource, TTarget> _toTarget;
        Func<TTarget, TSource> _toSource;
        Action _onSourceChanged;
        bool _updating, _detached;

        public Binding(object source, string sourcePropertyName, object target = null, string targetPropertyName = null, BindingMode mode = BindingMode.Default, TSource fallbackValue = default, TSource targetNullValue = default)
            : this(source, Lambda<TSource>(source, sourcePropertyName), target, targetPropertyName == null ? null : Lambda<TTarget>(target, targetPropertyName), mode, fallbackValue, targetNullValue) { }

        public Binding(object source, Expression<Func<TSource>> sourcePropertyExpression, object target = null, Expression<Func<TTarget>> targetPropertyExpression = null, BindingMode mode = BindingMode.Default, TSource fallbackValue = default, TSource targetNullValue = default)
        {
            Source = source; Target = target; Mode = mode; _fallbackValue = fallbackValue; _targetNullValue = targetNullValue;
            _source = new PropertyPath(sourcePropertyExpression, source, OnSourceChanged);
            SourcePath = _source.Path;
            if (targetPropertyExpression != null)
            {
                _target = new PropertyPath(targetPropertyExpression, target, OnTargetChanged);
                TargetPath = _target.Path;
            }
            if (Mode != BindingMode.OneTime) _source.Hook();
            if (_target != null && Mode == BindingMode.TwoWay) _target.Hook();
            Push(initial: true);
        }

        static Expression<Func<T>> Lambda<T>(object owner, string name) =>
            Expression.Lambda<Func<T>>(Expression.Convert(Expression.PropertyOrField(Expression.Constant(owner), name), typeof(T)));

        /// <summary>The source value, converted for the target (the fallback value when the path is broken).</summary>
        public TTarget Value => Convert(SourceValue, strict: false, out var v) ? v : default;

        TSource SourceValue
        {
            get
            {
                if (!_source.TryGet(out var raw)) return _fallbackValue;
                if (raw == null) return _targetNullValue;
                return raw is TSource s ? s : (TSource)ChangeType(raw, typeof(TSource));
            }
        }

        bool Convert(TSource s, bool strict, out TTarget t)
        {
            if (_toTarget != null) { t = _toTarget(s); return true; }
            if (s is TTarget same) { t = same; return true; }
            if (s == null) { t = default; return true; }
            if (typeof(TTarget) == typeof(string)) { t = (TTarget)(object)s.ToString(); return true; }
            try { t = (TTarget)ChangeType(s, typeof(TTarget)); return true; }
            catch (Exception) when (!strict) { t = default; return false; }
        }

        static object ChangeType(object v, Type t)
        {
            var u = Nullable.GetUnderlyingType(t) ?? t;
            if (u.IsEnum) return Enum.ToObject(u, v);
            return System.Convert.ChangeType(v, u, System.Globalization.CultureInfo.CurrentCulture);
        }

        void OnSourceChanged() { if (_detached || Mode == BindingMode.OneTime) return; Push(initial: false); }

        void Push(bool initial)
        {
            if (_updating) return;
            _updating = true;
            try
            {
                if (_target != null && Convert(SourceValue, strict: !initial, out var t)) _target.Set(t);
                _onSourceChanged?.Invoke();
            }
            finally { _updating = false; }
            RaiseValueChanged();
        }

        void OnTargetChanged()
        {
            if (_detached || _updating || Mode != BindingMode.TwoWay) return;
            _updating = true;
            try
            {
                if (!_target.TryGet(out var raw)) return;
                var tv = raw is TTarget t ? t : default;
                object s = _toSource != null ? _toSource(tv) : raw is TSource ? raw : raw == null ? null : ChangeType(raw, typeof(TSource));
                _source.Set(s);
            }
            finally { _updating = false; }
            RaiseValueChanged();
        }

        public Binding<TSource, TTarget> ConvertSourceToTarget(Func<TSource, TTarget> convert) { _toTarget = convert; Push(initial: false); return this; }
        public Binding<TSource, TTarget> ConvertTargetToSource(Func<TTarget, TSource> convert) { _toSource = convert; return this; }

        /// <summary>Runs the action now and every time the source changes.</summary>
        public Binding<TSource, TTarget> WhenSourceChanges(Action callback)
        {
            _onSourceChanged = callback;
            callback?.Invoke();
            return this;
        }

        /// <summary>The source is updated from the target when the target raises this event (two-way).</summary>
        public Binding<TSource, TTarget> UpdateSourceTrigger(string eventName)
        {
            if (_target == null) throw new InvalidOperationException("UpdateSourceTrigger needs a target");
            if (Mode != BindingMode.TwoWay) Mode = BindingMode.TwoWay;
            _target.SetTrigger(eventName);
            return this;
        }
        public Binding<TSource, TTarget> UpdateSourceTrigger<TEventArgs>(string eventName) => UpdateSourceTrigger(eventName);

        /// <summary>The target is updated from the source when the source raises this event.</summary>
        public Binding<TSource, TTarget> UpdateTargetTrigger(string eventName) { _source.SetTrigger(eventName); return this; }
        public Binding<TSource, TTarget> ObserveSourceEvent(string eventName = null) { if (eventName != null) _source.SetTrigger(eventName); return this; }
        public Binding<TSource, TTarget> ObserveSourceEvent<TEventArgs>(string eventName = null) => ObserveSourceEvent(eventName);
        public Binding<TSource, TTarget> ObserveTargetEvent(string eventName = null) => eventName == null ? this : UpdateSourceTrigger(eventName);
        public Binding<TSource, TTarget> ObserveTargetEvent<TEventArgs>(string eventName = null) => ObserveTargetEvent(eventName);

        public override void Detach() { _detached = true; _source.Unhook(); _target?.Unhook(); }
        public override void ForceUpdateValueFromSourceToTarget() => Push(initial: false);
        public override void ForceUpdateValueFromTargetToSource() { var m = Mode; Mode = BindingMode.TwoWay; OnTargetChanged(); Mode = m; }
    }

    public static class BindingExtensions
    {
        /// <summary>Binds a source property (on any object) to a target property: target.SetBinding(() => vm.X, () => view.Y).</summary>
        public static Binding<TSource, TTarget> SetBinding<TSource, TTarget>(this object target, Expression<Func<TSource>> sourcePropertyExpression, Expression<Func<TTarget>> targetPropertyExpression = null, BindingMode mode = BindingMode.Default, TSource fallbackValue = default, TSource targetNullValue = default)
            => new Binding<TSource, TTarget>(null, sourcePropertyExpression, target, targetPropertyExpression, mode, fallbackValue, targetNullValue);

        /// <summary>source.SetBinding(() => source.X, target, () => target.Y).</summary>
        public static Binding<TSource, TTarget> SetBinding<TSource, TTarget>(this object source, Expression<Func<TSource>> sourcePropertyExpression, object target, Expression<Func<TTarget>> targetPropertyExpression = null, BindingMode mode = BindingMode.Default, TSource fallbackValue = default, TSource targetNullValue = default)
            => new Binding<TSource, TTarget>(source, sourcePropertyExpression, target, targetPropertyExpression, mode, fallbackValue, targetNullValue);

        /// <summary>A binding without a target, for WhenSourceChanges.</summary>
        public static Binding<TSource, TSource> SetBinding<TSource>(this object source, Expression<Func<TSource>> sourcePropertyExpression, BindingMode mode = BindingMode.Default, TSource fallbackValue = default, TSource targetNullValue = default)
            => new Binding<TSource, TSource>(source, sourcePropertyExpression, null, null, mode, fallbackValue, targetNullValue);

        /// <summary>Runs the command when the element raises the event (Click by default), if it can execute.</summary>
        public static void SetCommand(this object element, string eventName, System.Windows.Input.ICommand command)
        {
            var ev = element.GetType().GetEvent(eventName) ?? throw new ArgumentException("Event not found: " + eventName);
            var invoke = ev.EventHandlerType.GetMethod("Invoke");
            var ps = invoke.GetParameters().Select(p => Expression.Parameter(p.ParameterType)).ToArray();
            Action a = () => { if (command.CanExecute(null)) command.Execute(null); };
            ev.AddEventHandler(element, Expression.Lambda(ev.EventHandlerType, Expression.Invoke(Expression.Constant(a)), ps).Compile());
            if (element is Android.Views.View v) { v.Enabled = command.CanExecute(null); command.CanExecuteChanged += (s, e) => v.Enabled = command.CanExecute(null); }
        }
        public static void SetCommand(this object element, System.Windows.Input.ICommand command) => element.SetCommand("Click", command);
    }
}
