// Stand-in for the host's plug-in framework: the attributes that describe a plug-in, the agent the
// host hands to it and the plug-in manager that finds the other plug-ins the host has loaded.
using Torritix.Client.Framework.Common;

namespace Torritix.Client.Framework.Common.Annotations
{
    /// <summary>
    /// Marks a class as a plug-in the host can load.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAttribute : Attribute
    {
        public PluginAttribute(string id, string name)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; }

        public string Name { get; }

        public string Version { get; set; }

        public string Description { get; set; }
    }

    /// <summary>
    /// Names a plug-in that must be loaded before the marked one.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class PluginRequiresAttribute : Attribute
    {
        public string Id { get; set; }
    }
}

namespace Torritix.Client.Framework.Common
{
    /// <summary>
    /// Where the plug-in manager looks for plug-ins.
    /// </summary>
    public enum PluginResolution
    {
        Local
    }

    /// <summary>
    /// Holds the plug-ins the host has loaded in this process.
    /// </summary>
    public class PluginManager
    {
        private readonly IReadOnlyList<object> _plugins;

        public PluginManager(IEnumerable<object> plugins)
        {
            _plugins = plugins.ToList();
        }

        /// <summary>
        /// Finds the loaded plug-ins that are of the given type; this host only loads local ones.
        /// </summary>
        public IEnumerable<T> FindPluginsByType<T>(PluginResolution resolution)
        {
            return _plugins.OfType<T>();
        }
    }
}

namespace Torritix.Client.Framework.Interfaces
{
    /// <summary>
    /// The host's agent, handed to each plug-in it builds.
    /// </summary>
    public interface IAgent
    {
    }

    /// <summary>
    /// An agent that gives access to the plug-in manager.
    /// </summary>
    public interface IPluginManagerExposer
    {
        PluginManager PluginManager { get; }
    }

    /// <summary>
    /// The agent of this host, holding the plug-ins it was made with.
    /// </summary>
    public class Agent : IAgent, IPluginManagerExposer
    {
        public Agent(params object[] plugins)
        {
            PluginManager = new PluginManager(plugins);
        }

        public PluginManager PluginManager { get; }
    }
}
