namespace GenericUnits
{
    /// <summary>
    /// Language a code unit is written in. TT and UDT stand in for the units that have no language.
    /// </summary>
    public enum UnitLanguage
    {
        UNKNOWN,
        LAD,
        FBD,
        STL,
        SCL,
        GRAPH,
        DB,
        UDT,
        TT
    }
}
