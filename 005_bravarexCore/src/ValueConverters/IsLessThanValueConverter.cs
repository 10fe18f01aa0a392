using System;
using System.Globalization;
using MvvmCross.Converters;

namespace bravarex.Core.ValueConverters
{
    /// <summary>
    /// Predicate converter to decide whether a given number is less than a given reference number.
    /// </summary>
    public class IsLessThanValueConverter : MvxValueConverter<int, bool>
    {
        private readonly int reference;

        /// <summary>
        /// The reference is fixed at construction; the binding parameter is ignored.
        /// </summary>
        public IsLessThanValueConverter(int reference)
        {
            this.reference = reference;
        }

        protected override bool Convert(int value, Type targetType, object? parameter, CultureInfo culture)
        {
            // The comparison is strict, so a value equal to the reference gives false.
            return (value < this.reference) ? true : false;
        }   
    }
}
