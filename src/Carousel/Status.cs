namespace Carousel;

/// <summary>The kind of value an effect parameter (SettingDefinition) holds.</summary>
public enum Status
{
    /// <summary>A whole number.</summary>
    Idle,
    /// <summary>A decimal number.</summary>
    Running,
    /// <summary>Yes or no.</summary>
    Done
}
