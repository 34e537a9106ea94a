/// <summary>
/// Building chains, in the row order of Building.Chains. NONE is -1 for types in no chain.
/// </summary>
public enum ChainType
{
    NONE = -1,
    EDUCATION,
    MILITARY,
    RELIGION
}
