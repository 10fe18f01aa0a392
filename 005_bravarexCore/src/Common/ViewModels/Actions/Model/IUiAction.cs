/*
 * One selectable action: its text, an optional image key, a type string, and the delegate to run.
 */
using System;

namespace bravarex.Core.Common.ViewModels.Actions.Model
{
    public interface IUiAction
    {
        string Text { get; }

        bool HasImage { get; }

        string ImageKey { get; }

        string Type { get; }

        Action SelectedAction { get; }
    }
}
