/*
 * Maps string keys to integer counts, for saving with protobuf-net.
 */
using System;
using System.Collections.Generic;

using ProtoBuf;

namespace SaveData
{
    [Serializable]
    [ProtoContract]
    public class GameItemCountData
    {
        /// <summary>
        /// Tag 1 names this field in the saved data, so changing it breaks reading older saves.
        /// </summary>
        [ProtoMember(1)]
        public Dictionary<string, int> itemCounts = new Dictionary<string, int>();
    }
}
