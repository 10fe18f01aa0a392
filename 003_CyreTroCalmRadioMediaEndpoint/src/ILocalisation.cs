namespace CyreTro.CalmRadio.MediaEndpoint
{
    /// <summary>
    /// The texts a session of the endpoint shows in the user's language; the endpoint needs none yet.
    /// </summary>
    public interface ILocalisation
    {
    }
}
