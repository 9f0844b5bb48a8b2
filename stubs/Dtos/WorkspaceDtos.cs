// Stand-in for the Jazz SDK's com.ibm.team.filesystem.rest.client.workspace (the daemon's answers of the baseline and snapshot creation calls).
using com.ibm.team.filesystem.rest.client.sync;

namespace com.ibm.team.filesystem.rest.client.workspace
{
    /// <summary>Result of creating baselines.</summary>
    public class CreateBaselineResultDTO
    {
        public bool Cancelled { get; set; }
    }

    /// <summary>Result of creating a snapshot.</summary>
    public class CreateBaselineSetResultDTO
    {
        public BaselineSetDTO BaselineSet { get; set; }
    }
}
