/*
 * Declares the problem kinds and a bindable problem panel with a header, an optional icon, a
 * spinner, subtext and a list of solutions. It also declares an internal factory that turns a
 * reported problem into observable header updates and solution lists.
 */
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using CyreTro.Os.App;
using System;
using System.Collections.Generic;

namespace bravarex.Core.Browse.ViewModels.ProblemSolutions
{
    public enum EProblemType
    {
        /// <summary>
        /// As the first member, None is the enum's default value.
        /// </summary>
        None,
        EndpointError,
        EndpointUnavailable,
    }

    public interface IProblemSolutionsViewModel : IMvxViewModel, System.ComponentModel.INotifyPropertyChanged
    {
        string MediaEndpointId { get; }

        string ProblemHeader { get; }

        bool HasIcon { get; }

        string ProblemIcon { get; }

        bool HasSpinner { get; }

        bool HasSubtext { get; }

        string ProblemSubtext { get; }

        IReadOnlyList<ISolutionViewModel> Solutions { get; }

        IMvxCommand CommandNavigateRoot { get; }
    }

    internal interface ISolutionFactory : IDisposable
    {
        IObservable<HeaderUpdateInformation> HeaderInformation { get; }

        IObservable<IReadOnlyList<ISolutionViewModel>> Solutions { get; }

        /// <summary>
        /// This is the factory's input side; its results come back only through the two observables
        /// above.
        /// </summary>
        void OnProblemEncountered(EProblemType problemType);
    }
}
