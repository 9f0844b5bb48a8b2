// Stand-in for the Jazz SDK's com.ibm.team.filesystem.rest.client.lifecycle.core (the daemon's version check parameters and answer).

namespace com.ibm.team.filesystem.rest.client.lifecycle.core
{
    /// <summary>The version a client expects of one service interface.</summary>
    public class ServiceVersionParam
    {
        public string interfaceId;
        public string expectedVersion;
    }

    /// <summary>The versions a client expects of the daemon's service interfaces.</summary>
    public class ExpectedVersionParam
    {
        public ServiceVersionParam[] services;
    }

    /// <summary>The daemon's answer to the version check.</summary>
    public class CompatabilityDTO
    {
        public ServiceEntry[] Services { get; set; }
    }

    /// <summary>A service interface id with its compatibility.</summary>
    public class ServiceEntry
    {
        public string Key { get; set; }
        public ServiceCompatibilityDTO Value { get; set; }
    }

    /// <summary>Whether the installed version of a service interface is compatible with the expected one.</summary>
    public class ServiceCompatibilityDTO
    {
        public bool Compatible { get; set; }
        public string InstalledVersion { get; set; }
    }
}
