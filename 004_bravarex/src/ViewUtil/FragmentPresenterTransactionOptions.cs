/*
 * Immutable pair of optional animation resource ids for fragment transactions. Factory methods
 * give no animations, or matched slide pairs where entering from one side is paired with exiting
 * toward the other.
 */
namespace bravarex.ViewUtil
{
    internal class FragmentPresenterTransactionOptions
    {
        public FragmentPresenterTransactionOptions(int? enterAnimationId, int? exitAnimationId)
        {
            this.EnterAnimation = enterAnimationId;
            this.ExitAnimation = exitAnimationId;
        }

        public int? EnterAnimation { get; }

        public int? ExitAnimation { get; }

        /// <summary>
        /// Both ids are null, so neither an enter nor an exit animation is supplied.
        /// </summary>
        public static FragmentPresenterTransactionOptions None() => new FragmentPresenterTransactionOptions(null, null);

        public static FragmentPresenterTransactionOptions SlideInFromLeft() => new FragmentPresenterTransactionOptions(
            Resource.Animation.enter_left_transition,
            Resource.Animation.exit_right_transition);

        public static FragmentPresenterTransactionOptions SlideInFromRight() => new FragmentPresenterTransactionOptions(
            Resource.Animation.enter_right_transition,
            Resource.Animation.exit_left_transition);
    }
}
