using System;

namespace com.ibm.team.filesystem.client
{
	/// <summary>
	/// EventArgs class carrying a copy file area
	/// </summary>
	public class CfaEventArgs : EventArgs
	{
		/// <summary>
		/// Set only in the constructor; null is passed through unchecked.
		/// </summary>
		readonly string copyFileArea;

		public CfaEventArgs(string cfa)
		{
			this.copyFileArea = cfa;
		}

        public string CopyFileArea
        {
            get
            {
                return this.copyFileArea;
            }
        }
	}
}
