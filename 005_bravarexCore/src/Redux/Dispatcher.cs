/*
 * Signature of one dispatch step; middleware wraps one Dispatcher in another.
 */
namespace Redux
{
    public delegate IAction Dispatcher(IAction action);
}
