using MvvmCross.Commands;

using meldaTo;

using CyreTro.Os.App;

using System;

namespace bravarex.Core.Common.ViewModels.Information
{
    /// <summary>
    /// Default implementation of <see cref="IInformationValue"/>.
    /// 
    /// Implements commands, if <see cref="linkToAction"/> and
    /// <see cref="searchAction"/> are not <c>null</c>.
    /// </summary>
    public class InformationValue : IInformationValue
    {
        /// <param name="key"><see cref="IInformationValue.Key"/></param>
        /// <param name="value"><see cref="IInformationValue.Value"/></param>
        /// <param name="linkToAction">
        /// If provided, lambda to be executed on invocation of <see cref="CommandLinkTo"/>.
        /// </param>
        /// <param name="searchAction">
        /// If provided, lambda to be executed on invocation of <see cref="CommandSearch"/>.
        /// </param>
        public InformationValue(string key,
                                string value,
                                Action linkToAction = null,
                                Action searchAction = null)
        {
            Key = key;
            Value = value;

            // A null action leaves the command null, and CanLink or CanSearch then reports false,
            // so the view can hide that option.
            CommandLinkTo = linkToAction != null ? new MvxCommand(linkToAction) : null;
            CommandSearch = searchAction != null ? new MvxCommand(searchAction) : null;
        }

        public string Key { get; }
        public string Value { get; }
        
        public bool CanLink => CommandLinkTo != null;
        public IMvxCommand CommandLinkTo { get; }
        
        public bool CanSearch => CommandSearch != null;
        public IMvxCommand CommandSearch { get; }
    }
}
