/*
 * Produces string ids through a single parameterless method.
 */
namespace bravarex.Core.Common
{
    public interface ICacheIdFactory
    {
        string GetId();
    }
}
