/*
 * Binding converter that yields true when a view-model state differs from a given value, by
 * running ViewModelStateToBoolValueConverter with that value and negating its result.
 */
using MvvmCross.Converters;
using System;
using System.Globalization;

namespace bravarex.Core.ValueConverters.Browse
{
    public class InvertedViewModelStateToBoolValueConverter<TViewModelState> : MvxValueConverter<TViewModelState, bool> where TViewModelState : IComparable
    {
        private readonly ViewModelStateToBoolValueConverter<TViewModelState> converter;

        /// <summary>
        /// The value given here is the only one for which Convert returns false.
        /// </summary>
        public InvertedViewModelStateToBoolValueConverter(TViewModelState unexpectedValue)
        {
            this.converter = new ViewModelStateToBoolValueConverter<TViewModelState>(unexpectedValue);
        }

        protected override bool Convert(TViewModelState value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)converter.Convert(value, targetType, parameter, culture);
        }
    }
}
