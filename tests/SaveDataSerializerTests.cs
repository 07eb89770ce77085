/*
 * Round-trip tests for SaveDataSerializer on the item count and unlock save types and on single
 * key-value pairs. Each test writes through Save to a byte array and reads back through Load. One
 * test checks that the bytes work with protobuf-net's own Serializer in both directions. Other
 * cases cover empty input, loading into an existing object, duplicate keys and unknown fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ProtoBuf;
using SaveData;
using Xunit;

public class SaveDataSerializerTests
{
	/// <summary>
	/// One serializer instance is shared by every helper call within a test.
	/// </summary>
	private readonly SaveDataSerializer model = new SaveDataSerializer();

	private byte[] Save(object value)
	{
		var stream = new MemoryStream();
		model.Serialize(stream, value);
		return stream.ToArray();
	}

	/// <summary>
	/// When into is given, the returned object must be that same instance; with the default value a
	/// new T comes back.
	/// </summary>
	private T Load<T>(byte[] bytes, T into = default(T))
		=> (T)model.Deserialize(new MemoryStream(bytes), into, typeof(T));

	[Fact]
	public void CountsSaveAndLoad()
	{
		var data = new GameItemCountData();
		data.itemCounts["sword"] = 3;
		// A zero count is included so the equality check shows zero-valued entries survive the
		// round trip.
		data.itemCounts["shield"] = 0;
		data.itemCounts["potion"] = 12;

		Assert.Equal(data.itemCounts, Load<GameItemCountData>(Save(data)).itemCounts);
	}

	[Fact]
	public void UnlocksSaveAndLoad()
	{
		var data = new GameItemUnlockData();
		data.itemUnlocks["map"] = true;
		// A false unlock is included for the same reason as the zero count above.
		data.itemUnlocks["key"] = false;

		Assert.Equal(data.itemUnlocks, Load<GameItemUnlockData>(Save(data)).itemUnlocks);
	}

	[Fact]
	public void SingleEntriesSaveAndLoad()
	{
		var count = new KeyValuePair<string, int>("gold", 250);
		var unlock = new KeyValuePair<string, bool>("door", true);

		Assert.Equal(count, Load<KeyValuePair<string, int>>(Save(count)));
		Assert.Equal(unlock, Load<KeyValuePair<string, bool>>(Save(unlock)));
	}

	[Fact]
	public void BytesMatchProtobufNetSerializer()
	{
		var counts = new GameItemCountData();
		counts.itemCounts["sword"] = 3;
		counts.itemCounts["shield"] = 0;
		var unlocks = new GameItemUnlockData();
		unlocks.itemUnlocks["map"] = true;
		unlocks.itemUnlocks["key"] = false;

		// Bytes from Save must load through protobuf-net, and bytes from protobuf-net must load
		// through Load.
		Assert.Equal(counts.itemCounts, Serializer.Deserialize<GameItemCountData>(new MemoryStream(Save(counts))).itemCounts);
		Assert.Equal(unlocks.itemUnlocks, Serializer.Deserialize<GameItemUnlockData>(new MemoryStream(Save(unlocks))).itemUnlocks);

		var stream = new MemoryStream();
		Serializer.Serialize(stream, counts);
		Assert.Equal(counts.itemCounts, Load<GameItemCountData>(stream.ToArray()).itemCounts);
		stream = new MemoryStream();
		Serializer.Serialize(stream, unlocks);
		Assert.Equal(unlocks.itemUnlocks, Load<GameItemUnlockData>(stream.ToArray()).itemUnlocks);
	}

	[Fact]
	public void EmptyInputLoadsAnEmptyInstance()
	{
		// Zero-length input yields an instance with an empty dictionary, not an exception.
		Assert.Empty(Load<GameItemCountData>(new byte[0]).itemCounts);
		Assert.Empty(Load<GameItemUnlockData>(new byte[0]).itemUnlocks);
	}

	[Fact]
	public void LoadingIntoAnExistingObjectFillsItsDictionary()
	{
		var saved = new GameItemCountData();
		saved.itemCounts["sword"] = 3;
		var existing = new GameItemCountData();
		existing.itemCounts["bow"] = 1;
		var dictionary = existing.itemCounts;

		Assert.Same(existing, Load(Save(saved), existing));
		// The loaded entries go into the existing dictionary object instead of replacing it, so
		// "bow" stays beside "sword".
		Assert.Same(dictionary, existing.itemCounts);
		Assert.Equal(new Dictionary<string, int> { ["bow"] = 1, ["sword"] = 3 }, existing.itemCounts);
	}

	[Fact]
	public void DuplicateKeyThrows()
	{
		var data = new GameItemUnlockData();
		data.itemUnlocks["map"] = true;
		var once = Save(data);
		// Concatenated protobuf messages read as one, so this buffer holds the "map" entry twice.
		var twice = new byte[once.Length * 2];
		once.CopyTo(twice, 0);
		once.CopyTo(twice, once.Length);

		// A repeated key must throw instead of overwriting the earlier value.
		Assert.ThrowsAny<ArgumentException>(() => Load<GameItemUnlockData>(twice));
	}

	[Fact]
	public void UnknownFieldsAreSkipped()
	{
		// Field 2 (varint 5) beside the entries, then one entry {1: "a", 2: 7, 3: 9}.
		var bytes = new byte[] { 0x10, 0x05, 0x0A, 0x07, 0x0A, 0x01, (byte)'a', 0x10, 0x07, 0x18, 0x09 };

		// The outer field 2 and the entry's field 3 are ignored, leaving only key "a" with value
		// 7.
		Assert.Equal(new Dictionary<string, int> { ["a"] = 7 }, Load<GameItemCountData>(bytes).itemCounts);
	}
}
