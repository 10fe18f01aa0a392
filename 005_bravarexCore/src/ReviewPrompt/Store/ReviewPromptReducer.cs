/*
 * Defines the review-prompt actions and a reducer that turns a ReviewPromptState plus one action
 * into the next state. Each action class carries at most one new value. Reduce matches the
 * action's runtime type and hands it to a private helper that builds a fresh ReviewPromptState,
 * copying eight fields from the old state and replacing the ninth. States are never mutated, so
 * the previous state object stays valid after a reduction. PrepareForStartup, and actions the
 * switch does not recognise, return the incoming state object itself.
 */
using Core.Common.Redux;
using Redux;

namespace bravarex.Core.ReviewPrompt.Store
{
    /// <summary>
    /// Carries no data; the reducer sets ActionCount back to zero and copies every other field.
    /// </summary>
    public class ReviewPromptResetActionCount : IAction
    {
        public ReviewPromptResetActionCount() { }
    }

    /// <summary>
    /// Carries no data; each dispatch raises ActionCount by one in the reducer.
    /// </summary>
    public class ReviewPromptIncrementActionCount : IAction
    {
        public ReviewPromptIncrementActionCount() { }
    }

    /// <summary>
    /// Carries the value that replaces UserHasRequestedOptOut; unlike the other value-carrying
    /// actions, it exposes that value as a get-only property rather than a readonly field.
    /// </summary>
    public class ReviewPromptSetUserHasRequestedOptOut : IAction
    {
        public bool NewValue { get; }

        public ReviewPromptSetUserHasRequestedOptOut(bool newValue)
        {
            this.NewValue = newValue;
        }
    }

    public class ReviewPromptSetUserHasRequestedAskLater : IAction
    {
        public readonly bool NewValue;

        public ReviewPromptSetUserHasRequestedAskLater(bool newValue)
        {
            this.NewValue = newValue;
        }
    }

    /// <summary>
    /// The string is copied into TrackedVersion as given; neither this action nor the reducer
    /// checks it for null or empty.
    /// </summary>
    public class ReviewPromptSetTrackedVersion : IAction
    {
        public readonly string NewValue;

        public ReviewPromptSetTrackedVersion(string newValue)
        {
            this.NewValue = newValue;
        }
    }

    public class ReviewPromptSetLastVersionRated : IAction
    {
        public readonly string NewValue;

        public ReviewPromptSetLastVersionRated(string newValue)
        {
            this.NewValue = newValue;
        }
    }

    public class ReviewPromptSetLastVersionReviewed : IAction
    {
        public readonly string NewValue;

        public ReviewPromptSetLastVersionReviewed(string newValue)
        {
            this.NewValue = newValue;
        }
    }

    /// <summary>
    /// The DateTime is stored as given, with its Kind untouched; the default state fills this field
    /// from DateTime.Now, which is a local time.
    /// </summary>
    public class ReviewPromptSetDateOfFirstRunForVersion : IAction
    {
        public readonly DateTime NewValue;

        public ReviewPromptSetDateOfFirstRunForVersion(DateTime newValue)
        {
            this.NewValue = newValue;
        }
    }

    public class ReviewPromptSetDateOfLastRatingPrompt : IAction
    {
        public readonly DateTime NewValue;

        public ReviewPromptSetDateOfLastRatingPrompt(DateTime newValue)
        {
            this.NewValue = newValue;
        }
    }

    public class ReviewPromptSetDateOfLastReviewPrompt : IAction
    {
        public readonly DateTime NewValue;

        public ReviewPromptSetDateOfLastReviewPrompt(DateTime newValue)
        {
            this.NewValue = newValue;
        }
    }


    internal class ReviewPromptReducer
    {
        /// <summary>
        /// Cases are tried top to bottom by runtime type, and none of the action classes shown here
        /// derive from one another, so their order does not change the outcome. A null action
        /// matches no type pattern and falls through to the default branch.
        /// </summary>
        public ReviewPromptState Reduce(ReviewPromptState state, IAction action)
        {
            switch (action)
            {
                case PrepareForStartup prepareForStartup:
                    return PrepareForStartup(state, prepareForStartup);
                case ReviewPromptResetActionCount resetActionCount:
                    return ResetActionCount(state, resetActionCount);
                case ReviewPromptIncrementActionCount incrementActionCount:
                    return IncrementActionCount(state, incrementActionCount);
                case ReviewPromptSetUserHasRequestedOptOut setUserOptedOut:
                    return SetUserHasRequestedOptOut(state, setUserOptedOut);
                case ReviewPromptSetUserHasRequestedAskLater setUserAskLater:
                    return SetUserHasRequestedAskLater(state, setUserAskLater);
                case ReviewPromptSetTrackedVersion setTrackedVersion:
                    return SetTrackedVersion(state, setTrackedVersion);
                case ReviewPromptSetLastVersionRated setLastVersionRated:
                    return SetLastVersionRated(state, setLastVersionRated);
                case ReviewPromptSetLastVersionReviewed setLastVersionReviewed:
                    return SetLastVersionReviewed(state, setLastVersionReviewed);
                case ReviewPromptSetDateOfFirstRunForVersion setDateOfFirstRun:
                    return SetDateOfFirstRunForVersion(state, setDateOfFirstRun);
                case ReviewPromptSetDateOfLastRatingPrompt setDateOfLastRatingPrompt:
                    return SetDateOfLastRatingPrompt(state, setDateOfLastRatingPrompt);
                case ReviewPromptSetDateOfLastReviewPrompt setDateOfLastReviewPrompt:
                    return SetDateOfLastReviewPrompt(state, setDateOfLastReviewPrompt);
                // The same instance comes back, so comparing the result to the input by reference
                // shows that nothing changed.
                default:
                    return state;
            }
        }

        /// <summary>
        /// Startup needs no change to this state, so the state passes through as the same object;
        /// the method is static because it reads no instance data.
        /// </summary>
        private static ReviewPromptState PrepareForStartup(ReviewPromptState state, PrepareForStartup action)
        {
            return state;
        }

        /// <summary>
        /// Only ActionCount changes. For example, a state with count 7 and opt-out true becomes
        /// count 0 with opt-out still true, and the versions and dates are kept.
        /// </summary>
        private ReviewPromptState ResetActionCount(ReviewPromptState state, ReviewPromptResetActionCount action)
        {
            return new ReviewPromptState(0,
                state.UserHasRequestedOptOut,
                state.UserHasRequestedAskLater,
                state.TrackedVersion,
                state.LastVersionRated,
                state.LastVersionReviewed,
                state.DateOfFirstRunForVersion,
                state.DateOfLastRatingPrompt,
                state.DateOfLastReviewPrompt);
        }

        /// <summary>
        /// Adds one to ActionCount, so 4 becomes 5 and all other fields are carried across. Unless
        /// the build enables overflow checking, uint.MaxValue wraps to 0 rather than throwing.
        /// </summary>
        private ReviewPromptState IncrementActionCount(ReviewPromptState state, ReviewPromptIncrementActionCount action)
        {
            return new ReviewPromptState(state.ActionCount + 1,
                state.UserHasRequestedOptOut,
                state.UserHasRequestedAskLater,
                state.TrackedVersion,
                state.LastVersionRated,
                state.LastVersionReviewed,
                state.DateOfFirstRunForVersion,
                state.DateOfLastRatingPrompt,
                state.DateOfLastReviewPrompt);
        }

        /// <summary>
        /// The constructor takes its nine arguments by position, so the new value must sit in the
        /// second slot. Swapping it with the adjacent ask-later bool would compile but set the
        /// wrong flag.
        /// </summary>
        private ReviewPromptState SetUserHasRequestedOptOut(ReviewPromptState state, ReviewPromptSetUserHasRequestedOptOut action)
        {
            return new ReviewPromptState(state.ActionCount,
                action.NewValue,
                state.UserHasRequestedAskLater,
                state.TrackedVersion,
                state.LastVersionRated,
                state.LastVersionReviewed,
                state.DateOfFirstRunForVersion,
                state.DateOfLastRatingPrompt,
                state.DateOfLastReviewPrompt);
        }

        /// <summary>
        /// The new value goes in the third slot, right after the opt-out bool; both are bools, so a
        /// misplaced argument still compiles.
        /// </summary>
        private ReviewPromptState SetUserHasRequestedAskLater(ReviewPromptState state, ReviewPromptSetUserHasRequestedAskLater action)
        {
            return new ReviewPromptState(state.ActionCount,
                state.UserHasRequestedOptOut,
                action.NewValue,
                state.TrackedVersion,
                state.LastVersionRated,
                state.LastVersionReviewed,
                state.DateOfFirstRunForVersion,
                state.DateOfLastRatingPrompt,
                state.DateOfLastReviewPrompt);
        }

        /// <summary>
        /// Replaces TrackedVersion only. ActionCount and the dates are left as they were, so
        /// clearing them on a version change takes their own actions.
        /// </summary>
        private ReviewPromptState SetTrackedVersion(ReviewPromptState state, ReviewPromptSetTrackedVersion action)
        {
            return new ReviewPromptState(state.ActionCount,
                state.UserHasRequestedOptOut,
                state.UserHasRequestedAskLater,
                action.NewValue,
                state.LastVersionRated,
                state.LastVersionReviewed,
                state.DateOfFirstRunForVersion,
                state.DateOfLastRatingPrompt,
                state.DateOfLastReviewPrompt);
        }

        /// <summary>
        /// The new value fills the fifth slot, between TrackedVersion and LastVersionReviewed; all
        /// three are strings, so the compiler cannot catch a mix-up.
        /// </summary>
        private ReviewPromptState SetLastVersionRated(ReviewPromptState state, ReviewPromptSetLastVersionRated action)
        {
            return new ReviewPromptState(state.ActionCount,
                state.UserHasRequestedOptOut,
                state.UserHasRequestedAskLater,
                state.TrackedVersion,
                action.NewValue,
                state.LastVersionReviewed,
                state.DateOfFirstRunForVersion,
                state.DateOfLastRatingPrompt,
                state.DateOfLastReviewPrompt);
        }

        /// <summary>
        /// The new value fills the sixth slot, the last of the three adjacent string parameters.
        /// </summary>
        private ReviewPromptState SetLastVersionReviewed(ReviewPromptState state, ReviewPromptSetLastVersionReviewed action)
        {
            return new ReviewPromptState(state.ActionCount,
                state.UserHasRequestedOptOut,
                state.UserHasRequestedAskLater,
                state.TrackedVersion,
                state.LastVersionRated,
                action.NewValue,
                state.DateOfFirstRunForVersion,
                state.DateOfLastRatingPrompt,
                state.DateOfLastReviewPrompt);
        }

        /// <summary>
        /// The new date fills the seventh slot, the first of three adjacent DateTime parameters
        /// whose order the compiler cannot check.
        /// </summary>
        private ReviewPromptState SetDateOfFirstRunForVersion(ReviewPromptState state, ReviewPromptSetDateOfFirstRunForVersion action)
        {
            return new ReviewPromptState(state.ActionCount,
                state.UserHasRequestedOptOut,
                state.UserHasRequestedAskLater,
                state.TrackedVersion,
                state.LastVersionRated,
                state.LastVersionReviewed,
                action.NewValue,
                state.DateOfLastRatingPrompt,
                state.DateOfLastReviewPrompt);
        }

        /// <summary>
        /// The new date fills the eighth slot, between the first-run date and the last
        /// review-prompt date.
        /// </summary>
        private ReviewPromptState SetDateOfLastRatingPrompt(ReviewPromptState state, ReviewPromptSetDateOfLastRatingPrompt action)
        {
            return new ReviewPromptState(state.ActionCount,
                state.UserHasRequestedOptOut,
                state.UserHasRequestedAskLater,
                state.TrackedVersion,
                state.LastVersionRated,
                state.LastVersionReviewed,
                state.DateOfFirstRunForVersion,
                action.NewValue,
                state.DateOfLastReviewPrompt);
        }

        /// <summary>
        /// The new date fills the ninth and final slot; every other field is copied unchanged.
        /// </summary>
        private ReviewPromptState SetDateOfLastReviewPrompt(ReviewPromptState state, ReviewPromptSetDateOfLastReviewPrompt action)
        {
            return new ReviewPromptState(state.ActionCount,
                state.UserHasRequestedOptOut,
                state.UserHasRequestedAskLater,
                state.TrackedVersion,
                state.LastVersionRated,
                state.LastVersionReviewed,
                state.DateOfFirstRunForVersion,
                state.DateOfLastRatingPrompt,
                action.NewValue);
        }
    }
}
