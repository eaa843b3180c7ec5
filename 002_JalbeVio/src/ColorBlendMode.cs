/// <summary>
/// Blend modes for combining a color with the one beneath it, grouped into replace, darken,
/// lighten, contrast and comparative families.
/// </summary>
public enum ColorBlendMode
{
    Replace,

    // Darken
    TaintChange,
    Darken,
    Multiply,
    ColorBurn,
    LinearBurn,

    // Lighten
    Lighten,
    Screen,
    ColorDodge,
    LinearDodge,

    // Contrast
    Overlay,
    SoftLight,
    HardLight,
    VividLight,
    LinearLight,
    PinLight,

    // Comparitive
    Difference,
    Exclusion,
}
