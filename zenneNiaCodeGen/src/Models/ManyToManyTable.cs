/*
 * Groups many-to-many joins in a dictionary keyed by string.
 */
using System;
using System.Collections.Generic;

namespace zenneNia.CodeGen.Models
{
    [Serializable]
    public class ManyToManyTable
    {
        /// <summary>
        /// Created inline, so it is never null on new instances; Add throws on duplicate keys.
        /// </summary>
        public Dictionary<string, ManyToManyJoin> JoinedTables = new Dictionary<string, ManyToManyJoin>();
    }
}
