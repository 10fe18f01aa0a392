using MvvmCross.Converters;
using System;
using System.Collections;
using System.Globalization;

namespace bravarex.Core.ValueConverters
{
    /// <summary>
    /// Predicate converter to decide whether a given collection contains the given number of items.
    /// </summary>
    public class IsCollectionEmptyValueConverter : MvxValueConverter<ICollection, bool> 
    {
        /// <summary>
        /// Returns true for a null collection as well as an empty one, so bound views treat a
        /// missing list as empty.
        /// </summary>
        protected override bool Convert(ICollection? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (null == value || value.Count == 0)
            {
                return true;
            }

            return false;
        }
    }
}
