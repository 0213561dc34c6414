/*
 * Round-trips small lists of boxed values through ObjectArrayStringSerializer.Serialize and then
 * Deserialize, and checks that the result deeply equals the input. Each test builds a one- or
 * two-element list, serializes it to a string, deserializes that string, and passes both lists to
 * one shared CompareObjects instance. When the comparison fails, the test fails with that
 * instance's difference report. The tests cover plain strings, null, empty strings, both boolean
 * values, a null DateTime? and a current DateTime.
 */
using System;
using System.Collections.Generic;
using TortaliaSoftware.CompareNetObjects;
using TortaliaSoftware.NinjaDatabasePro;
using NUnit.Framework;

namespace Ninja_Database_Pro_Tests
{
    [TestFixture]
    public class ObjectArraySerializerTests
    {
        /// <summary>
        /// Shared by every test, so DifferencesString describes only the most recent Compare call.
        /// </summary>
        private readonly CompareObjects _compareObjects = new CompareObjects();

        [Test]
        public void TestString()
        {
            var val = new List<object> { "Bob" };
            var ser = ObjectArrayStringSerializer.Serialize(val);
            var deserialized = ObjectArrayStringSerializer.Deserialize(ser);
            // Compares element by element in order, so the serializer must keep both the count and
            // the position of each item.
            if (!_compareObjects.Compare(val, deserialized))
                Assert.Fail(_compareObjects.DifferencesString);
        }

        [Test]
        public void TestTwoStrings()
        {
            var val = new List<object> { "Bob", "Hope" };
            var ser = ObjectArrayStringSerializer.Serialize(val);
            var deserialized = ObjectArrayStringSerializer.Deserialize(ser);
            if (!_compareObjects.Compare(val, deserialized))
                Assert.Fail(_compareObjects.DifferencesString);
        }

        [Test]
        public void TestNullString()
        {
            var val = new List<object>();
            string sval = null;
            // Adding a null string stores a plain null reference in the list, which the serializer
            // must bring back as null.
            val.Add(sval);
            var ser = ObjectArrayStringSerializer.Serialize(val);
            var deserialized = ObjectArrayStringSerializer.Deserialize(ser);
            if (!_compareObjects.Compare(val, deserialized))
                Assert.Fail(_compareObjects.DifferencesString);
        }

        [Test]
        public void TestEmptyString()
        {
            var val = new List<object>();
            // Kept apart from the null test so that an empty string cannot come back as null, or
            // the reverse, without one test failing.
            string sval = string.Empty;
            val.Add(sval);
            var ser = ObjectArrayStringSerializer.Serialize(val);
            var deserialized = ObjectArrayStringSerializer.Deserialize(ser);
            if (!_compareObjects.Compare(val, deserialized))
                Assert.Fail(_compareObjects.DifferencesString);
        }
        
        [Test]
        public void TestBoolFalse()
        {
            var val = new List<object> {false};
            var ser = ObjectArrayStringSerializer.Serialize(val);
            var deserialized = ObjectArrayStringSerializer.Deserialize(ser);
            if (!_compareObjects.Compare(val, deserialized))
                Assert.Fail(_compareObjects.DifferencesString);
        }

        [Test]
        public void TestBoolTrue()
        {
            var val = new List<object> { true };
            var ser = ObjectArrayStringSerializer.Serialize(val);
            var deserialized = ObjectArrayStringSerializer.Deserialize(ser);
            if (!_compareObjects.Compare(val, deserialized))
                Assert.Fail(_compareObjects.DifferencesString);
        }

        [Test]
        public void TestNullDate()
        {
            var val = new List<object>();
            DateTime? dtval = null;
            // Boxing a DateTime? with no value yields null, so the list holds the same null as in
            // the string case.
            val.Add(dtval);
            var ser = ObjectArrayStringSerializer.Serialize(val);
            var deserialized = ObjectArrayStringSerializer.Deserialize(ser);
            if (!_compareObjects.Compare(val, deserialized))
                Assert.Fail(_compareObjects.DifferencesString);
        }

        [Test]
        public void TestDatetimeNow()
        {
            var val = new List<object>();
            // Boxing a DateTime? with a value stores a plain DateTime, taken from the clock, so
            // the value differs on each run.
            DateTime? dtval = DateTime.Now;
            val.Add(dtval);
            var ser = ObjectArrayStringSerializer.Serialize(val);
            var deserialized = ObjectArrayStringSerializer.Deserialize(ser);
            if (!_compareObjects.Compare(val, deserialized))
                Assert.Fail(_compareObjects.DifferencesString);
        }


    }
}
