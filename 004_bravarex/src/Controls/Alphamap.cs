using System;
using Android.Content;
using Android.Util;
using Android.Views;

namespace bravarex.Controls
{
    // The alphamap: a strip of index characters beside a list. Touching or dragging along it asks the
    // delegate to jump to the character under the finger.
    public class Alphamap : View
    {
        // One entry per index position, in order; the delegate's index list has one item position for each.
        private const string kCharacters = "#ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        private IAlphamapDelegate iDelegate;
        private int iLastIndex = -1;

        public Alphamap(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs)
        {
        }

        public void SetDelegate(IAlphamapDelegate aDelegate)
        {
            iDelegate = aDelegate;
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            if (iDelegate == null || Height <= 0)
            {
                return false;
            }
            if (e.Action == MotionEventActions.Down)
            {
                iLastIndex = -1;
            }
            var index = Math.Clamp((int)(e.GetY() / Height * kCharacters.Length), 0, kCharacters.Length - 1);
            // A drag within one character's band asks for the jump once.
            if (index != iLastIndex)
            {
                iLastIndex = index;
                iDelegate.OnAlphamapJumpRequested(index, kCharacters.Substring(index, 1));
            }
            return true;
        }
    }

    // The handle the user drags along the alphamap.
    public class AlphamapHandle : View
    {
        public AlphamapHandle(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs)
        {
        }
    }
}
