/*
 * Immutable action holding display text, an optional image key, a type string and the callback to
 * run when the action is chosen.
 */
using System;

namespace bravarex.Core.Common.ViewModels.Actions.Model
{
    internal class UiAction : IUiAction
    {
       
        /// <summary>
        /// Passes an empty image key, so HasImage is false.
        /// </summary>
        public UiAction(string text, string type, Action onSelectedAction) : this(text, string.Empty, type, onSelectedAction)
        { }
        
        public UiAction(string text, string imageKey, string type, Action onSelectedAction)
        {
            Text = text;
            Type = type;
            ImageKey = imageKey;
            SelectedAction = onSelectedAction;
        }

        public string Text { get; }
        
        public string ImageKey { get; }

        public string Type { get; }

        public bool HasImage => !string.IsNullOrEmpty(ImageKey);

        public Action SelectedAction { get; }
    }
}
