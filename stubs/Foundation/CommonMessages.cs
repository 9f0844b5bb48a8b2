// Stand-in for the Jazz SDK's com.ibm.team.foundation.ui.util.CommonMessages (shared UI strings).
namespace com.ibm.team.foundation.ui.util {

    public static class CommonMessages {
        public const string OPERATION_PROGRESS_MESSAGE = "Operation in progress...";
    }
}
