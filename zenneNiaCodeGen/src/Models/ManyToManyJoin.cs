/*
 * Serializable value record describing one many-to-many link: the join table, both joined tables,
 * their keys and property names.
 */
using System;

namespace zenneNia.CodeGen.Models
{
    [Serializable]
    public struct ManyToManyJoin
    {
        public string ManyToManyTableName;
        public string TableName;
        public string OtherTableName;
        public string PrimaryKey;
        public string OtherPrimaryKey;
        public string ManyToManyPropertyName;
        public string ThisJoinKey;
        public string OtherJoinKey;
        public string OtherPropertyName;
    }
}
