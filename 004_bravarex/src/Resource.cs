/*
 * Exposes generated Android resource constants to this namespace as Resource.
 */
namespace bravarex;

public class Resource : _Microsoft.Android.Resource.Designer.ResourceConstant {}
