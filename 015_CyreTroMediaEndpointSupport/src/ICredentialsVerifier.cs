using System;
using System.Threading.Tasks;

namespace CyreTro.MediaEndpoint.Support
{
    /// <summary>
    /// This interface defines a mechanism for verifying if a username/password combination is valid. As such,
    /// no matter what implementation we use, they should all have at least username and password in their
    /// <see cref="Verify"/> methods as parameters. 
    /// </summary>
    public interface ICredentialsVerifier : IDisposable
    {
        /// <summary>
        /// Verifies whether or not a username/password combination is valid for an implemented endpoint. As
        /// verification often takes a while, this method returns a <see cref="Task{TResult}"/>, whose
        /// return value determines if the credentials are valid. The result of this method is guaranteed to be
        /// non-null.
        /// </summary>
        /// <param name="username">The username to test.</param>
        /// <param name="password">The password to test.</param>
        /// <returns>A <see cref="Task{TResult}"/> that resolves to a boolean, where true means that the
        /// credentials are valid.</returns>
        Task<bool> Verify(string username, string password);
    }
}
