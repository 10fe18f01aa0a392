/*
 * Builds the payload for showing a view: a hint dictionary that says how to present it, paired
 * with the MvvmCross presentation hint to send when it closes. The builder's constructor always
 * writes Animation and tab_source. Each Set method then overwrites Type and its related keys and
 * replaces the close hint with the matching subclass, so the last such call wins. SetIsRootSegment
 * clears the close hint, so a later SetTab, SetModal, SetPopover or SetOnboarding is needed before
 * Build.
 */
using System;
using System.Collections.Generic;
using CyreTro.Os.App;

namespace bravarex.Core.Presentation
{
    /// <summary>
    /// Close hint chosen by SetTab, for tab presentations.
    /// </summary>
    public class NoCloseHint : BravarexPresentationHint
    {
        public NoCloseHint(string associatedTab, bool isRootSegment, string segment) : base(associatedTab, isRootSegment, segment) { }
    }

    /// <summary>
    /// Default close hint that the builder's constructor creates.
    /// </summary>
    public class CloseHint : BravarexPresentationHint
    {
        public CloseHint(string associatedTab, bool isRootSegment, string segment) : base(associatedTab, isRootSegment, segment) { }
    }

    public class BravarexPresentationHint : MvvmCross.ViewModels.MvxPresentationHint
    {
        /// <summary>
        /// The base hint gets a null bundle; all the data lives in these three properties.
        /// </summary>
        public BravarexPresentationHint(string associatedTab, bool isRootSegment, string segment) : base((MvvmCross.ViewModels.MvxBundle)null)
        {
            AssociatedTab = associatedTab;
            IsRootSegment = isRootSegment;
            Segment = segment;
        }

        public string AssociatedTab { get; }

        public bool IsRootSegment { get; }

        public string Segment { get; }
    }

    public class CloseModalHint : BravarexPresentationHint
    {
        /// <summary>
        /// Modal, onboarding and popover close hints pass an empty associated tab and carry their
        /// own source instead.
        /// </summary>
        public CloseModalHint(bool isRootSegment, string segment, string modalSource) : base(string.Empty, isRootSegment, segment)
        {
            this.ModalSource = modalSource;
        }

        /// <summary>
        /// The modal source of the modal that was displayed
        /// </summary>
        public string ModalSource { get; }
    }

    public class CloseOnboardingHint : BravarexPresentationHint
    {
        public CloseOnboardingHint(bool isRootSegment, string segment, string source) : base(string.Empty, isRootSegment, segment)
        {
            this.Source = source;
        }

        /// <summary>
        /// The modal source of the modal that was displayed
        /// </summary>
        public string Source { get; }
    }

    public class ClosePopoverHint : BravarexPresentationHint
    {
        public ClosePopoverHint(bool isRootSegment, string segment) : base(string.Empty, isRootSegment, segment) { }
    }

    /// <summary>
    /// Holds the builder's own dictionary instance, not a copy, so Set calls made on the builder
    /// after Build also change these hints.
    /// </summary>
    public class PresentationBundle
    {
        public PresentationBundle(IDictionary<string, string> presentationHint, BravarexPresentationHint closeHint)
        {
            this.PresentationHint = presentationHint;
            this.CloseHint = closeHint;
        }

        public BravarexPresentationHint CloseHint { get; }

        public IDictionary<string, string> PresentationHint { get; }
    }

    public class PresentationBundleBuilder
    {
        private string segment;
        private bool isRootSegment;
        private readonly string associatedTab;
        private readonly Dictionary<string, string> values;
        private BravarexPresentationHint closeHint;

        /// <summary>
        /// The bundle starts as a non-root segment with a plain CloseHint. This means a builder
        /// given no Set calls can still Build.
        /// </summary>
        public PresentationBundleBuilder(bool shouldAnimate, string associatedTab, string segment)
        {
            this.associatedTab = associatedTab;
            this.values = new Dictionary<string, string>();
            this.segment = segment;
            this.SetAnimation(shouldAnimate);
            this.SetAssociatedTab(associatedTab);
            this.isRootSegment = false;
            // Uses isRootSegment, which is false at this point.
            this.closeHint = new CloseHint(associatedTab, isRootSegment, segment);
        }

        public PresentationBundleBuilder SetTab(string tabId)
        {
            this.values["Type"] = "Tab";
            this.values["Id"] = tabId;
            // Tabs take tabId as their associated tab rather than the tab passed to the
            // constructor.
            this.closeHint = new NoCloseHint(tabId, this.isRootSegment, this.segment);
            return this;
        }

        public PresentationBundleBuilder SetIsRootSegment()
        {
            this.isRootSegment = true;
            // Nulling the hint means that SetIsRootSegment followed only by Build, or only by
            // SetMediaEndpoint, leaves no close hint. The other Set methods recreate the hint with
            // isRootSegment now true.
            this.closeHint = null;
            return this;
        }

        /// <summary>
        /// modalFlag is read back by ModalPresentationStyle; unknown flags are treated as Page
        /// there.
        /// </summary>
        public PresentationBundleBuilder SetModal(string modalSource, string modalFlag = "Page", string layerHint = "")
        {
            this.values["Type"] = "Modal";
            this.values["Modal_Source"] = modalSource;
            this.values["Modal"] = modalFlag;
            this.values["Layer_Hint"] = layerHint;
            this.closeHint = new CloseModalHint(this.isRootSegment, this.segment, modalSource);
            return this;
        }

        public PresentationBundleBuilder SetModalTransition(string modalTransitionFlag = "CoverVertical")
        {
            this.values["ModalTransition"] = modalTransitionFlag;
            return this;
        }

        public PresentationBundleBuilder SetPopover(string popoverSource)
        {
            this.values["Type"] = "Popover";
            this.values["Popover_Source"] = popoverSource;
            this.closeHint = new ClosePopoverHint(this.isRootSegment, segment);
            return this;
        }

        public PresentationBundleBuilder SetOnboarding(string source = "Onboarding")
        {
            this.values["Type"] = "Onboarding";
            this.closeHint = new CloseOnboardingHint(this.isRootSegment, this.segment, source);
            return this;
        }

        /// <summary>
        /// Leaves the close hint unchanged, so the earlier one, or null after SetIsRootSegment, is
        /// kept.
        /// </summary>
        public PresentationBundleBuilder SetMediaEndpoint(string mediaEndpointId)
        {
            this.values["Type"] = "mep";
            this.values["Id"] = mediaEndpointId;
            return this;
        }

        internal void SetAssociatedTab(string tabKey)
        {
            values["tab_source"] = tabKey;
        }

        private void SetAnimation(bool shouldAnimate)
        {
            var value = shouldAnimate ? "True" : "False";
            values["Animation"] = value;
        }

        /// <summary>
        /// Requires a non-null close hint; see SetIsRootSegment for the orders of calls that leave
        /// none.
        /// </summary>
        public PresentationBundle Build()
        {
            Do.Assert(closeHint != null,
                      $"CloseHint was null when build was called. Most likely 'SetIsRootSegment()' was called after other presentation setup methods. Please fix this.");

            return new PresentationBundle(this.values, this.closeHint);
        }
    }
}
