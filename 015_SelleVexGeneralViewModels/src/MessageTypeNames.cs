/*
 * Maps three MessageType values to Russian display labels, building the dictionary on first access
 * and returning that same instance on every later call.
 */
using System.Collections.Generic;
using SelleVex.Enumerates;

namespace SelleVex.GeneralViewModels
{
    static class MessageTypeNames
    {
        private static Dictionary<MessageType, string> _MessageTypeDictionary;
        public static Dictionary<MessageType, string> MessageTypeDictionary
        {
            get
            {
                if (_MessageTypeDictionary == null)
                {
                    // Capacity 3 matches the three entries added below.
                    _MessageTypeDictionary = new Dictionary<MessageType, string>(3);
                    // Add throws on a duplicate key, so each MessageType may appear only once
                    // here.
                    _MessageTypeDictionary.Add(MessageType.Document, "документ");
                    _MessageTypeDictionary.Add(MessageType.AddDocuments, "доп. материалы");
                    _MessageTypeDictionary.Add(MessageType.DocumentAnswer, "документ-ответ");
                }
                return _MessageTypeDictionary;
            }
        }
    }
}
