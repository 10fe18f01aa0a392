/*
 * One selectable room in the grouping list. IsSelected is the only setter and IsGrouped is
 * read-only. The type raises both changing and changed notifications and is IDisposable.
 */
using MvvmCross.ViewModels;
using System;
using System.ComponentModel;

namespace bravarex.Core.House.ViewModels
{
    public interface IGroupableRoomViewModel : INotifyPropertyChanged, INotifyPropertyChanging, IMvxNotifyPropertyChanged, IDisposable
    {
        string Id { get; }

        string Name { get; }

        bool IsGrouped { get; }

        bool IsSelected { get; set; }

        string ProductImageUri { get; }
    }
}
