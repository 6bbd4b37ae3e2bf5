/*
 * PlatformHelper for web builds. It returns the user agent and page address given through its
 * setters, with empty strings when they are unset, and always returns an empty MAC address.
 */
using UnityEngine;

namespace TalneVel.Utils
{
    public class WebHelper : PlatformHelper
    {
        protected string userAgent;
        protected string pageAddress;

        internal bool behaviourAttached = false;

        /// <summary>
        /// Creates a WebGLConnector object carrying an UpdateBehaviour and passes it _giveUpDelay,
        /// the value 1, through SetDelay.
        /// </summary>
        internal void AttachBehaviour()
        {
            if (!behaviourAttached)
            {
                GameObject connectorObject = new GameObject("WebGLConnector", typeof(UpdateBehaviour));
                UpdateBehaviour connector = connectorObject.GetComponent<UpdateBehaviour>();
                connector.SetDelay(_giveUpDelay);
            }
        }

        static readonly float _giveUpDelay = 1;

        public override byte[] GetMacAddress()
        {
            return new byte[] { };
        }

        public override string GetUserAgent()
        {
            return userAgent == null ? string.Empty : userAgent;
        }
        internal void SetUserAgent(string userAgent)
        {
            this.userAgent = userAgent;
        }
        public override string GetPageAddress()
        {
            return pageAddress == null ? string.Empty : pageAddress;
        }
        internal void SetPageAddress(string pageAddress)
        {
            this.pageAddress = pageAddress;
        }
    }
}
