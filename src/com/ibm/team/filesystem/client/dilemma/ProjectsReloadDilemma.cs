/*
 * Plain holder for a nullable user choice and a list of project files; both start null until set.
 */
namespace com.ibm.team.filesystem.client.dilemma {
    using System;
    using System.Collections.Generic;
    using com.ibm.team.filesystem.client.resources;
	
    using com.ibm.team.filesystem.rest.client.core;

    public class ProjectsReloadDilemma {

        public bool? UserChoice { get; set; }
        public IList<String> ProjectFiles { get; set; }
    }
}
