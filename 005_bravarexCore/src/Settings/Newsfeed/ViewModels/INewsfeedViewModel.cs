/*
 * Exposes the news articles as a read-only list of concrete NewsArticleViewModel items, with a
 * command that receives the selected article.
 */
using System.Collections.Generic;
using bravarex.Core.Common.ViewModels;
using cyneLix;
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace bravarex.Core.Settings.Newsfeed.ViewModels
{
    public interface INewsfeedViewModel : IBravarexViewModel, IMvxViewModel
    {
        IReadOnlyList<NewsArticleViewModel> NewsArticles { get; }

        IMvxCommand<NewsArticleViewModel> CommandSelect { get; }
    }
}
