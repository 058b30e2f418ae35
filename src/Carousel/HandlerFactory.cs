/*
 * Maps a category to its lottery display effect, creating a new ILotteryEffect on each call, so no
 * two callers share one effect object.
 */
namespace Carousel
{
    public static class HandlerFactory
    {
        public static ILotteryEffect Create(Category category)
        {
            switch(category)
            {
                case Category.Slot0:
                    return new RevealEffect();
                case Category.Carousel2:
                    return new CarouselEffect();
                case Category.Slot2:
                    return new BallSphereEffect();
                case Category.Slot3:
                    return new SphereEffect();
                case Category.Slot4:
                    return new BallShowcaseEffect();
                case Category.Slot5:
                    return new FloatingItemsEffect();
                case Category.Slot6:
                    return new CarouselPanel();
                case Category.Slot7:
                    return new RevealBoard();
                // Any unmatched value, such as an integer cast outside the listed members, falls
                // back to RevealEffect, the same as Slot0, instead of throwing or returning null.
                default:
                    return new RevealEffect();
            }
        }
    }
}
