/*
 * One key and value row; each of its two commands is paired with a bool, CanLink or CanSearch,
 * that a binding can read before offering the command.
 */
using MvvmCross.Commands;

namespace bravarex.Core.Common.ViewModels.Information
{
    public interface IInformationValue
    {
        string Key { get; }

        string Value { get; }

        bool CanLink { get; }

        IMvxCommand CommandLinkTo { get; }

        bool CanSearch { get; }

        IMvxCommand CommandSearch { get; }
    }
}
