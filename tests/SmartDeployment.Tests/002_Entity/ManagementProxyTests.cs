using Xunit;

namespace SmartDeployment.Tests.Management
{
    /// <summary>
    /// ManagementProxy keeps its hosts in a static dictionary that is not safe across threads: the test classes that
    /// register hosts in it or connect through it run one after the other.
    /// </summary>
    [CollectionDefinition(Name)]
    public class ManagementProxyCollection
    {
        public const string Name = "ManagementProxy";
    }
}
