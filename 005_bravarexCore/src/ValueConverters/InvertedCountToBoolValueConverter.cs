/*
 * Returns true while a bound sequence holds no more items than a threshold index. The index is set
 * by the constructor and is 0 by default.
 */
using MvvmCross.Converters;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace bravarex.Core.ValueConverters
{
    public class InvertedCountToBoolValueConverter : MvxValueConverter<IEnumerable<object>, bool>
    {
        public InvertedCountToBoolValueConverter()
        {
            this.index = 0;
        }

        public InvertedCountToBoolValueConverter(int index)
        {
            this.index = index;
        }

        protected override bool Convert(IEnumerable<object> value, Type targetType, object? parameter, CultureInfo culture)
        {
            // Count() enumerates the whole sequence. With the default index 0 the result is true
            // only for an empty sequence; with index 2, a three-item list gives false.
            var count = value.Count();
            return count <= index ? true : false;
        }

        private readonly int index;
    }
}
