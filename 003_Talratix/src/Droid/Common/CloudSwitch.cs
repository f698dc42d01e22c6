/*
 * A FrameLayout that wraps an inflated Switch, exposes its Checked state with change notification,
 * and can run an async ToggleAction each time the switch is flipped. If the action reports
 * failure, the switch is flipped back without raising events, so the user's change is undone.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Talratix.Droid.Common

{
    class CloudSwitch : FrameLayout, INotifyPropertyChanged
    {
        private Switch _toggle;
        protected Switch Toggle => _toggle;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool Checked
        {
            get { return _toggle.Checked; }
            set { _toggle.Checked = value; }
        }

        protected virtual int ResourceLayout => Resource.Layout.CloudSwitchLayout;

        /// <summary>
        /// Detaching the handler around the assignment means neither PropertyChanged nor
        /// ToggleAction fires for this programmatic change.
        /// </summary>
        public void SetCheckedWithoutFiringCheckedChangeEvent(bool newValue)
        {
            _toggle.CheckedChange -= Toggle_CheckedChange;
            _toggle.Checked = newValue;
            _toggle.CheckedChange += Toggle_CheckedChange;
        }

        public delegate Task<AsyncResult> SwitchToggled();
        public SwitchToggled ToggleAction { get; set; }

        public CloudSwitch(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public CloudSwitch(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }

        private void Initialize()
        {
            LayoutInflater.From(Context).Inflate(ResourceLayout, this, true);

            _toggle = FindViewById<Switch>(Resource.Id.cs_toggle);
            _toggle.CheckedChange += Toggle_CheckedChange;
        }

        private async void Toggle_CheckedChange(object sender, Switch.CheckedChangeEventArgs e)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Checked)));

            // exit early if no ToggleAction is defined
            if (ToggleAction == null) { return; }

            // Disabling the switch while the action runs stops it from being flipped again before
            // the result is known.
            _toggle.Enabled = false;

            var result = await ToggleAction();
            if (!result.Success)
            {
                // The handler is detached during the revert so that Toggle() does not re-enter
                // this method and run ToggleAction a second time; PropertyChanged is not raised
                // for the revert.
                _toggle.CheckedChange -= Toggle_CheckedChange;
                _toggle.Toggle();
                _toggle.CheckedChange += Toggle_CheckedChange;
            }

            _toggle.Enabled = true;
        }
    }
}
