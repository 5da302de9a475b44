/*
 * A short-name entry: ShortName and Name, plus the base record fields.
 */
using Newtonsoft.Json;

namespace SelleVex.Dictionaries
{
    public class ElementShortAP : AbstractElement
    {
        public string ShortName { get; internal set; }

        public string Name { get; set; }
    }
}
