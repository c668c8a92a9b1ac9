// Stand-in for the host SDK's logging, helper base class and exceptions.
namespace Torritix.TechHub.Sdk.Common.Utilities.Logging
{
    /// <summary>
    /// The host's log; each call returns the log so that calls chain.
    /// </summary>
    public interface IDtpLog
    {
        IDtpLog Verbose(string message);

        IDtpLog Debug(string message);

        IDtpLog Debug(Exception exception, string message);

        IDtpLog Info(string message);

        IDtpLog Error(string message);
    }

    /// <summary>
    /// Writes "LEVEL [logId] message" lines to standard error.
    /// </summary>
    public class DtpLog : IDtpLog
    {
        private readonly string _logId;

        public DtpLog(string logId)
        {
            _logId = logId;
        }

        public IDtpLog Verbose(string message) => Write("VERBOSE", message);

        public IDtpLog Debug(string message) => Write("DEBUG", message);

        public IDtpLog Debug(Exception exception, string message) => Write("DEBUG", $"{message}: {exception}");

        public IDtpLog Info(string message) => Write("INFO", message);

        public IDtpLog Error(string message) => Write("ERROR", message);

        private IDtpLog Write(string level, string message)
        {
            Console.Error.WriteLine($"{level} [{_logId}] {message}");
            return this;
        }
    }
}

namespace Torritix.TechHub.Sdk.Common.Utilities.Helpers
{
    using Torritix.TechHub.Sdk.Common.Utilities.Logging;

    /// <summary>
    /// Base class of the SDK's helpers that are given the plug-in's log.
    /// </summary>
    public class DebugExProperty
    {
        public DebugExProperty(IDtpLog log)
        {
        }
    }
}

namespace Torritix.TechHub.Sdk.Exceptions
{
    /// <summary>
    /// Thrown when a plug-in that another requires cannot be found.
    /// </summary>
    public class UnavailablePluginDependencyException : Exception
    {
        public UnavailablePluginDependencyException(string message) : base(message)
        {
        }
    }
}
