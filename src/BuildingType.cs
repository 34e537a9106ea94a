/// <summary>
/// The kinds of building. INVALID is the zero value and pads the short rows of Building.Chains,
/// which is why chain scans skip it.
/// </summary>
public enum BuildingType
{
    INVALID = 0,
    COWHOUSE,
    FARMHOUSE,
    SCHOOL,
    BARRACKS,
    CHURCH,
    CATHEDRAL
}
