/*
 * Records user actions that may lead to a review prompt and takes the user's answers: leave a
 * review, later, decline or never.
 */
namespace bravarex.Core.ReviewPrompt
{
    public interface IReviewPromptManager
    {
        void RecordUserActionAndPromptReviewIfAppropriate();

        void UserRequestedToLeaveReview();

        void AskMeLater();

        void ReviewFeedbackDeclined();

        void DontAskAgain();
    }
}
