// Stand-in of MvvmCross.Platforms.Android.Views (+Fragments): the start activity that runs the setup and the app start,
// and activities bound to a view model.
using System;
using System.Collections.Generic;
using Android.OS;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using MvvmCross.Platforms.Android.Core;
using MvvmCross.ViewModels;

namespace MvvmCross.Platforms.Android.Views
{
    public abstract class MvxStartActivity : AppCompatActivity
    {
        private readonly int iLayoutId;

        protected MvxStartActivity(int layoutId) { iLayoutId = layoutId; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(iLayoutId);
            MvxAndroidSetup.EnsureInitialized(ApplicationContext, GetType().Assembly);
        }

        protected override void OnResume()
        {
            base.OnResume();
            Mvx.IoCProvider.Resolve<IMvxAppStart>().Start();
        }
    }

    public abstract class MvxActivity : AppCompatActivity
    {
        internal static readonly Dictionary<Type, MvxViewModelRequest> Pending = new Dictionary<Type, MvxViewModelRequest>();
        internal static readonly List<MvxActivity> Started = new List<MvxActivity>();

        internal static MvxActivity Current => Started.Count == 0 ? null : Started[Started.Count - 1];

        internal abstract object DataContext { get; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            Started.Add(this);
            // The request is taken from a static table keyed by activity type, so a later request
            // for the same type replaces one not yet picked up. MvvmCross carries the request in
            // the intent's extras instead.
            if (Pending.Remove(GetType(), out var request)) SetViewModel(request);
            base.OnCreate(savedInstanceState);
        }

        protected override void OnDestroy()
        {
            Started.Remove(this);
            base.OnDestroy();
        }

        internal abstract void SetViewModel(MvxViewModelRequest aRequest);
    }

    public abstract class MvxActivity<TViewModel> : MvxActivity where TViewModel : class, IMvxViewModel
    {
        public TViewModel ViewModel { get; set; }

        internal override object DataContext => ViewModel;

        /// <summary>
        /// Only an instance request gives a view model here, and any other request leaves ViewModel
        /// null. MvvmCross would load a view model by its type in that case.
        /// </summary>
        internal override void SetViewModel(MvxViewModelRequest aRequest)
            => ViewModel = (aRequest as MvxViewModelInstanceRequest)?.ViewModelInstance as TViewModel;
    }
}

namespace MvvmCross.Platforms.Android.Views.Fragments
{
    public interface IMvxFragmentView
    {
        IMvxViewModel ViewModel { get; set; }
    }

    public static class MvxFragmentExtensions
    {
        public static Fragment ToFragment(this IMvxFragmentView fragmentView) => fragmentView as Fragment;
    }
}
