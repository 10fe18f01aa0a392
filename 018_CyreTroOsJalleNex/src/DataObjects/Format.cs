namespace CyreTro.Os.JalleNex.DataObjects
{
    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "9.10.46.0 (Newtonsoft.Json v9.0.0.0)")]
    public enum Format
    {
        [System.Runtime.Serialization.EnumMember(Value = "Summary")]
        Summary = 0,
    }
}
