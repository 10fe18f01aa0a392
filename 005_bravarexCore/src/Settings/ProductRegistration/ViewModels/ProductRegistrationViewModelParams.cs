/*
 * Carries the list of product registration entries together with the source handler and route
 * segment that go to the base parameters, so a view model receives all three values in one object.
 */
using System.Collections.Generic;

using garviZo.ResponseModels;

using bravarex.Core.Common.ViewModels;


namespace bravarex.Core.Settings.ProductRegistration.ViewModels
{
    public class ProductRegistrationViewModelParams
    : BravarexViewModelParams
    , IProductRegistrationViewModelParams
    {
        public ProductRegistrationViewModelParams(
            string sourceHandler,
            string routeSegment,
            IList<ProductRegistrationInfo> productInfos)
            : base(sourceHandler, routeSegment)
        {
            ProductInfos = productInfos;
        }

        public IList<ProductRegistrationInfo> ProductInfos { get; }
}
}
