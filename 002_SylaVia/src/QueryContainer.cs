/*
 * Holds one query string, which only the constructor sets and which stays read-only afterwards.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SylaVia {
    public sealed class QueryContainer {
        public QueryContainer(string query) {
            this.query = query;
        }
        public string query { get;  }
        public List<string> variables { get;  }
    }
}
