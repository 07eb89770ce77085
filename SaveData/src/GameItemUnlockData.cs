/*
 * Maps string keys to unlock flags, for saving with protobuf-net.
 */
using System;
using System.Collections.Generic;

using ProtoBuf;

namespace SaveData
{
    [Serializable]
    [ProtoContract]
    public class GameItemUnlockData
    {
        /// <summary>
        /// Tag 1 identifies this map in protobuf output and must stay stable across saves.
        /// </summary>
        [ProtoMember(1)]
        public Dictionary<string, bool> itemUnlocks = new Dictionary<string, bool>();
    }
}
