namespace Carousel;

/// <summary>The draw screen's display mode: names only, or names with pictures.</summary>
public enum Mode
{
    NameOnly = 0,
    On = 1
}
