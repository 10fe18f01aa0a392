/*
 * Formats a room name with its listener count, using the room's grouping view model passed as the
 * binding parameter; IsMaster selects the master form, which may add a localised group label, or
 * the plain form that always appends the count.
 */
using bravarex.Core.House.ViewModels;
using MvvmCross;
using MvvmCross.Converters;
using CyreTro.Os.App;
using System;
using System.Globalization;


namespace bravarex.Core.ValueConverters.House
{
    public class RoomNameValueConverter : MvxValueConverter<string, string>
    {
        private readonly ILocalisedTextProvider tp;

        public RoomNameValueConverter()
            : this(null)
        {
        }

        public RoomNameValueConverter(ILocalisedTextProvider textProvider)
        {
            // With no provider given, one is resolved from the MvvmCross IoC container, so the
            // parameterless constructor needs that registration.
            this.tp = textProvider ?? Mvx.IoCProvider.Resolve<ILocalisedTextProvider>();
        }

        public bool IsMaster
        {
            get;
            set;
        }

        protected override string Convert(string value, Type targetType, object parameter, CultureInfo culture)
        {
            // A parameter that is not an IGroupingInfoViewModel becomes null, which ConvertUnboxed
            // asserts against.
            return ConvertUnboxed(value, IsMaster, parameter as IGroupingInfoViewModel, tp);
        }

        public static string ConvertUnboxed(string roomName, bool isMaster, IGroupingInfoViewModel viewModel, ILocalisedTextProvider textProvider)
        {
            Do.Assert(viewModel != null, "ViewModel must be passed");

            if (isMaster)
            {
                if (viewModel.IsGroupMaster)
                {
                    var groupText = textProvider.Text("House.Grouping.Group", "Group");

                    // A master that is not a grouped stream counts itself: 2 listeners shows
                    // "Kitchen <group text> (3)", while a grouped stream shows (2).
                    var numberOfListeners = viewModel.IsGroupedStream ? viewModel.NumberOfListeners : viewModel.NumberOfListeners + 1;

                    return $"{roomName} {groupText} ({numberOfListeners})";
                }

                if (viewModel.NumberOfListeners > 0)
                {
                    return $"{roomName} ({viewModel.NumberOfListeners})";
                }

                return roomName;
            }

            // The plain form shows the count even when it is zero, as in "Kitchen (0)".
            return $"{roomName} ({viewModel.NumberOfListeners})";
        }
    }
}
