/*
 * Holds the review-prompt state as an immutable object: all nine fields are public readonly, so a
 * change means building a new instance, as the reducer does. The parameterless constructor gives a
 * starting state, and the nine-argument constructor serves both the reducer and Newtonsoft.Json
 * deserialization.
 */
using Newtonsoft.Json;

namespace bravarex.Core.ReviewPrompt.Store
{
    public class ReviewPromptState
    {
        /// <summary>
        /// Counts increment actions since the last reset; being a uint, it is never negative.
        /// </summary>
        public readonly uint ActionCount;
        public readonly bool UserHasRequestedOptOut;
        public readonly bool UserHasRequestedAskLater;
        public readonly string TrackedVersion;
        public readonly string LastVersionRated;
        public readonly string LastVersionReviewed;
        public readonly DateTime DateOfFirstRunForVersion;
        public readonly DateTime DateOfLastRatingPrompt;
        public readonly DateTime DateOfLastReviewPrompt;

        /// <summary>
        /// Starting state: zero count, both flags false, empty version strings, and a first-run
        /// date stamped with the current local time from DateTime.Now.
        /// </summary>
        public ReviewPromptState()
        {
            this.ActionCount = 0;
            this.UserHasRequestedOptOut = false;
            this.UserHasRequestedAskLater = false;
            this.TrackedVersion = string.Empty;
            this.LastVersionRated = string.Empty;
            this.LastVersionReviewed = string.Empty;
            this.DateOfFirstRunForVersion = DateTime.Now;
            this.DateOfLastRatingPrompt = DateTime.MinValue;
            this.DateOfLastRatingPrompt = DateTime.MinValue;
        }

        /// <summary>
        /// Json.NET calls this constructor, matching each parameter name to the JSON property of
        /// the same name regardless of case. A property missing from the JSON gets the parameter
        /// type's default, such as null for the strings.
        /// </summary>
        [JsonConstructor]
        public ReviewPromptState(uint actionCount,
                                 bool userHasRequestedOptOut,
                                 bool userHasRequestedAskLater,
                                 string trackedVersion,
                                 string lastVersionRated,
                                 string lastVersionReviewed,
                                 DateTime dateOfFirstRunForVersion,
                                 DateTime dateOfLastRatingPrompt,
                                 DateTime dateOfLastReviewPrompt)
        {
            this.ActionCount = actionCount;
            this.UserHasRequestedOptOut = userHasRequestedOptOut;
            this.UserHasRequestedAskLater = userHasRequestedAskLater;
            this.TrackedVersion = trackedVersion;
            this.LastVersionRated = lastVersionRated;
            this.LastVersionReviewed = lastVersionReviewed;
            this.DateOfFirstRunForVersion = dateOfFirstRunForVersion;
            this.DateOfLastRatingPrompt = dateOfLastRatingPrompt;
            this.DateOfLastReviewPrompt = dateOfLastReviewPrompt;
        }
    }
}
