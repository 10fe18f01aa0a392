/*
 * Reads presentation hints, held as a string-to-string dictionary, using the keys that
 * PresentationBundleBuilder writes. It turns them into type checks, source lookups and modal
 * styles. The Is checks share one pattern: a null dictionary or a missing key gives false, and the
 * value must match exactly, including case. The two source getters index the dictionary directly.
 */
using System;
using System.Collections.Generic;
using CyreTro.Os.App;

namespace bravarex.Core.Presentation
{
    public static class BundleExtensions
    {
        /// <summary>
        /// True only for the exact string "True", which is what the builder's SetAnimation writes;
        /// "False" or any other text gives false.
        /// </summary>
        public static bool ShouldAnimate(this IDictionary<string, string> hints)
        {
            return hints != null
                && hints.ContainsKey("Animation")
                && hints["Animation"] == "True";

        }

        public static bool IsMainTab(this IDictionary<string, string> hints)
        {
            return hints != null
                && hints.ContainsKey("Type")
                && hints["Type"] == "Tab";
        }

        /// <summary>
        /// "mep" is the Type value that the builder's SetMediaEndpoint writes.
        /// </summary>
        public static bool IsStreamingService(this IDictionary<string, string> hints)
        {
            return hints != null
                && hints.ContainsKey("Type")
                && hints["Type"] == "mep";
        }

        public static bool IsModal(this IDictionary<string, string> hints)
        {
            return hints != null
                && hints.ContainsKey("Type")
                && hints["Type"] == "Modal";
        }

        /// <summary>
        /// Has no null or key check, so the hints must be non-null and must contain Modal_Source,
        /// as SetModal guarantees.
        /// </summary>
        public static string GetModalSource(this IDictionary<string, string> hints)
        {
            return hints["Modal_Source"];
        }

        /// <summary>
        /// Precondition: the hints must be non-null and contain Popover_Source, which SetPopover
        /// writes.
        /// </summary>
        public static string GetPopoverSource(this IDictionary<string, string> hints)
        {
            return hints["Popover_Source"];
        }

        public static bool IsOnboarding(this IDictionary<string, string> hints)
        {
            return hints != null
                && hints.ContainsKey("Type")
                && hints["Type"] == "Onboarding";
        }

        /// <summary>
        /// A null dictionary, a missing "Modal" key or an unknown value all give Page. For example,
        /// "HalfHeight" maps to HalfHeightPage, and SetModal's default flag "Page" maps to Page.
        /// </summary>
        public static EModalPresentationStyle ModalPresentationStyle(this IDictionary<string, string> hints)
        {
            string modalHint = null;
            if (hints == null
                || !hints.TryGetValue("Modal", out modalHint))
            {
                return EModalPresentationStyle.Page;
            }

            switch (modalHint)
            {
                case "Form":
                    return EModalPresentationStyle.Form;
                case "Page":
                    return EModalPresentationStyle.Page;
                case "HalfHeight":
                    return EModalPresentationStyle.HalfHeightPage;
                case "HalfOrFullHeight":
                    return EModalPresentationStyle.HalfOrFullHeightPage;
                case "Inline":
                    return EModalPresentationStyle.Inline;
                case "InlineFullscreen":
                    return EModalPresentationStyle.InlineFullscreen;
                case "Custom":
                    return EModalPresentationStyle.Custom;
                default:
                    return EModalPresentationStyle.Page;
            }

        }
        /// <summary>
        /// Only three values are recognised. Note that "Page" maps to CrossDisolve. Anything else,
        /// including SetModalTransition's default "CoverVertical", falls through to CoverVertical.
        /// </summary>
        public static EModalTransitionStyle ModalTransitionStyle(this IDictionary<string, string> hints)
        {
            string modalTransition = null;
            if (hints == null
                || !hints.TryGetValue("ModalTransition", out modalTransition))
            {
                return EModalTransitionStyle.CoverVertical;
            }

            if (modalTransition == "FlipHorizontal")
            {
                return EModalTransitionStyle.FlipHorizontal;
            }
            else if (modalTransition == "Page")
            {
                return EModalTransitionStyle.CrossDisolve;
            }
            else if (modalTransition == "PartialCurl")
            {
                return EModalTransitionStyle.PartialCurl;
            }

            return EModalTransitionStyle.CoverVertical;
        }

        public static bool IsPopover(this IDictionary<string, string> hints)
        {
            return hints != null
                && hints.ContainsKey("Type")
                && hints["Type"] == "Popover";
        }

        /// <summary>
        /// Returns the "No-Tab" marker when the hints are null or lack tab_source. Bundles from the
        /// builder always carry this key, because its constructor sets it.
        /// </summary>
        public static string GetSourceTab(this IDictionary<string, string> hints)
        {
            if (hints == null)
            {
                return "No-Tab";
            }

            if (!hints.ContainsKey("tab_source"))
            {
                return "No-Tab";
            }

            return hints["tab_source"];
        }

    }
}
