/*
 * Supplies the fallback SCM preferences, which always report that sandbox listening should be
 * enabled.
 */
namespace com.ibm.team.filesystem.client {
    using com.ibm.team.filesystem.rest.client.changeset;
    using com.ibm.team.filesystem.rest.client.core;
        
	public class DefaultScmPreferences : IScmPreferences
	{
		public bool ShouldEnableSandboxListening() {
			return true;
		}
	}
}
