/*
 * Base class for one row in the settings menu. Title, item type and command are fixed at
 * construction, while subclasses set the badge count and warning flag, which raise change
 * notifications through SetProperty.
 */
using System;
using MvvmCross.Commands;
using MvvmCross.ViewModels;


namespace bravarex.Core.Settings;

public abstract class SettingsMenuItemBase : MvxViewModel, ISettingsMenuItem
{
    /// <summary>
    /// Defaults the item type to Navigates.
    /// </summary>
    public SettingsMenuItemBase(string title, IMvxCommand command)
    : this(title, ESettingsMenuItemType.Navigates, command)
    {
    }

    public SettingsMenuItemBase(        
        string title, 
        ESettingsMenuItemType itemType, 
        IMvxCommand command)
    {
        Title = title;
        ItemType = itemType;
        Command = command;
    }

    
    public string Title { get; }
    public ESettingsMenuItemType ItemType { get; }

    public IMvxCommand Command { get; }

    private uint badgeCount;
    public uint BadgeCount
    {
        get => badgeCount;
        protected set => SetProperty(ref badgeCount, value);
    }

    private bool showWarningImage;
    public bool ShowWarningImage
    {
        get => showWarningImage;
        protected set => SetProperty(ref showWarningImage, value);
    }

    /// <summary>
    /// Subclasses release their resources by overriding Dispose(bool); SettingsViewModel calls
    /// Dispose on every item in its list when it is disposed.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
    }
}
