/*
 * Describes one news article: its numeric ID, message, link URI and whether it has been
 * acknowledged.
 */
using System;
using bravarex.Core.Common.ViewModels;
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace bravarex.Core.Settings.Newsfeed.ViewModels
{
    public interface INewsArticleViewModel : IBravarexViewModel, IMvxViewModel
    {
        uint Id { get; }

        string Message { get; }

        string Uri { get; }

        bool Acknowledged { get; }
    }
}
