namespace Carousel
{
    /// <summary>
    /// Maps a display mode to its winner-reveal effect. Every call builds a new instance, so no
    /// effect object is reused between calls.
    /// </summary>
    public static class HandlerFactory
    {
        public static ILotteryEffect Create(Category category)
        {
            ILotteryEffect effect;
            switch(category)
            {
                case Category.Slot0:
                    effect = new RevealEffect();
                    break;
                case Category.Carousel2:
                    effect = new CarouselEffect();
                    break;
                case Category.Slot2:
                    effect = new BallSphereEffect();
                    break;
                case Category.Slot3:
                    effect = new SphereEffect();
                    break;
                case Category.Slot4:
                    effect = new BallShowcaseEffect();
                    break;
                case Category.Slot5:
                    effect = new FloatingItemsEffect();
                    break;
                case Category.Slot6:
                    effect = new CarouselPanel();
                    break;
                case Category.Slot7:
                    effect = new RevealBoard();
                    break;
                // Categories not listed above, such as an undefined value cast into the enum, get
                // the same effect as Slot0. This avoids throwing and means Create never returns
                // null.
                default:
                    effect = new RevealEffect();
                    break;
            }
            return effect;
        }
    }
}
