/*
 * Checks the network readers and writers for the game's types. Every value type in the game
 * assembly that has a Writer<T>.write gets a sample value, which must write, read back equal, and
 * leave no bytes unread. Other tests pin exact byte layouts for enums, ItemData and
 * DroppedItemData, and check that characters travel as a presence flag plus an identity. Read,
 * Write and RoundTrip call the static Writer<T>.write and Reader<T>.read slots, which
 * GeneratedNetworkCode.InitReadWriters fills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Mirror;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class J04_NetworkSerializersTests
    {
        public J04_NetworkSerializersTests()
        {
            TestWorld.Fresh();
        }

        /// The game's value types that have a registered writer.
        public static IEnumerable<object[]> ProjectTypes() =>
            typeof(PlayerController).Assembly.GetTypes()
                .Where(t => t.IsValueType && !t.IsGenericTypeDefinition && Slot(typeof(Writer<>), t, "write") != null)
                .Select(t => new object[] { t.FullName });

        static object Slot(Type slot, Type t, string name)
        {
            // Fills the static reader and writer slots before one is read, so a null result means
            // the type has no registered writer.
            GeneratedNetworkCode.InitReadWriters();
            return slot.MakeGenericType(t).GetField(name).GetValue(null);
        }

        static byte[] Write<T>(T value)
        {
            var writer = new NetworkWriter();
            Writer<T>.write(writer, value);
            return writer.ToArray();
        }

        static T Read<T>(byte[] bytes)
        {
            var reader = new NetworkReader(bytes);
            T value = Reader<T>.read(reader);
            // No bytes may be left over, which catches a writer that writes more than its reader
            // reads.
            Assert.Equal(0, reader.Remaining);
            return value;
        }

        static T RoundTrip<T>(T value) => Read<T>(Write(value));

        /// <summary>
        /// Shared counter, bumped on every Sample call, so sibling fields of one struct get
        /// different values.
        /// </summary>
        static int next;

        /// A value whose fields each hold a different value, mostly not the default (object references stay null).
        static object Sample(Type t)
        {
            next++;
            if (t == typeof(string))
            {
                return "text" + next;
            }
            if (t == typeof(bool))
            {
                return next % 2 == 1;
            }
            if (t.IsEnum)
            {
                Array values = Enum.GetValues(t);
                // Picks an enum value by position, e.g. next = 5 with three values gives index 2.
                return values.GetValue(next % values.Length);
            }
            if (t.IsPrimitive)
            {
                return Convert.ChangeType(next, t);
            }
            if (Nullable.GetUnderlyingType(t) is Type inner)
            {
                // A nullable field always gets a value, never null.
                return Sample(inner);
            }
            if (!t.IsValueType)
            {
                return null;
            }
            // The struct is boxed, so FieldInfo.SetValue changes the boxed copy that is returned.
            object value = Activator.CreateInstance(t);
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                f.SetValue(value, Sample(f.FieldType));
            }
            return value;
        }

        [Theory]
        [MemberData(nameof(ProjectTypes))]
        public void J04_EveryProjectTypeRoundTrips(string typeName)
        {
            Type type = typeof(PlayerController).Assembly.GetType(typeName);
            object value = Sample(type);
            object back = typeof(J04_NetworkSerializersTests).GetMethod(nameof(RoundTrip), BindingFlags.NonPublic | BindingFlags.Static)
                .MakeGenericMethod(type).Invoke(null, BindingFlags.DoNotWrapExceptions, null, new[] { value }, null);
            Assert.Equal(value, back);
        }

        [Fact]
        public void EnumsAndItemDataHaveTheirWireFormat()
        {
            GeneratedNetworkCode.InitReadWriters();
            // DamageType takes 4 bytes, while the other two enums take one byte each.
            Assert.Equal(4, Write(DamageType.Silent).Length);
            Assert.Single(Write(SceneOperation.UnloadAdditive));
            Assert.Single(Write(YozgatTelerick.TelerickDialogEvents.PushStart));
            // A nullable ItemData is one flag byte, 0 for null. A value is 1 followed by its two
            // fields, one byte each: {1, 2, 3}.
            Assert.Equal(new byte[] { 0 }, Write<ItemData?>(null));
            Assert.Equal(new byte[] { 1, 2, 3 }, Write<ItemData?>(new ItemData(2, 3)));
            Assert.Equal(new ItemData(2, 3), RoundTrip<ItemData?>(new ItemData(2, 3)));
            Assert.Null(RoundTrip<ItemData?>(null));

            byte[] dropped = Write(new DroppedItemData(5, new ItemData(2, 3)));
            // The index 5 comes first as four little-endian bytes, then ItemData's two bytes with
            // no flag byte.
            Assert.Equal(new byte[] { 5, 0, 0, 0, 2, 3 }, dropped);
            DroppedItemData back = Read<DroppedItemData>(dropped);
            Assert.Equal((5, new ItemData(2, 3)), (back.uniqueIndex, back.itemData));
        }

        [Fact]
        public void CharactersTravelAsPresenceAndIdentity()
        {
            HostedGame game = TestWorld.Host();
            // A character reads back as the same object, found again by its identity.
            Assert.Same(game.Local, RoundTrip<ITelvivanCharacter>(game.Local));
            Assert.Equal(new byte[] { 0 }, Write<ITelvivanCharacter>(null));
            Assert.Null(RoundTrip<ITelvivanCharacter>(null));

            // A present flag with an ID that matches no character reads back as null.
            var unknown = new NetworkWriter();
            unknown.WriteBool(true);
            unknown.WriteUInt(999);
            Assert.Null(Read<ITelvivanCharacter>(unknown.ToArray()));
        }
    }
}
