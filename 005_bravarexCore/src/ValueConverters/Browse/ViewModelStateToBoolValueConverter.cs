/*
 * Binding converter that maps a view-model state to true when it compares equal to the value given
 * at construction, and to false otherwise.
 */
using MvvmCross.Converters;
using System;
using System.Globalization;

namespace bravarex.Core.ValueConverters.Browse
{
    public class ViewModelStateToBoolValueConverter<TViewModelState> : MvxValueConverter<TViewModelState, bool> where TViewModelState : IComparable
    {
        private readonly TViewModelState expectedValue;

        public ViewModelStateToBoolValueConverter(TViewModelState expectedValue)
        {
            this.expectedValue = expectedValue;
        }

        protected override bool Convert(TViewModelState value, Type targetType, object parameter, CultureInfo culture)
        {
            // Equality is CompareTo returning 0; a null reference value throws here because
            // CompareTo is called on it.
            return value.CompareTo(expectedValue) == 0;
        }
    }
}
