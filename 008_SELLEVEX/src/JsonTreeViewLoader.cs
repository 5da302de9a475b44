/*
 * Turns a JSON object into a tree of JsonHierarchyItem nodes for display, recursing through
 * objects, arrays and values. Every node is also appended to FullItems in the order it is created.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace SELLEVEX
{
    public class JsonTreeViewLoader
    {
        /// <summary>
        /// FullItems is never cleared, so repeated ToHierarchy calls keep adding to it.
        /// </summary>
        public List<JsonHierarchyItem> FullItems { get; set; }

        public JsonTreeViewLoader()
        {
            FullItems = new List<JsonHierarchyItem>();
        }

        /// <summary>
        /// Blank input adds nothing. JObject.Parse requires an object at the top level, so a JSON
        /// array or bare value throws. The whole object becomes a child named 'JSON' of rootNode.
        /// </summary>
        public void ToHierarchy(JsonHierarchyItem rootNode, string json)
        {
            if (string.IsNullOrWhiteSpace(json))
                return;

            var jo = JObject.Parse(json);
            AddObjectNodes(jo, "JSON", rootNode);
        }

        public void AddObjectNodes(JObject jObject, string nodeName, JsonHierarchyItem parentNode)
        {
            var newNode = new JsonHierarchyItem(nodeName);
            newNode.Parent = parentNode;
            FullItems.Add(newNode);
            parentNode.Childs.Add(newNode);

            foreach (var p in jObject.Properties())
            {
                AddTokenNodes(p.Value, p.Name, newNode);
            }
        }

        private void AddTokenNodes(JToken jToken, string nodeName, JsonHierarchyItem parentNode)
        {
            if (jToken is JValue jValue)
            {
                // A leaf is labelled with the property name and a colon and carries the value as
                // text; a JSON null gives null text.
                var valueNode = new JsonHierarchyItem(nodeName + ":", jValue.Value?.ToString());
                valueNode.Parent = parentNode;
                FullItems.Add(valueNode);
                parentNode.Childs.Add(valueNode);
            }
            else if (jToken is JArray jArray)
            {
                AddArrayNodes(jArray, nodeName, parentNode);
            }
            else if (jToken is JObject jObject)
            {
                AddObjectNodes(jObject, nodeName, parentNode);
            }
        }

        private void AddArrayNodes(JArray jArray, string nodeName, JsonHierarchyItem parentNode)
        {
            var newNode = new JsonHierarchyItem(nodeName);
            newNode.Parent = parentNode;
            FullItems.Add(newNode);
            parentNode.Childs.Add(newNode);

            for (int i = 0; i < jArray.Count; i++)
            {
                // Elements are named by index. For example, {"a":[1,{"b":2}]} gives node a with
                // children '[0]:' holding 1 and '[1]', which holds 'b:' with 2.
                AddTokenNodes(jArray[i], $"[{i}]", newNode);
            }
        }
    }
}
