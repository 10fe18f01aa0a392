/*
 * Shows the error state of an endpoint: a header text, an icon or spinner, and a list of possible
 * solutions from a problem solutions view model. SolutionListAdapter binds each solution row's
 * resolve label and description, hiding whichever one the solution says it lacks.
 * EndpointProblemSolutionsView inflates the layout, and its property handlers refresh the header,
 * icon and list as the view model reports changes. Tapping a row goes through a command owned by
 * the fragment, which runs the tapped solution's own resolve command.
 */
using AndroidX.RecyclerView.Widget;
using Android.Views;
using Android.Widget;
using Android.OS;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.ProgressIndicator;
using bravarex.Core.Browse.ViewModels.ProblemSolutions;
using bravarex.Extensions;
using bravarex.ViewUtil;
using MvvmCross.Commands;
using System;
using System.ComponentModel;

namespace bravarex.Browse
{
    class SolutionListAdapter : PeldevioRecyclerViewAdapter<ISolutionViewModel>
    {
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.Inflate(Resource.Layout.endpoint_problem_solution_item, parent, false);
            view.SetOnClickListener(this);
            return new PeldevioRecyclerViewViewHolder(view);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var item = GetItemAt(position);
            // A null holder gives a null root view, and then nothing is bound.
            var rootview = holder?.ItemView;

            if (item != null && rootview != null)
            {
                var label = rootview.FindViewById<TextView>(Resource.Id.SolutionResolveLabel);

                if( label != null )
                {
                    // The text is assigned even when the label is hidden, so it is ready if
                    // HasResolveAction later turns true on a rebind.
                    label.Visibility = item.HasResolveAction ? ViewStates.Visible : ViewStates.Gone;
                    label.Text = item.ResolveActionText;
                }

                var description = rootview.FindViewById<TextView>(Resource.Id.SolutionDescriptionLabel);

                if( description != null )
                {
                    description.Visibility = item.HasDescription ? ViewStates.Visible : ViewStates.Gone;
                    description.Text = item.Description;
                }
            }
        }
    }

    class EndpointProblemSolutionsView : BaseFragment<IProblemSolutionsViewModel>
    {
        private TextView headerLabel;
        private RecyclerView solutionList;
        private SolutionListAdapter adapter;
        private ImageView problemIcon;
        private CircularProgressIndicator spinner;

        /// <summary>
        /// One command serves every row. Both execute and can-execute delegate to the tapped
        /// solution's CommandResolve, so row availability follows each solution.
        /// </summary>
        readonly MvxCommand<ISolutionViewModel> commandSolutionPressed = new MvxCommand<ISolutionViewModel>
            ( x => x.CommandResolve.Execute(), x => x.CommandResolve.CanExecute() );

        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.endpoint_problem_solutions, container, false);

            headerLabel = view.FindViewById<TextView>(Resource.Id.ProblemHeaderLabel);
            problemIcon = view.FindViewById<ImageView>(Resource.Id.ProblemIcon);
            spinner = view.FindViewById<CircularProgressIndicator>(Resource.Id.Spinner);

            solutionList = view.FindViewById<RecyclerView>(Resource.Id.ProblemSolutionList);
            solutionList.SetLayoutManager(new LinearLayoutManager(Context, LinearLayoutManager.Vertical, false));

            // A fresh adapter is made on each view creation and stays empty until
            // UpdateSolutionList assigns the collection.
            adapter = new SolutionListAdapter();
            solutionList.SetAdapter(adapter);

            return view;
        }

        protected override void RegisterPropertyChangeHandlers(System.Collections.Generic.IDictionary<string, Action> propertyChangeHandlers)
        {
            // The three icon-related properties share one handler because it reads HasSpinner,
            // HasIcon and ProblemIcon together.
            propertyChangeHandlers.Add("HasSpinner", UpdateHeaderIcon);
            propertyChangeHandlers.Add("ProblemIcon", UpdateHeaderIcon);
            propertyChangeHandlers.Add("HasIcon", UpdateHeaderIcon);
            propertyChangeHandlers.Add("ProblemHeader", UpdateHeader);
            propertyChangeHandlers.Add("Solutions", UpdateSolutionList);
        }

        private void UpdateHeaderIcon ()
        {
            if(spinner != null)
            {
                // Invisible rather than Gone keeps the header's layout space the same whether the
                // spinner, the icon or neither is showing.
                spinner.Visibility = ViewModel.HasSpinner ? ViewStates.Visible : ViewStates.Invisible;
            }

            if(problemIcon != null)
            {
                problemIcon.Visibility = ViewModel.HasIcon  ? ViewStates.Visible : ViewStates.Invisible;
                // The image path is applied even while the icon is hidden, with the default album
                // drawable as fallback.
                problemIcon.SetNewImagePath(ViewModel.ProblemIcon, false, Resource.Drawable.ui_icon_defaultalbum_24dp, Resource.Drawable.ui_icon_defaultalbum_24dp);
            }
        }

        private void UpdateHeader ()
        {
            if ( headerLabel != null )
            {
                headerLabel.Text = ViewModel.ProblemHeader;
            }
        }

        private void UpdateSolutionList ()
        {
            if(adapter != null)
            {
                adapter.Collection = ViewModel.Solutions;
                // Every update assigns the same fragment-owned command, so row taps keep working
                // after the collection is replaced.
                adapter.OnItemClickCommand = commandSolutionPressed;
            }
        }
    }
}
