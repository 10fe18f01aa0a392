/*
 * Navigation parameters that carry the products to register as ProductRegistrationInfo entries.
 */
using System.Collections.Generic;
using bravarex.Core.Common.ViewModels;
using garviZo.ResponseModels;

namespace bravarex.Core.Settings.ProductRegistration.ViewModels
{
    public interface IProductRegistrationViewModelParams : IBravarexViewModelParams
    {
        IList<ProductRegistrationInfo> ProductInfos { get; }
    }
}
