/*
 * Typed view over a JSON dictionary record for one trap: each property reads its key (id, loc, rm,
 * lvl) with GetString or GetInt and writes it through the indexer.
 */
using UnityEngine;
using Clicker.Core;

namespace AppServer
{
    public sealed class Trap : JsonObjectDict
    {
        public Trap()
            : base(4)
        {
        }

        public string id { get { return GetString("id"); } set { this["id"] = value; } }
        public int loc { get { return GetInt("loc"); } set { this["loc"] = value; } }
        public int rm { get { return GetInt("rm"); } set { this["rm"] = value; } }
        public int lvl { get { return GetInt("lvl"); } set { this["lvl"] = value; } }
    }
}
