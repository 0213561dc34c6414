/*
 * Test enums. Three of them copy Deck's members with long, short and byte as the underlying type,
 * so enum fields of several integer widths can be stored.
 */
namespace Ninja_Database_Pro_Tests.TestClasses
{
    public enum Level
    {
        Company,
        Division,
        Department
    }

    public enum GoalPriority
    {
        Low,
        Medium,
        High
    }
    
    public enum Deck
    {
        Engineering,
        SickBay,
        AstroPhysics
    }

    /// <summary>
    /// Same members as Deck, stored as long.
    /// </summary>
    public enum DeckLong : long
    {
        Engineering,
        SickBay,
        AstroPhysics
    }

    public enum DeckShort : short
    {
        Engineering,
        SickBay,
        AstroPhysics
    }

    public enum DeckByte : byte
    {
        Engineering,
        SickBay,
        AstroPhysics
    }
}
