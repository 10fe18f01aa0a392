using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace bravarex.ViewUtil
{
    /// <summary>
    /// Provides a view model that switches between states.
    /// </summary>
    internal interface IStateSwitchingViewModel<TViewModelState> : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets the current state.
        /// </summary>
        TViewModelState State { get; }
    }

    /// <summary>
    /// Provides an interface to a host object using <see cref="PropertyChangedHelper"/>.
    /// </summary>
    /// <remarks>
    /// Used for type management and nothing else.
    /// Should not be used, in any way in your application.
    /// </remarks>
    internal interface IPropertyChangedHelperHost
    {
        /// <summary>
        /// Gets a value indicating if the host has a view.
        /// </summary>
        bool HasView { get; }
        /// <summary>
        /// Gets a value indicating if the host has a view model.
        /// </summary>
        bool HasViewModel { get; }
    }
}
