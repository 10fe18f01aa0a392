// Stand-in of Android's resource table: maps the app's generated Resource ids to names and reads values and layouts from its Resources/ folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Android.Content.Res
{
    internal static class ResourceTable
    {
        private static readonly Dictionary<string, string> kKinds = new Dictionary<string, string>
        {
            ["Layout"] = "layout", ["Id"] = "id", ["String"] = "string", ["Drawable"] = "drawable", ["Color"] = "color",
            ["Dimension"] = "dimen", ["Style"] = "style", ["Animation"] = "anim", ["Integer"] = "integer",
            ["Attribute"] = "attr", ["Menu"] = "menu", ["Mipmap"] = "mipmap"
        };

        private static readonly Lazy<Table> sTable = new Lazy<Table>(Load);

        public static string Folder => Path.Combine(AppContext.BaseDirectory, "Resources");

        public static int GetId(string aName, string aKind) => sTable.Value.Ids.TryGetValue((aKind, aName.Replace('.', '_')), out var id) ? id : 0;

        public static (string Kind, string Name) GetName(int aId)
            => sTable.Value.Names.TryGetValue(aId, out var name) ? name : throw new Resources.NotFoundException("Resource ID #0x" + aId.ToString("x"));

        public static string GetValue(int aId)
        {
            var (kind, name) = GetName(aId);
            return sTable.Value.Values.TryGetValue((kind, name), out var value) ? value : throw new Resources.NotFoundException(kind + "/" + name);
        }

        // Follows "@kind/name" references to the value they name.
        public static string Resolve(string aValue)
        {
            while (aValue != null && aValue.StartsWith("@") && aValue.Contains('/'))
            {
                var parts = aValue.TrimStart('@', '+').Split('/');
                if (!sTable.Value.Values.TryGetValue((parts[0], parts[1]), out aValue)) return null;
            }
            return aValue;
        }

        public static XElement Layout(int aId) => XDocument.Load(Path.Combine(Folder, "layout", GetName(aId).Name + ".xml")).Root;

        public static XElement Menu(int aId) => XDocument.Load(Path.Combine(Folder, "menu", GetName(aId).Name + ".xml")).Root;

        public static float Dimension(string aValue)
        {
            // Only the leading number is read and the unit dropped, so "16dp" gives 16; Android's
            // GetDimension turns dp and sp into pixels.
            var number = new string(aValue.TakeWhile(c => char.IsDigit(c) || c == '.' || c == '-').ToArray());
            return float.Parse(number, CultureInfo.InvariantCulture);
        }

        public static int Colour(string aValue)
        {
            var hex = aValue.TrimStart('#');
            var argb = uint.Parse(hex, NumberStyles.HexNumber);
            return (int)(hex.Length <= 6 ? argb | 0xFF000000 : argb);
        }

        private sealed class Table
        {
            public readonly Dictionary<(string, string), int> Ids = new Dictionary<(string, string), int>();
            public readonly Dictionary<int, (string, string)> Names = new Dictionary<int, (string, string)>();
            public readonly Dictionary<(string, string), string> Values = new Dictionary<(string, string), string>();
        }

        private static Table Load()
        {
            var table = new Table();
            var constants = AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => a.GetType("_Microsoft.Android.Resource.Designer.ResourceConstant", false))
                .Where(t => t != null).Append(typeof(Android.Resource));
            foreach (var nested in constants.SelectMany(t => t.GetNestedTypes()))
            {
                if (!kKinds.TryGetValue(nested.Name, out var kind)) continue;
                foreach (var field in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                {
                    var id = (int)field.GetValue(null);
                    table.Ids[(kind, field.Name)] = id;
                    table.Names[id] = (kind, field.Name);
                }
            }
            // Only the unqualified values folder is read; Android also picks qualified ones such
            // as values-night by the device's configuration.
            var values = Path.Combine(Folder, "values");
            foreach (var file in Directory.Exists(values) ? Directory.GetFiles(values, "*.xml") : Array.Empty<string>())
            {
                foreach (var element in XDocument.Load(file).Root.Elements())
                {
                    var kind = element.Name.LocalName == "item" ? (string)element.Attribute("type") : element.Name.LocalName;
                    // Only \', \" and \n are unescaped and inner whitespace is kept, whereas
                    // Android also handles other escapes and collapses runs of whitespace in
                    // unquoted strings.
                    table.Values[(kind, ((string)element.Attribute("name")).Replace('.', '_'))] = element.Value.Trim().Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\n", "\n");
                }
            }
            return table;
        }
    }
}
