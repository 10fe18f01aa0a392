/*
 * Head holds the title and numeric status header sent with each response.
 */
namespace CyreTro.TuneIn
{
    public class Head : IHead
    {
        public string Title { get; set; }
        public int Status { get; set; }

        public override string ToString()
        {
            return $"Head ({Title} : {Status})";
        }
    }
}
