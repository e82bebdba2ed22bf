/*
 * Event data carrying one read-only string, used for progress byte counts and shutdown messages.
 */
using System;

namespace UpdateVersion
{

    public class StringEventArgs : EventArgs
    {
        private string text;

        public string Text
        {
            get { return text; }
        }

        public StringEventArgs(string text)
        {
            this.text = text;
        }
    }
}
