namespace Carousel;

/// <summary>
/// A prize's draw effect (its ScrollEffect number): the index of LabelTable and of
/// PresetStore's presets, and the case HandlerFactory builds.
/// </summary>
public enum Category
{
    Slot0 = 0,
    Carousel2 = 1,
    Slot2 = 2,
    Slot3 = 3,
    Slot4 = 4,
    Slot5 = 5,
    Slot6 = 6,
    Slot7 = 7
}
