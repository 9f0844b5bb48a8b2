// Stand-in for the Jazz SDK's com.ibm.team.foundation.core.locking.TimedLock (a Monitor lock taken with a timeout).
using System;
using System.Threading;

namespace com.ibm.team.foundation.core.locking {

    /// <summary>Tries to lock <c>obj</c> for at most <c>timeoutMs</c>; Dispose releases the lock if it was taken.</summary>
    public class TimedLock<T> : IDisposable where T : class {
        private readonly T obj;
        private bool hasLock;

        public TimedLock(T obj, int timeoutMs) {
            if (obj == null) {
                throw new ArgumentNullException("obj");
            }
            this.obj = obj;
            hasLock = Monitor.TryEnter(obj, timeoutMs);
        }

        public bool HasLock {
            get { return hasLock; }
        }

        public void Dispose() {
            if (hasLock) {
                hasLock = false;
                Monitor.Exit(obj);
            }
        }
    }
}
