// Stand-in for the host platform's logger, exception, hosting and web-API assemblies, which cannot
// be had: only the members that the extension calls.
namespace Matrix42.Common
{
    using System;

    /// <summary>
    /// The host's logger.
    /// </summary>
    public interface ILog
    {
        /// <summary>
        /// Logs an error message.
        /// </summary>
        void Error(string message);

        /// <summary>
        /// Logs an error message with the exception that caused it.
        /// </summary>
        void Error(string message, Exception exception);
    }

    /// <summary>
    /// A logger that writes to the console.
    /// </summary>
    public class ConsoleLog : ILog
    {
        /// <inheritdoc />
        public void Error(string message)
        {
            Console.Error.WriteLine("ERROR " + message);
        }

        /// <inheritdoc />
        public void Error(string message, Exception exception)
        {
            Console.Error.WriteLine("ERROR " + message + Environment.NewLine + exception);
        }
    }

    /// <summary>
    /// The exception that the host shows to its users.
    /// </summary>
    public class PandoraException : Exception
    {
        /// <summary>
        /// Creates the exception with its message.
        /// </summary>
        public PandoraException(string message)
            : base(message)
        {
        }
    }
}

namespace Matrix42.Hosting.Contracts
{
    /// <summary>
    /// The host's dependency resolver, handed to the controller; nothing is called on it.
    /// </summary>
    public interface IDependencyResolver
    {
    }
}

namespace Matrix42.Services.WebApi.Common
{
    // Nothing of this namespace is used; a type in it lets a referencing project import it.
    internal static class NamespaceMarker
    {
    }
}
