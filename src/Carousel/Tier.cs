namespace Carousel;

/// <summary>The kind of an imported file, which picks its folder in PathResolver.</summary>
public enum Tier
{
    /// <summary>Sound: the audio folder.</summary>
    Basic,
    /// <summary>Image: the image folder.</summary>
    Standard,
    /// <summary>Photo: the photo folder.</summary>
    Premium
}
