/*
 * Collects three string sets for a partial deliver. Each starts empty, and because they are sets,
 * duplicate entries collapse to one.
 */
namespace com.ibm.team.filesystem.client.dilemma {
    using System;
    using System.Collections.Generic;
    using com.ibm.team.filesystem.client.rest.parameters;

    public class PartialDeliverDilemma {
        public HashSet<String> FileList { get; set; }
        public HashSet<String> AdditionList { get; set; }
        public HashSet<String> DeletionList { get; set; }

        public PartialDeliverDilemma() {
            FileList = new HashSet<String>();
            AdditionList = new HashSet<String>();
            DeletionList = new HashSet<String>();
        }
    }
}
