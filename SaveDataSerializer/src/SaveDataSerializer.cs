/*
 * Converts two save-data classes to and from the protobuf wire format through protobuf-net's
 * TypeModel hooks, which the runtime calls with a type key. Each class is stored as a repeated
 * field 1, and each dictionary entry is a nested message with the key string as field 1 and the
 * value as field 2. Serialize and Deserialize pick a class-level Write/Read overload by key, and
 * that overload calls the matching pair overload once per entry. For example, the counts {"coin":
 * 5} become one field-1 submessage that holds "coin" and 5.
 */
using SaveData;
using System;
using System.Collections.Generic;
using ProtoBuf;
using ProtoBuf.Meta;

public sealed class SaveDataSerializer : TypeModel
{
	/// <summary>
	/// A type's index in this array is the key that GetKeyImpl returns and that the Serialize and
	/// Deserialize switches expect, so the order here must match those cases.
	/// </summary>
	private readonly Type[] knownTypes = new Type[] { typeof(GameItemCountData), typeof(GameItemUnlockData), typeof(KeyValuePair<string, int>), typeof(KeyValuePair<string, bool>) };
	private static void Write(GameItemCountData obj, ProtoWriter writer)
	{
		// The exact-type test rejects subclasses, whose extra members this writer would drop.
		if (obj.GetType() != typeof(GameItemCountData)) ThrowUnexpectedSubtype(typeof(GameItemCountData), obj.GetType());
		var list = obj.itemCounts;
		// A null dictionary writes no fields at all.
		if (list != null)
		{
			foreach (var item in list)
			{
				ProtoWriter.WriteFieldHeader(1, WireType.String, writer);
				var token = ProtoWriter.StartSubItem(null, writer);
				Write(item, writer);
				ProtoWriter.EndSubItem(token, writer);
			}
		}
	}
	private static GameItemCountData Read(GameItemCountData obj, ProtoReader reader)
	{
		int field;
		// ReadFieldHeader returns 0 at the end of the current message, which ends the loop.
		while ((field = reader.ReadFieldHeader()) > 0)
		{
			if (field == 1)
			{
				// NoteObject registers the new instance with the reader before any of its content
				// is read.
				if (obj == null) ProtoReader.NoteObject(obj = new GameItemCountData(), reader);
				var list = obj.itemCounts;
				bool isNew = list == null;
				// Entries are added to an existing dictionary rather than replacing it. Adding a
				// key that is already present throws, as Dictionary does.
				if (isNew) list = new Dictionary<string, int>();
				var oldFieldNumber = reader.FieldNumber;
				do
				{
					var item = ProtoReader.StartSubItem(reader);
					var pair = Read(default(KeyValuePair<string, int>), reader);
					ProtoReader.EndSubItem(item, reader);
					((ICollection<KeyValuePair<string, int>>)list).Add(pair);
				}
				while (reader.TryReadFieldHeader(oldFieldNumber));
				if (isNew) obj.itemCounts = list;
			}
			else
			{
				if (obj == null) ProtoReader.NoteObject(obj = new GameItemCountData(), reader);
				reader.SkipField();
			}
		}
		// An empty message still yields a new instance, so the result is never null.
		if (obj == null) ProtoReader.NoteObject(obj = new GameItemCountData(), reader);
		return obj;
	}
	private static void Write(GameItemUnlockData obj, ProtoWriter writer)
	{
		if (obj.GetType() != typeof(GameItemUnlockData)) ThrowUnexpectedSubtype(typeof(GameItemUnlockData), obj.GetType());
		// Mirrors the count writer, but with boolean values.
		var list = obj.itemUnlocks;
		if (list != null)
		{
			foreach (var item in list)
			{
				ProtoWriter.WriteFieldHeader(1, WireType.String, writer);
				var token = ProtoWriter.StartSubItem(null, writer);
				Write(item, writer);
				ProtoWriter.EndSubItem(token, writer);
			}
		}
	}
	private static GameItemUnlockData Read(GameItemUnlockData obj, ProtoReader reader)
	{
		int field;
		while ((field = reader.ReadFieldHeader()) > 0)
		{
			if (field == 1)
			{
				if (obj == null) ProtoReader.NoteObject(obj = new GameItemUnlockData(), reader);
				var list = obj.itemUnlocks;
				bool isNew = list == null;
				// The same merge rules as the count reader apply: existing dictionaries are
				// extended, and a duplicate key throws.
				if (isNew) list = new Dictionary<string, bool>();
				var oldFieldNumber = reader.FieldNumber;
				do
				{
					var item = ProtoReader.StartSubItem(reader);
					var pair = Read(default(KeyValuePair<string, bool>), reader);
					ProtoReader.EndSubItem(item, reader);
					((ICollection<KeyValuePair<string, bool>>)list).Add(pair);
				}
				while (reader.TryReadFieldHeader(oldFieldNumber));
				if (isNew) obj.itemUnlocks = list;
			}
			else
			{
				if (obj == null) ProtoReader.NoteObject(obj = new GameItemUnlockData(), reader);
				reader.SkipField();
			}
		}
		if (obj == null) ProtoReader.NoteObject(obj = new GameItemUnlockData(), reader);
		return obj;
	}
	private static void Write(KeyValuePair<string, int> obj, ProtoWriter writer)
	{
		// A null key is omitted. The value is always written, even when it is 0.
		if (obj.Key != null)
		{
			ProtoWriter.WriteFieldHeader(1, WireType.String, writer);
			ProtoWriter.WriteString(obj.Key, writer);
		}
		ProtoWriter.WriteFieldHeader(2, WireType.Variant, writer);
		ProtoWriter.WriteInt32(obj.Value, writer);
	}
	private static KeyValuePair<string, int> Read(KeyValuePair<string, int> obj, ProtoReader reader)
	{
		// Reading starts from the passed-in pair, so fields that are absent keep those values.
		string k = obj.Key;
		int v = obj.Value;
		while (reader.ReadFieldHeader() > 0)
		{
			switch (reader.FieldNumber)
			{
				case 1:
					// If the read string is null, the earlier key is kept. When a field repeats,
					// the last occurrence wins.
					k = reader.ReadString() ?? k;
					break;
				case 2:
					v = reader.ReadInt32();
					break;
				default:
					reader.SkipField();
					break;
			}
		}
		return new KeyValuePair<string, int>(k, v);
	}
	private static void Write(KeyValuePair<string, bool> obj, ProtoWriter writer)
	{
		// A null key is omitted, while false is still written.
		if (obj.Key != null)
		{
			ProtoWriter.WriteFieldHeader(1, WireType.String, writer);
			ProtoWriter.WriteString(obj.Key, writer);
		}
		ProtoWriter.WriteFieldHeader(2, WireType.Variant, writer);
		ProtoWriter.WriteBoolean(obj.Value, writer);
	}
	private static KeyValuePair<string, bool> Read(KeyValuePair<string, bool> obj, ProtoReader reader)
	{
		string k = obj.Key;
		bool v = obj.Value;
		while (reader.ReadFieldHeader() > 0)
		{
			switch (reader.FieldNumber)
			{
				case 1:
					k = reader.ReadString() ?? k;
					break;
				case 2:
					v = reader.ReadBoolean();
					break;
				default:
					reader.SkipField();
					break;
			}
		}
		return new KeyValuePair<string, bool>(k, v);
	}
	protected override int GetKeyImpl(Type type)
	=> Array.IndexOf(knownTypes, type);
	protected override void Serialize(int key, object value, ProtoWriter dest)
	{
		// Keys that are not known fall through, and nothing is written.
		switch (key)
		{
			case 0: Write((GameItemCountData)value, dest); break;
			case 1: Write((GameItemUnlockData)value, dest); break;
			case 2: Write((KeyValuePair<string, int>)value, dest); break;
			case 3: Write((KeyValuePair<string, bool>)value, dest); break;
		}
	}
	protected override object Deserialize(int key, object value, ProtoReader source)
	{
		switch (key)
		{
			case 0: return Read((GameItemCountData)value, source);
			case 1: return Read((GameItemUnlockData)value, source);
			case 2: return ReadStringInt32Pair(value, source);
			case 3: return ReadStringBooleanPair(value, source);
			// Keys that are not known yield null.
			default: return null;
		}
	}
	internal static object ReadStringInt32Pair(object value, ProtoReader source)
	{
		// A null object cannot be unboxed to a struct, so a missing value is read into the default
		// pair: a null key and 0.
		if (value != null) return Read((KeyValuePair<string, int>)value, source);
		return Read(default(KeyValuePair<string, int>), source);
	}
	internal static object ReadStringBooleanPair(object value, ProtoReader source)
	{
		// Likewise, a null value is read into a default pair: a null key and false.
		if (value != null) return Read((KeyValuePair<string, bool>)value, source);
		return Read(default(KeyValuePair<string, bool>), source);
	}
}
