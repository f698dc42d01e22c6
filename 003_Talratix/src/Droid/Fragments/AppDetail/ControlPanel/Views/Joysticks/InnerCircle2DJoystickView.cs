/*
 * The movable knob of a 2D joystick, with its size and travel limit taken from the smaller side of
 * the view. A touch-down inside the limit circle starts a drag. Move events report an angle and a
 * 0–100 magnitude to the listener and move the knob, clamped to the limit circle. Release snaps
 * the knob back to the center. The knob image is rendered from a drawable at the knob size, and it
 * is rebuilt when it is null, recycled or its Java peer has been disposed.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Math = System.Math;

namespace Talratix.Droid.Fragments.AppDetail.ControlPanel.Views.Joysticks
{
    internal class InnerCircle2DJoystickView : View
    {
        const float InnerCircleScaleFactor = 0.5f;

        /// <summary>
        /// Once SetWidthAndHeight has been called, OnMeasure keeps the given size and ignores the
        /// measure specs.
        /// </summary>
        bool _changeLayoutManual;
        /// <summary>
        /// Set on touch-down. It decides whether later moves are clamped to the limit, whether the
        /// parent may intercept the gesture, and what OnTouchEvent returns.
        /// </summary>
        bool _isInsideCircle;
        private int _minDimension;
        private float _centerPoint;
        private float _currentCenterPointX;
        private float _currentCenterPointY;
        /// <summary>
        /// Side length of the knob bitmap, not its radius; the bitmap is drawn offset by half of it
        /// so that it is centred on the touch point.
        /// </summary>
        private float _circleRadius;
        private float _limitRadius;
        private int _width;
        private int _height;
        private Bitmap _bitmap;
        private IOnSmallMoveListener _onMoveListener;

        private Bitmap CenterBitmap
        {
            get
            {
                try
                {
                    if (_bitmap == null || _bitmap.IsRecycled)
                    {
                        GetBitmap();
                    }
                }
                catch (ObjectDisposedException)
                {
                    // Reading IsRecycled on a disposed wrapper throws, and that case is treated
                    // the same as a missing bitmap.
                    GetBitmap();
                }
                return _bitmap;
            }
        }

        public InnerCircle2DJoystickView(Context context)
            : base(context)
        {
        }

        public InnerCircle2DJoystickView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public InnerCircle2DJoystickView(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);

            if (!_changeLayoutManual)
            {
                _width = GetDefaultSize(SuggestedMinimumWidth, widthMeasureSpec);
                _height = GetDefaultSize(SuggestedMinimumHeight, heightMeasureSpec);
                SetMeasuredDimension(_width, _height);
            }
            else
            {
                SetMeasuredDimension(_width, _height);
            }

            // Worked example for a 300×400 view: min 300, center 150, knob side 300·⅔·0.5 = 100,
            // limit 150·⅔ = 100. Halving is integer division, so a min of 301 also gives 150.
            _minDimension = Math.Min(_width, _height);
            _centerPoint = _minDimension / 2;
            _currentCenterPointX = _centerPoint;
            _currentCenterPointY = _centerPoint;
            _circleRadius = _minDimension * 0.6666667f * InnerCircleScaleFactor;
            _limitRadius = _minDimension / 2 * 0.6666667f;
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);
            canvas.DrawBitmap(CenterBitmap, _currentCenterPointX - _circleRadius / 2,
                _currentCenterPointY - _circleRadius / 2, null);

        }

        public override bool OnTouchEvent(MotionEvent motionEvent)
        {
            switch (motionEvent.Action)
            {
                case MotionEventActions.Down:
                    HandleMotionDownEvent(motionEvent.GetX(), motionEvent.GetY());
                    // Returning false on Down for a touch outside the limit circle means the view
                    // gets no further events for that gesture, and the parent is still allowed to
                    // intercept.
                    Parent.RequestDisallowInterceptTouchEvent(_isInsideCircle);
                    break;

                case MotionEventActions.Move:
                    HandleMotionEvent(motionEvent.GetX(), motionEvent.GetY());
                    break;

                case MotionEventActions.Up:
                    Parent.RequestDisallowInterceptTouchEvent(false);
                    // Feeding the center point reports angle 0 and magnitude 0 to the listener and
                    // moves the knob back to the middle.
                    HandleMotionEvent(_centerPoint, _centerPoint);
                    Invalidate();
                    break;
            }

            return _isInsideCircle;
		}

        private void HandleMotionEvent(float x, float y)
        {
            var distance = Math.Sqrt(Math.Pow(x - _centerPoint, 2) + Math.Pow(y - _centerPoint, 2));
            // The listener is notified on every move, even for gestures that started outside the
            // circle. The magnitude is clamped to 100 even though the raw touch may go further.
            _onMoveListener?.OnMove(Angle(x, y),
                GetMagnitude(distance));

            if (distance <= _limitRadius)
            {
                _currentCenterPointX = x;
                _currentCenterPointY = y;
                Invalidate();
            }
            else if (_isInsideCircle)
            {
                // Projects the touch onto the limit circle along its direction from the center.
                // With center 150 and limit 100, a touch at (350,150) is 200 away, giving x =
                // 200·100/200 + 150 = 250.
                _currentCenterPointX = (float)((x - _centerPoint) * _limitRadius / distance + _centerPoint);
                _currentCenterPointY = (float)((y - _centerPoint) * _limitRadius / distance + _centerPoint);
                Invalidate();
            }
		}

        /// <summary>
        /// Converts screen coordinates, where y points down, to degrees counterclockwise from the
        /// right. Right gives 0, up gives atan2(-d,0) = -90 → 90, left gives 180, and down gives 90
        /// → 360−90 = 270.
        /// </summary>
        private double Angle(float x, float y)
        {
            var angle = Math.Atan2(y - _centerPoint, x - _centerPoint) * (180 / Math.PI);
            return angle > 0 ? 360 - angle : -angle;
        }

        /// <summary>
        /// A percentage of the limit radius, capped at 100. With a limit of 100, a distance of 50
        /// gives 50, and a distance of 250 gives 100.
        /// </summary>
        private float GetMagnitude(double distance)
        {
            if (distance > _limitRadius)
                distance = _limitRadius;
            return (float)(distance / _limitRadius * 100);
        }

        private void GetBitmap()
        {
            var drawable = Context.GetDrawable(Resource.Drawable.joystick_button);
            if (drawable == null) return;

            // A plain bitmap drawable is used as is, unless its intrinsic size is positive. In
            // that case, the code below replaces it with a copy rendered at the knob size.
            if (drawable is BitmapDrawable bitmapDrawable)
            {
                _bitmap = bitmapDrawable.Bitmap;
            }

            if (drawable.IntrinsicWidth <= 0 || drawable.IntrinsicHeight <= 0) return;

            // Rendered at circleRadius × circleRadius, so this runs after measurement has set the
            // radius.
            var bitmap = Bitmap.CreateBitmap((int)_circleRadius, (int)_circleRadius, Bitmap.Config.Argb8888);
            var canvas = new Canvas(bitmap);
            drawable.SetBounds(0, 0, canvas.Width, canvas.Height);
            drawable.Draw(canvas);
            _bitmap = bitmap;
        }

        public void SetOnMoveListener(IOnSmallMoveListener onMoveListener) => _onMoveListener = onMoveListener;

        private void HandleMotionDownEvent(float x, float y)
        {
            var distance = Math.Sqrt(Math.Pow(x - _centerPoint, 2) + Math.Pow(y - _centerPoint, 2));
            if (distance <= _limitRadius)
            {
                _currentCenterPointX = x;
                _currentCenterPointY = y;
                _isInsideCircle = true;
                Invalidate();
            }
            else
            {
                _isInsideCircle = false;
            }
        }

        public void SetWidthAndHeight(int width, int height)
        {
            // RequestLayout triggers a new OnMeasure pass, which then uses these values and
            // recomputes the center, knob size and limit from them.
            _changeLayoutManual = true;
            _width = width;
            _height = height;
            RequestLayout();
        }

        /// <summary>
        /// Receives the angle in degrees, 0–360 counterclockwise from the right, and the magnitude,
        /// 0–100 of the limit radius.
        /// </summary>
        public interface IOnSmallMoveListener
        {
            void OnMove(double angle, float magnitude);
        }
    }
}
