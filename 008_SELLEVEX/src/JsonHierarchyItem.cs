/*
 * Tree node for showing JSON. A key-only node is built from its caption alone. A key/value pair
 * node has IsPair set and both parts stored trimmed. Each node has a command that copies its value
 * to the clipboard.
 */
using DravoLio;
using System;
using System.Windows;

namespace SELLEVEX
{
    public class JsonHierarchyItem
        : BaseHierarchyItem
    {
        private string _JKey;
        private string _JValue;
        private bool _IsPair;



        public System.Windows.Input.ICommand CopyNodeValueCommand
        {
            get;
        }



        public JsonHierarchyItem(string caption)
            : base(caption)
        {
            CopyNodeValueCommand = new EdRelayCommand(x => CopyNodeValue());
            // Key-only nodes leave JValue null, so their copy command does nothing.
            JKey = caption?.Trim();
        }

        /// <summary>
        /// The base caption is built before trimming, so a null jvalue turns "id " into the caption
        /// "id", while JValue stays null.
        /// </summary>
        public JsonHierarchyItem(string jkey, string jvalue)
            : base(jkey + " " + jvalue)
        {
            CopyNodeValueCommand = new EdRelayCommand(x => CopyNodeValue());
            JKey = jkey?.Trim();
            JValue = jvalue?.Trim();
            IsPair = true;
        }



        #region /// С В О Й С Т В А ///

        public string JKey
        {
            get { return _JKey; }
            set { SetPropertyCustom(ref _JKey, value); }
        }

        public string JValue
        {
            get { return _JValue; }
            set { SetPropertyCustom(ref _JValue, value); }
        }

        public bool IsPair
        {
            get { return _IsPair; }
            set { SetPropertyCustom(ref _IsPair, value); }
        }
        #endregion



        /// <summary>
        /// Returns without touching the clipboard when there is no value. Clipboard.SetText needs
        /// an STA thread, which is where the UI thread invokes commands.
        /// </summary>
        private void CopyNodeValue()
        {
            if (string.IsNullOrEmpty(JValue)) return;
            Clipboard.SetText(JValue);
        }
    }
}
