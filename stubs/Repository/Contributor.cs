// Stand-in for the Jazz SDK's com.ibm.team.repository.Contributor (a user of the repository, as the client sees it).
namespace com.ibm.team.repository {

    public class Contributor {
        public string ItemId { get; set; }
    }
}
