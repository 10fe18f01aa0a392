/*
 * Platform side of review prompts: asks for an in-app rating or opens the store review page.
 */
namespace bravarex.Core.ReviewPrompt
{
    public interface IReviewPromptPresenter
    {
        void RequestAppRating();

        void OpenAppStoreReview();
    }
}
