using System.ComponentModel;
using System.Runtime.CompilerServices;
using Android.Content;
using Android.Content.Res;
using Android.Util;
using Android.Widget;
using Talratix.Droid.Annotations;

namespace Talratix.Droid.Views
{
    //custom SeekBar class 
    class EnhancedSeekBar : SeekBar, INotifyPropertyChanged
    {
        // defaults to 100 if a step count hasn't been manually set 
        private const int DefaultStepCount = 100;

        private double _max;
        private double _min;
        private double _step;

        public event PropertyChangedEventHandler PropertyChanged;

        // constructor designed for xml layout 
        public EnhancedSeekBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Android.Content.Res.TypedArray attr =
                context.ObtainStyledAttributes(attrs, Resource.Styleable.enhancedSeekBar, 0, 0);

            // GetFloat returns the numeric value, or the default when the attribute is unset, so
            // an unset max gives 100.
            _max = attr.GetFloat(1, DefaultStepCount);
            _min = attr.GetFloat(0, 0);
            _step = attr.GetFloat(2, 1);
        }

        // getter method to return current value 
        public double Value
        {
            // Progress is an integer step index; for example, min 10 and step 0.5 at progress 4
            // give 12.
            get => _min + (Progress * _step);
            // Truncated toward zero, so values between steps snap down.
            set => Progress = (int) ((value - _min) / _step);
        }

        public void SetCustomRange(double min, double max)
        {
            // Always 100 steps; for example, 0 to 1 gives step 0.01.
            double step = (max - min) / DefaultStepCount;
            SetCustomRange(min, max, step);
        }

        public void SetCustomRange(int min, int max)
        {
            // Integer division; for example, 0 to 250 gives step 2 and max 125, while 0 to 50
            // gives step 1.
            var step = ((max - min) > DefaultStepCount) ? ((max - min) / DefaultStepCount) : 1;
            SetCustomRange(min, max, step);
        }

        /**
         * The **actual** method sets the custom range 
         */
        public void SetCustomRange(double min, double max, double step)
        {
            _max = max;
            _min = min;
            _step = step;

            // A handler is added on every call, so repeated calls raise Value several times per
            // change.
            base.ProgressChanged += (sender, args) => { OnPropertyChanged("Value"); };

            // Max counts steps, not value units; for example, 0 to 10 with step 0.5 gives 20.
            Max = (int) ((_max - _min) / _step);
        }

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
