/// <summary>
/// How a BezierControlPoint's tangents are kept.
/// </summary>
public enum BezierControlPointMode
{
    /// <summary>Tangents are recomputed on evaluation for a smooth curve through the neighbours.</summary>
    Auto,
    /// <summary>The outgoing tangent points a third of the way to the next point, so segments are straight.</summary>
    Straight,
    /// <summary>Moving one tangent turns the other to stay opposite, keeping its own length.</summary>
    Align,
    /// <summary>Moving one tangent sets the other to its mirror image.</summary>
    Mirror,
}
