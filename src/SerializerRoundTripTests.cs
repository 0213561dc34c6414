using System.Collections.Generic;
using NUnit.Framework;
using Ninja_Database_Pro_Tests.TestClasses;
using TortaliaSoftware.CompareNetObjects;
using TortaliaSoftware.Serialization;

namespace Ninja_Database_Pro_Tests
{
    /// <summary>
    /// Round-trips through the Serializer the test types no other test stores: dictionaries (one of
    /// a derived type), structs with fields and with properties, and enums of each underlying type.
    /// </summary>
    [TestFixture]
    public class SerializerRoundTripTests
    {
        private readonly CompareObjects _compareObjects = new CompareObjects { MaxDifferences = 10 };

        [Test]
        public void DictionariesStructsAndEnumsRoundTrip()
        {
            Serializer serializer = new Serializer();
            Config config = new Config
            {
                Id = 7,
                ConfigSet1 = new Dictionary<string, string> { { "a", "1" }, { "b", null } },
                ConfigSet2 = new InheritedDictionary { { "c", "3" } }
            };
            Holder holder = new Holder
            {
                Size = new Size { Width = 3, Height = 4 },
                SizeWithProperties = new SizeWithProperties { Width = 5, Height = 6 },
                Deck = Deck.SickBay,
                DeckLong = DeckLong.AstroPhysics,
                DeckShort = DeckShort.SickBay,
                DeckByte = DeckByte.AstroPhysics
            };

            Config configBack = serializer.Deserialize<Config>(serializer.Serialize(config));
            Holder holderBack = serializer.Deserialize<Holder>(serializer.Serialize(holder));

            // Compare checks runtime types, so ConfigSet2 must come back as InheritedDictionary.
            Assert.IsTrue(_compareObjects.Compare(config, configBack), _compareObjects.DifferencesString);
            Assert.IsTrue(_compareObjects.Compare(holder, holderBack), _compareObjects.DifferencesString);
        }

        private class Holder
        {
            public Size Size { get; set; }
            public SizeWithProperties SizeWithProperties { get; set; }
            public Deck Deck { get; set; }
            public DeckLong DeckLong { get; set; }
            public DeckShort DeckShort { get; set; }
            public DeckByte DeckByte { get; set; }
        }
    }
}
