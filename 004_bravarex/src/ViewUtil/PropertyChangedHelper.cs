using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace bravarex.ViewUtil
{
    // Helper class to allow you easily register callbacks for property changed events
    // fired by observable objects.
    //
    // Using this class you can optionally register a reusable callback that will be fired
    // whenever you call RaiseAllPropertiesChanged this basically just short circuits our ability
    // to output many duplicate lines in our views when you want something
    // to always update its UI independet of the specific properties it is observing (i.E onAppear/onDisappear in SwiftUI)
    internal class PropertyChangedHelper
    {
        public PropertyChangedHelper(IPropertyChangedHelperHost host)
        {
            this.host = host;
            propertyChangeHandlers = new Dictionary<string, Action>();
        }


        // Exposed so that during construction of a view you can register property change handlers
        public IDictionary<string, Action> PropertyChangeHandlers => propertyChangeHandlers;

        // Subscribed onto the view model's property changed event.
        // Will perform the reaction if the view is still connected.
        public void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes that arrive after the view or view model is gone are dropped, so handlers
            // may assume both exist.
            if (!host.HasView || !host.HasViewModel)
            {
                return;
            }

            // An empty property name means every property changed, which is the
            // INotifyPropertyChanged convention, so all registered handlers run.
            if (e.PropertyName == null || e.PropertyName == kAllPropertiesChanged)
            {
                foreach (var handler in propertyChangeHandlers.Values)
                {
                    handler();
                }
            }
            else if (propertyChangeHandlers.TryGetValue(e.PropertyName, out var handler))
            {
                handler();
            }
        }

        // Raises the special all properties changed event.
        // Can be used to trigger update on recyclerview cells etc,
        // without going over the process of duplicating many lines in our adapter
        public void RaiseAllPropertiesChanged()
        {
            // Goes through the same host check as real events, so nothing happens while the host
            // lacks a view or a view model.
            OnViewModelPropertyChanged(this, new PropertyChangedEventArgs(kAllPropertiesChanged));
        }

        public void ValidateHandlers()
        {
        }

        /// <summary>
        /// The empty name is shared with the INotifyPropertyChanged "all changed" convention, so a
        /// view model raising it also runs every handler.
        /// </summary>
        private static readonly string kAllPropertiesChanged = String.Empty;

        private readonly IPropertyChangedHelperHost host;
        private readonly Dictionary<string, Action> propertyChangeHandlers;
    }
}
