/// <summary>
/// Enumeration with one member at zero, which is also every uninitialized value's default.
/// </summary>
public enum ProdTestType {
    IncreasedAds01 = 0
}
