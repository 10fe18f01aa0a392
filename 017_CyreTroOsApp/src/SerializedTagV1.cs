/*
 * Holds only a tag's numeric Id, so tags can be written to and read from JSON by id.
 */
namespace CyreTro.Os.App
{
    internal class SerializedTagV1
    {
        public SerializedTagV1()
        {
        }

        public SerializedTagV1(ITag aTag)
        {
            Id = aTag.Id;
        }

        public uint Id { get; set; }
    }
}
