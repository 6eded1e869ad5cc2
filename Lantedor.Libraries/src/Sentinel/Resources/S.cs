namespace Lantedor.Sentinel.Resources.RE.L
{
    /// <summary>
    /// The string ids of the product's string table, one public static int field per string name,
    /// read by reflection. No string of the table is used by this tree, so it declares none; a
    /// lookup of an absent name finds no field.
    /// </summary>
    public static class S
    {
    }
}
