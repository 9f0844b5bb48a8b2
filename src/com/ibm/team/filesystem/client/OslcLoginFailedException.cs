/*
 * Exception carrying the URL, consumer repository and optional item URL of a failed login, so a
 * handler can tell which connection was refused.
 */
using System;

namespace com.ibm.team.filesystem.client
{
    public class OslcLoginFailedException : Exception
    {
        public string URL { get; private set; }
        public string ConsumerRepo { get; private set; }
        public string itemURL { get; private set; }

        public OslcLoginFailedException(string url, string consumerRepo, string itemURL)
        {
            this.URL = url;
            this.ConsumerRepo = consumerRepo;
            this.itemURL = itemURL;
        }
        /// <summary>
        /// The two-argument form stores an empty item URL rather than null.
        /// </summary>
        public OslcLoginFailedException(string url, string consumerRepo) : this(url, consumerRepo, string.Empty)
        {
        }
    }
}
