/*
 * Defines the contract each lottery animation implements: Initialize with a canvas and
 * participants, StartBatch to run, EnqueueWinners to finish on given winners, and Stop to clear.
 */
using System.Collections.Generic;
using System.Windows.Controls;

namespace Carousel
{
    public interface ILotteryEffect
    {
        string EffectName { get; }
        Category EffectType { get; }
        bool IsScrolling { get => false; }

        void Initialize(Canvas canvas, List<LotteryItem> participants, int winnerCount);
        void StartBatch();
        void EnqueueWinners(List<LotteryItem> selected);
        void Stop();
        void LayoutCards() { }
    }
}
