namespace CyreTro.Os.JalleNex.DataObjects
{
    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "9.10.46.0 (Newtonsoft.Json v9.0.0.0)")]
    public enum AssociatedDeviceCategory
    {
        [System.Runtime.Serialization.EnumMember(Value = "user")]
        User = 0,
    }
}
