/*
 * Turns finger drags around the centre of a dial layout into rotation angles and discrete step
 * events. RotaryControl passes GestureDetector callbacks to a RotaryTracker. OnDown calls Start,
 * and each OnScroll passes the finger position to TrackMove, which reports whole steps to the
 * IRotaryControlListener and returns a running angle used to rotate the handle view. The +/-
 * buttons go through StepUp and StepDown, which move the same running angle by a fixed amount. The
 * tracker is rebuilt on each size change, so its stored angles start again from zero after layout.
 */
using System;

using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace bravarex.Controls
{
    /// <summary>
    /// Works in degrees about the centre of a Width x Height area. iCurrentAngle is an unbounded
    /// running total returned to callers, while iLastAngle holds drag rotation not yet turned into
    /// whole steps.
    /// </summary>
    public class RotaryTracker
    {
        private const int kDefaultStepSize = 20;

        public RotaryTracker(double aWidth, double aHeight)
        {
            Width = aWidth;
            Height = aHeight;

            StepSize = kDefaultStepSize;
        }

        public double Height { get; set; }
        public double Width { get; set; }
        /// <summary>
        /// Degrees of drag that TrackMove counts as one listener step.
        /// </summary>
        public double StepSize { get; set; }

        /// <summary>
        /// Only arms the next TrackMove to treat its position as the baseline.
        /// </summary>
        public void Start(double aViewX, double aViewY)
        {
            iFirstUpdate = true;
        }

        private int CalculateAngle(double aPointX, double aPointY)
        {
            return (int)(Math.Atan2(aPointX - Height * 0.5, aPointY - Width * 0.5) * 180 / Math.PI);
        }

        /// <summary>
        /// Compares squared distances, so no square root is needed, and a point exactly on the
        /// circle counts as inside. With centre (50,50), point (53,54) and radius 5: 9+16=25 &lt;=
        /// 25, so the result is true.
        /// </summary>
        public bool IsWithinRadius(double aPointX, double aPointY, double aRadius)
        {
            double x = Width / 2;
            double y = Height / 2;

            return ((aPointX - x) * (aPointX - x)) + ((aPointY - y) * (aPointY - y)) <= aRadius * aRadius;
        }

        public double StepUp()
        {
            return Step(true);
        }


        public double StepDown()
        {
            return Step(false);
        }

        /// <summary>
        /// Moves iOldAngle by a fixed 20 degrees and applies the same shortest-way delta rule as
        /// TrackMove, so the handle angle and later drags stay in step. No listener is called here;
        /// callers report the step themselves.
        /// </summary>
        private double Step(bool aUp)
        {
            double angle = iOldAngle;

            if(aUp)
            {
                angle += kDefaultStepSize;
            }
            else
            {
                angle -= kDefaultStepSize;
            }

            if(angle > 360)
            {
                angle -= 360;
            }

            iNewAngle = angle;

            double delta = iNewAngle - iOldAngle;

            if (delta > 180)
            {
                delta -= 360;
            }

            if (delta < -180)
            {
                delta += 360;
            }

            iLastAngle += delta;
            iCurrentAngle += delta;
            iOldAngle = iNewAngle;

            return iCurrentAngle;
        }

        public double TrackMove(double aViewX, double aViewY, IRotaryControlListener aListener)
        {

            // Math.Atan2 gives -180..180 degrees, with 0 pointing right and 90 pointing down
            // because screen y grows downward. Adding 270 and folding values above 360 gives
            // (0,360]. A touch straight above centre gives -90+270 = 180; straight left gives
            // 180+270 = 450, which folds to 90.
            double angle = (Math.Atan2(aViewY - Height * 0.5, aViewX - Width * 0.5) * 180 / Math.PI) + 270;

            if (angle > 360)
            {
                angle -= 360;
            }

            iNewAngle = angle;

            // The first move after Start becomes the baseline, so its delta is 0 and partial steps
            // left from the previous drag are dropped. iCurrentAngle is not reset, so the handle
            // keeps its rotation.
            if (iFirstUpdate)
            {
                iLastAngle = 0;
                iOldAngle = iNewAngle;
                iFirstUpdate = false;
            }

            double delta = iNewAngle - iOldAngle;

            // Takes the shorter way round the circle. Old 350 and new 10 give -340, corrected to
            // +20, so crossing the wrap point does not count as a near-full turn.
            if(delta > 180)
            {
                delta -= 360;
            }

            if(delta < -180)
            {
                delta += 360;
            }

            iLastAngle += delta;
            // The comparison is strictly greater. One IncrementStep is sent per whole StepSize and
            // the remainder is kept: 45 degrees with StepSize 20 gives two steps and leaves 5.
            // Exactly 20 waits for more movement.
            if (iLastAngle > StepSize)
            {
                int count = (int)(iLastAngle / StepSize);

                for (int i = 0; i < count; i++)
                {
                    if (null != aListener)
                    {
                        aListener.IncrementStep();
                    }
                }

                iLastAngle -= count * StepSize;
            }

            // Mirror of the clockwise case. -45 gives two DecrementStep calls and leaves -5.
            if (iLastAngle < -StepSize)
            {
                int count = (int)(-iLastAngle / StepSize);

                for (int i = 0; i < count; i++)
                {
                    if (null != aListener)
                    {
                        aListener.DecrementStep();
                    }
                }

                iLastAngle += count * StepSize;
            }

            // iCurrentAngle is never wrapped, so it can pass 360 or go below 0. View.Rotation
            // accepts any degree value.
            iCurrentAngle += delta;
            iOldAngle = iNewAngle;

            return iCurrentAngle;
        }

        private bool iFirstUpdate;
        private double iLastAngle;
        private double iOldAngle;
        private double iNewAngle;
        private double iCurrentAngle;
    }

    /// <summary>
    /// Gives the class a Java name so that layout XML can refer to it.
    /// </summary>
    [Register("uk.co.peldevio.Peldevio.RotaryControl")]
    public class RotaryControl : RelativeLayout, GestureDetector.IOnGestureListener
    {
        private const int kHandleSizeMultipler = 3;
        private readonly Context iContext;
        private GestureDetector iGestureDetector;
        private float iDownX;
        private float iDownY;
        private IRotaryControlListener iListener;
        private RotaryTracker iTracker;
        private int iWidth;
        private int iHeight;
        private bool iState;
        private int iInnerRadius;

        public RotaryControl(Context aContext)
            : base(aContext)
        {
            iContext = aContext;
            Initialise();
        }

        /// <summary>
        /// Layout inflation uses the attribute-set constructors. Every constructor stores the
        /// context and builds the gesture detector.
        /// </summary>
        public RotaryControl(Context aContext, IAttributeSet aAttrs)
            : base(aContext, aAttrs)
        {
            iContext = aContext;
            Initialise();
        }

        public RotaryControl(Context aContext, IAttributeSet aAttrs, int aDefStyle)
            : base(aContext, aAttrs, aDefStyle)
        {
            iContext = aContext;
            Initialise();
        }

        /// <summary>
        /// Subscribing here and unsubscribing in OnDetachedFromWindow keeps one handler per button
        /// across attach/detach cycles. Buttons that are absent from the layout are skipped.
        /// </summary>
        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();

            // Wire up structural +/- button click handlers
            var increaseButton = FindViewById<ImageButton>(Resource.Id.id_increase);
            if (increaseButton != null)
            {
                increaseButton.Click += OnVolumeIncreasePressed;
            }

            var decreaseButton = FindViewById<ImageButton>(Resource.Id.id_decrease);
            if (decreaseButton != null)
            {
                decreaseButton.Click += OnVolumeDecreasePressed;
            }
        }

        protected override void OnDetachedFromWindow()
        {
            // Unwire structural +/- button click handlers
            var increaseButton = FindViewById<ImageButton>(Resource.Id.id_increase);
            if (increaseButton != null)
            {
                increaseButton.Click -= OnVolumeIncreasePressed;
            }

            var decreaseButton = FindViewById<ImageButton>(Resource.Id.id_decrease);
            if (decreaseButton != null)
            {
                decreaseButton.Click -= OnVolumeDecreasePressed;
            }

            base.OnDetachedFromWindow();
        }

        public void SetListener(IRotaryControlListener aListener)
        {
            iListener = aListener;
        }

        /// <summary>
        /// Setting Pressed updates only the progress bar and dial children; the base property is
        /// not set.
        /// </summary>
        public override bool Pressed
        {
            set
            {
                TogglePressed(value);
            }
        }

        public override bool Enabled
        {
            set
            {
                ToggleEnabled(value);
            }
        }

        /// <summary>
        /// Setting State to true disables the child views. OnSingleTapUp flips the field directly,
        /// so it does not run this setter.
        /// </summary>
        public bool State
        {
            get
            {
                return iState;
            }

            set
            {
                iState = value;
                this.Enabled = !value;
            }
        }

        public uint Value { get; set; }
        public uint MaxValue { get; set; }

        public override bool OnTouchEvent(MotionEvent e)
        {
            // Up is checked before the detector because IOnGestureListener has no callback for
            // every finger lift. This clears the pressed look after drags as well as taps.
            if (e.Action == MotionEventActions.Up)
            {
                OnUp(e);
            }

            if (iGestureDetector.OnTouchEvent(e))
            {
                return true;
            }

            return base.OnTouchEvent(e);
        }

        private void TogglePressed(bool aPressed)
        {
            var progress = FindViewById<ProgressBar>(Resource.Id.id_progress);
            // FindViewById returns null if the layout lacks id_progress or id_dial, and the
            // assignment then throws.
            progress.Pressed = aPressed;

            FindViewById(Resource.Id.id_dial).Pressed = aPressed;
        }

        private void ToggleEnabled(bool aEnabled)
        {
            var progress = FindViewById<ProgressBar>(Resource.Id.id_progress);
            progress.Enabled = aEnabled;

            var text = FindViewById<TextView>(Resource.Id.id_text);
            text.Enabled = aEnabled;
        }

        private void OnUp(MotionEvent e)
        {
            Pressed = false;
        }

        public bool OnDown(MotionEvent e)
        {
            iDownX = e.GetX();
            iDownY = e.GetY();

            Pressed = true;

            iTracker.Start(iDownX, iDownY);

            return true;
        }

        public bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
        {
            return false;
        }

        public void OnLongPress(MotionEvent e)
        { }

        public bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
        {
            // e2 is the current finger position. The returned running angle rotates the handle so
            // it follows the finger.
            double angle = iTracker.TrackMove(e2.GetX(), e2.GetY(), iListener);
            FindViewById(Resource.Id.id_handle).Rotation = (float)angle;

            return true;
        }

        public void OnShowPress(MotionEvent e)
        { }

        public bool OnSingleTapUp(MotionEvent e)
        {
            // only toggle state if the user lifted their finger within the inner part of the control
            var dial = FindViewById(Resource.Id.id_dial);
            // The radius comes from the dial child's smaller side, while the tracker measures
            // distance from this control's own centre.
            iInnerRadius = Math.Min(dial.Width, dial.Height) / 2;

            if ((iTracker.IsWithinRadius(e.GetX(), e.GetY(), iInnerRadius))
                &&
                null != iListener)
            {
                iState = !iState;
                iListener.StateChanged(iState);
            }

            return true;
        }

        protected override void OnSizeChanged(int aWidth, int aHeight, int aOldWidth, int aOldHeight)
        {
            base.OnSizeChanged(aWidth, aHeight, aOldWidth, aOldHeight);

            iWidth = aWidth;
            iHeight = aHeight;

            // The tracker needs the real size to find the centre. Replacing it discards the
            // accumulated angle.
            iTracker = new RotaryTracker(iWidth, iHeight);
        }

        public void SetTextValue(string aText)
        {
            FindViewById<TextView>(Resource.Id.id_text).SetText(aText, TextView.BufferType.Normal);
        }

        private void Initialise()
        {
            iGestureDetector = new GestureDetector(Context, this);
            // iWidth and iHeight are still 0 here, so this tracker serves only until the first
            // OnSizeChanged.
            iTracker = new RotaryTracker(iWidth, iHeight);

            SetWillNotDraw(false);
        }

        private void OnVolumeIncreasePressed(object sender, EventArgs e)
        {
            var handle = FindViewById(Resource.Id.id_handle);
            // Rotates the handle by the fixed step and reports one step, matching one step's worth
            // of clockwise drag.
            handle.Rotation = (float)iTracker.StepUp();
            iListener?.IncrementStep();
        }

        private void OnVolumeDecreasePressed(object sender, EventArgs e)
        {
            var handle = FindViewById(Resource.Id.id_handle);
            handle.Rotation = (float)iTracker.StepDown();
            iListener?.DecrementStep();
        }
    }
}
