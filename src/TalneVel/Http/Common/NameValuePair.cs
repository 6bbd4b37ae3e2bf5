/*
 * Holds one mutable name and value string pair, filled by the constructor or setters and read by
 * the getters, with no validation of either part.
 */
using System;

namespace TalneVel.Http.Common
{
    [Serializable]
    internal sealed class NameValuePair
    {
        private string m_name;
        private string m_value;

        /// <summary>
        /// Leaves both fields null until the setters are called.
        /// </summary>
        internal NameValuePair() { }

        internal NameValuePair(string name, string value)
        {
            this.m_name = name;
            this.m_value = value;
        }

        internal string GetName()
        {
            return this.m_name;
        }

        internal void SetName(string name)
        {
            this.m_name = name;
        }

        internal string GetValue()
        {
            return this.m_value;
        }

        internal void SetValue(string value)
        {
            this.m_value = value;
        }
    }
}
