/*
 * Flag values for special navigation kinds, combinable bitwise.
 */
using System;

namespace bravarex.Core.Navigation
{
    [Flags]
    public enum ESpecialNavigationType
    {
        None = 0,
        Actions = 1,
        ActionList = 2,
        PinSelection = 4,
        /// <summary>
        /// ShowActions is 3, Actions (1) plus ActionList (2); ShowPinSelection is 5, Actions (1)
        /// plus PinSelection (4).
        /// </summary>
        ShowActions = 3,
        ShowPinSelection = 5,
        ShowSortingOptions = 8,
        ShowInformation = 16,
        ShowArtwork = 32,
        ShowArtist = 64
    }
}
