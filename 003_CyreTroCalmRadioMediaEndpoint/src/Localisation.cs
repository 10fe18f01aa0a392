/*
 * Localisation implementation with no members; its constructor does nothing.
 */
namespace CyreTro.CalmRadio.MediaEndpoint
{
    public class Localisation : ILocalisation
    {
        public Localisation()
        {
        }
    }
}
