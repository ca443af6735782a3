/*
 * Holds a list of file resources and a next-page token string.
 */
using System.Collections.Generic;

namespace ZennoLix.Adapi20.Console {
    internal class JsonFileFind {
        public string nextPageToken;
        public List<JsonFileResource> items = new List<JsonFileResource>();
    }
}
