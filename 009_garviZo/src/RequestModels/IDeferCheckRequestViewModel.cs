/*
 * Shared setter so either deferral request can receive the serial numbers.
 */
using System.Collections.Generic;

namespace garviZo.RequestModels
{
    public interface IDeferCheckRequestViewModel
    {
        List<string> SerialNumbers { set; }
    }
}
