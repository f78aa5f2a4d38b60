namespace GenericUnits
{
    /// <summary>
    /// Kind of a code unit. UNKNOWN units are not recorded by the exporter; TT is a tag table and
    /// UDT a user data type.
    /// </summary>
    public enum UnitType
    {
        UNKNOWN,
        OB,
        FB,
        FC,
        DB,
        UDT,
        TT
    }
}
