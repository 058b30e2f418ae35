/*
 * Runs a card-flip lottery on a WPF Canvas. Initialize loads timing and display options from a
 * preset, and StartBatch sizes a deck of face-down cards and lays it out as a grid. Cards are then
 * revealed in one of two ways: in manual mode each click asks WinnerProvider for a winner, and in
 * automatic mode EnqueueWinners fills a queue that a DispatcherTimer drains onto random hidden
 * cards. Both paths end in RevealCard, which updates the shared counters, plays a sound, animates
 * the flip and refreshes the hint text. UpdateHint detects when the batch target is reached, can
 * fill the remaining cards with non-winners, and raises BatchCompleted once per batch. Stop halts
 * the timer and audio and clears the canvas.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Input;
using App.Text;
using NAudio.Wave;

namespace Carousel
{
    /// <summary>
    /// Each card's Tag records its state: the boxed bool false means face-down and clickable, and a
    /// LotteryItem means revealed. revealedIds then tells a winner apart from a filler card shown
    /// after the batch.
    /// </summary>
    public class RevealBoard : ILotteryEffect
    {
        /// <summary>
        /// Upper bound on the deck size, applied both to configured or item-based counts and to
        /// decks built only from queued winners.
        /// </summary>
        private const int MaxCards = 100;

        private Canvas canvas;
        /// <summary>
        /// Pool of candidates. EnqueueWinners resolves winners against it by Id, and
        /// RevealRemaining draws filler cards from it.
        /// </summary>
        private List<LotteryItem> items = new List<LotteryItem>();
        private Mode renderMode;
        /// <summary>
        /// Zero or negative means the batch target is the whole deck (see StartBatch).
        /// </summary>
        private int batchSize;
        private Func<LotteryItem> winnerProvider;

        /// <summary>
        /// Cards in grid order. The index in this list is the card's grid cell, and BuildCards uses
        /// it to put revealed cards back in the same cell.
        /// </summary>
        private readonly List<Border> cards = new List<Border>();
        /// <summary>
        /// Winners waiting for the auto-reveal timer. Entries are unique by Id and are never
        /// already shown on a card.
        /// </summary>
        private readonly Queue<LotteryItem> pendingWinners = new Queue<LotteryItem>();
        private readonly Random random = new Random();

        private DispatcherTimer revealTimer;
        private TextBlock hintText;
        /// <summary>
        /// manualDrawing lets clicks reveal cards. autoRevealing is true while the timer drains the
        /// queue; it blocks clicks and delays the BatchCompleted event.
        /// </summary>
        private bool manualDrawing, autoRevealing;
        /// <summary>
        /// cardCount is the deck size used for layout, batchTarget is how many reveals complete the
        /// batch, and revealedCount counts reveals made by clicks or by the queue.
        /// </summary>
        private int cardCount, batchTarget, revealedCount;

        private Dictionary<string, string> preset = new Dictionary<string, string>();
        private int revealIntervalMs = 700;
        private bool showCardNumbers = true, showWinnerTag = true, revealRestAfterBatch, restRevealed;
        /// <summary>
        /// columnOverride of 0 lets ComputeLayout choose the column count. Values from 1 to 20 fix
        /// it.
        /// </summary>
        private int popInDelayMs = 35, configuredCardCount, flipDurationMs = 450, columnOverride;
        private AudioFileReader audioReader;
        private IWavePlayer audioPlayer;
        /// <summary>
        /// Guards BatchCompleted so it fires at most once between StartBatch calls, even though
        /// UpdateHint runs after every reveal.
        /// </summary>
        private bool batchCompletedRaised;
        /// <summary>
        /// Ids of items revealed as winners. Filler cards from RevealRemaining are never added, so
        /// BuildCards can rebuild each kind with its own styling.
        /// </summary>
        private readonly HashSet<int> revealedIds = new HashSet<int>();
        private Action revealSound;
        private Action batchCompleted;

        public int BatchSize
        {
            get => batchSize;
            set => batchSize = value;
        }

        /// <summary>
        /// Called once per accepted card click. Returning null leaves the clicked card face-down.
        /// </summary>
        public Func<LotteryItem> WinnerProvider
        {
            get => winnerProvider;
            set => winnerProvider = value;
        }

        public Action RevealSound
        {
            get => revealSound;
            set => revealSound = value;
        }

        /// <summary>
        /// Invoked by UpdateHint at most once per batch, after the target is reached and no
        /// auto-reveal is running. Exceptions thrown by the handler are swallowed.
        /// </summary>
        public Action BatchCompleted
        {
            get => batchCompleted;
            set => batchCompleted = value;
        }

        public string EffectName => StringTable.LookupString1110();

        /// <summary>
        /// Also acts as the key for loading this effect's preset in Initialize.
        /// </summary>
        public Category EffectType => Category.Slot7;

        /// <summary>
        /// Must run before StartBatch, because BuildCards and ComputeLayout read the canvas without
        /// a null check. The third argument is ignored.
        /// </summary>
        public void Initialize(Canvas targetCanvas, List<LotteryItem> sourceItems, int unused)
        {
            canvas = targetCanvas;
            // A null source list becomes empty, so later Count and FindIndex calls need no null
            // checks.
            items = sourceItems ?? new List<LotteryItem>();
            renderMode = RenderHelpers.GetRenderMode();

            preset = PresetStore.LoadPreset((int)EffectType);
            // Each setting falls back to the given default when the preset lacks it. A card count
            // of 0 means the deck is sized from the item list.
            revealIntervalMs = PresetStore.GetInt(preset, StringTable.LookupString1079(), 700);
            popInDelayMs = PresetStore.GetInt(preset, StringTable.LookupString1082(), 35);
            configuredCardCount = PresetStore.GetInt(preset, StringTable.LookupString1077(), 0);
            flipDurationMs = PresetStore.GetInt(preset, StringTable.LookupString1085(), 450);
            showCardNumbers = PresetStore.GetBool(preset, StringTable.LookupString1087(), true);
            showWinnerTag = PresetStore.GetBool(preset, StringTable.LookupString1089(), true);
            revealRestAfterBatch = PresetStore.GetBool(preset, StringTable.LookupString1091(), false);

            columnOverride = ReadColumnSetting();

            // Removing the handler before adding it keeps a repeated Initialize from subscribing
            // twice and rebuilding the cards twice per font change.
            FontSettings.Changed -= OnFontSettingsChanged;
            FontSettings.Changed += OnFontSettingsChanged;
        }

        /// <summary>
        /// Resets all per-batch state and deals a fresh face-down deck in manual mode. Any running
        /// reveal timer is discarded first, so it cannot tick into the new deck.
        /// </summary>
        public void StartBatch()
        {
            revealTimer?.Stop();
            revealTimer = null;
            pendingWinners.Clear();
            cards.Clear();

            revealedCount = 0;
            autoRevealing = false;
            restRevealed = false;
            batchCompletedRaised = false;
            revealedIds.Clear();

            // A positive configured count wins over the item count, and both are capped at
            // MaxCards. For example, 150 items with no configured count gives 100 cards, and a
            // BatchSize of 5 then gives a batchTarget of 5.
            cardCount = (configuredCardCount > 0)
                ? Math.Min(Math.Max(configuredCardCount, 0), MaxCards)
                : Math.Min(Math.Max(items.Count, 0), MaxCards);

            batchTarget = (BatchSize > 0) ? Math.Min(BatchSize, cardCount) : cardCount;

            // With no cards there is nothing to click or reveal. The canvas is emptied and
            // manualDrawing is left unchanged.
            if (cardCount <= 0)
            {
                canvas?.Children.Clear();
                return;
            }

            manualDrawing = true;
            BuildCards(cardCount);

            UpdateHint();
        }

        /// <summary>
        /// Switches to automatic mode: it replaces the queue with the given winners and starts a
        /// timer that reveals one per interval. The first reveal happens at once.
        /// </summary>
        public void EnqueueWinners(List<LotteryItem> winners)
        {
            pendingWinners.Clear();

            if (winners != null)
            {
                foreach (LotteryItem winner in winners)
                {
                    LotteryItem target = winner;
                    // Prefers the instance from the item pool with the same Id, and falls back to
                    // the passed object when the pool has no match.
                    LotteryItem match = items.FindIndex(p => p.Id == target.Id) is int index and >= 0 ? items[index] : target;
                    // Skips winners already queued in this call and winners already shown on a
                    // card. This keeps each Id to at most one card.
                    if (match != null && !pendingWinners.Any(o => o.Id == match.Id) && !cards.Any(
                            o => o.Tag is LotteryItem shown && shown.Id == match.Id))
                    {
                        pendingWinners.Enqueue(match);
                    }
                }
            }

            // Clicks are disabled from here on, even when nothing ends up queued.
            manualDrawing = false;

            if (pendingWinners.Count == 0)
            {
                UpdateHint();
                return;
            }

            // Covers a call without a prior StartBatch (or after an empty one): the deck is sized
            // to hold the queued winners plus earlier reveals. For example, 3 winners with 0
            // revealed builds 3 cards, and the batch target becomes 3.
            if (cards.Count == 0)
            {
                cardCount = Math.Min(pendingWinners.Count + revealedCount, MaxCards);
                batchTarget = cardCount;
                BuildCards(cardCount);
            }

            autoRevealing = true;
            // A second call in the same batch replaces the earlier timer, which must stop first.
            revealTimer?.Stop();
            // The interval has a floor of 50 ms, so a zero or negative preset value cannot produce
            // a busy timer.
            revealTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(Math.Max(50, revealIntervalMs))
            };
            revealTimer.Tick += OnRevealTimerTick;
            revealTimer.Start();

            // Revealing immediately means the first winner appears without waiting one full
            // interval.
            RevealNext();
        }

        /// <summary>
        /// Leaves the board idle: the timer and sound are stopped and released, the canvas is
        /// emptied, and font changes no longer trigger a rebuild.
        /// </summary>
        public void Stop()
        {
            manualDrawing = false;
            autoRevealing = false;
            revealTimer?.Stop();
            revealTimer = null;

            // Disposal errors are swallowed so teardown always reaches the canvas clear and the
            // unsubscribe.
            try { audioPlayer?.Stop(); audioPlayer?.Dispose(); } catch { }
            try { audioReader?.Dispose(); } catch { }
            audioPlayer = null;
            audioReader = null;

            canvas?.Children.Clear();

            FontSettings.Changed -= OnFontSettingsChanged;
        }

        /// <summary>
        /// The setting key is scoped by FontSettings.Scope. Unparseable text gives 0 (automatic
        /// columns), and parsed values are clamped to 0..20.
        /// </summary>
        private int ReadColumnSetting()
        {
            if (!int.TryParse(SettingsDatabase.Instance.GetSetting(StringTable.GetString1213() + FontSettings.Scope, StringTable.StringAt25()), out int columns))
            {
                return 0;
            }

            return Math.Clamp(columns, 0, 20);
        }

        /// <summary>
        /// A font change can alter the column setting and the scale factors, so the deck is rebuilt
        /// with revealed cards kept in place. Errors are swallowed so they do not escape into the
        /// code that raised the event.
        /// </summary>
        private void OnFontSettingsChanged()
        {
            try
            {
                columnOverride = ReadColumnSetting();

                if (cards.Count > 0 && cardCount > 0)
                {
                    BuildCards(cardCount);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Repositions and resizes the existing cards and recentres the hint, for example after the
        /// canvas changes size. Content and state are kept. The layout is computed from cardCount,
        /// not from the length of the card list.
        /// </summary>
        public void LayoutCards()
        {
            if (cards.Count == 0 || cardCount <= 0)
            {
                return;
            }

            GridLayout layout = ComputeLayout(cardCount);

            for (int index = 0; index < cards.Count; index++)
            {
                int col = index % layout.Cols;
                int row = index / layout.Cols;

                Border card = cards[index];
                card.Width = layout.CardW;
                card.Height = layout.CardH;
                Canvas.SetLeft(card, layout.OriginX + col * (layout.CardW + layout.Gap));
                Canvas.SetTop(card, layout.OriginY + row * (layout.CardH + layout.Gap));
            }

            if (hintText != null)
            {
                Canvas.SetTop(hintText, layout.HintY);
                hintText.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                // Centring needs the hint's natural width, so it is measured without constraints
                // before the left offset is set.
                Canvas.SetLeft(hintText, (canvas.ActualWidth - hintText.DesiredSize.Width) / 2);
            }
        }

        /// <summary>
        /// Recreates the whole grid for count cells. Cells that already held a revealed item keep
        /// that item and its styling, and all other cells become fresh numbered backs.
        /// </summary>
        private void BuildCards(int count)
        {
            // The revealed items are captured before the canvas and list are cleared, keyed by
            // grid index. Only indexes below count survive, so shrinking the deck drops cards from
            // the end.
            Dictionary<int, LotteryItem> shownItems = new Dictionary<int, LotteryItem>();
            for (int index = 0; index < cards.Count && index < count; index++)
            {
                if (cards[index].Tag is LotteryItem shown)
                {
                    shownItems[index] = shown;
                }
            }

            canvas.Children.Clear();
            cards.Clear();

            GridLayout layout = ComputeLayout(count);
            for (int index = 0; index < count; index++)
            {
                int col = index % layout.Cols;
                int row = index / layout.Cols;

                Border card;
                if (shownItems.TryGetValue(index, out LotteryItem item))
                {
                    // A winner keeps the gold face. An item revealed as filler keeps the red
                    // filler face built by CreateRestContent.
                    if (revealedIds.Contains(item.Id))
                    {
                        card = CreateWinnerCard(item, layout.CardW, layout.CardH);
                    }
                    else
                    {
                        (Color background, Color overlay) = GetRestCardColors();
                        card = new Border
                        {
                            Width = layout.CardW,
                            Height = layout.CardH,
                            Background = new SolidColorBrush(background),
                            BorderBrush = new SolidColorBrush(Color.FromArgb(150, 255, 215, 130)),
                            BorderThickness = new Thickness(1.5),
                            Child = CreateRestContent(item, layout.CardW, layout.CardH)
                        };
                    }

                    card.Tag = item;
                    card.Cursor = Cursors.Arrow;
                }
                else
                {
                    // Card numbers start at 1. Tag false marks the card as hidden for clicks,
                    // hover and the reveal lookups.
                    card = CreateCardBack(index + 1, layout.CardW, layout.CardH);
                    card.Cursor = Cursors.Hand;
                    card.Tag = false;
                    card.MouseLeftButtonUp += OnCardClick;
                    // Hover scaling checks the Tag on each event, so it stops once a reveal
                    // replaces the bool with an item.
                    card.MouseEnter += (sender, args) =>
                    {
                        if (card.Tag is bool opened && !opened)
                        {
                            AnimateHoverScale(card, 1.05);
                        }
                    };
                    card.MouseLeave += (sender, args) =>
                    {
                        if (card.Tag is bool opened && !opened)
                        {
                            AnimateHoverScale(card, 1);
                        }
                    };
                }

                Canvas.SetLeft(card, layout.OriginX + col * (layout.CardW + layout.Gap));
                Canvas.SetTop(card, layout.OriginY + row * (layout.CardH + layout.Gap));
                canvas.Children.Add(card);
                cards.Add(card);
                // Only new backs pop in. Restored revealed cards appear at once, so a rebuild does
                // not replay their entrance.
                if (!shownItems.ContainsKey(index))
                {
                    AnimatePopIn(card, index);
                }
            }

            // Canvas.Children.Clear removed the old hint, so a new one is created and added after
            // the cards, which places it above them.
            hintText = new TextBlock
            {
                FontSize = 20,
                FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush(Color.FromRgb(255, 214, 120)),

                Effect = new DropShadowEffect
                {
                    Color = Colors.Black,
                    BlurRadius = 6,
                    ShadowDepth = 2,
                    Opacity = 0.6
                }
            };
            canvas.Children.Add(hintText);
            Canvas.SetTop(hintText, layout.HintY);
            UpdateHint();
        }

        /// <summary>
        /// Builds a revealed winner card directly, with the same gold styling that AnimateReveal
        /// applies during a live flip. BuildCards uses it when restoring winners.
        /// </summary>
        private Border CreateWinnerCard(LotteryItem item, double width, double height)
        {
            Border card = new Border
            {
                Width = width,
                Height = height,
                Background = new LinearGradientBrush(Color.FromRgb(255, 233, 160), Color.FromRgb(232, 163, 61), 45),
                BorderBrush = new SolidColorBrush(Colors.Gold),
                BorderThickness = new Thickness(2),
                Effect = new DropShadowEffect
                {
                    Color = Colors.Gold,

                    BlurRadius = 14,
                    ShadowDepth = 0,
                    Opacity = 0.85
                }
            };

            card.Child = CreateWinnerContent(item, width, height);
            return card;
        }

        /// <summary>
        /// Manual reveal path. Clicks are ignored outside manual mode, during auto-reveal, on cards
        /// already revealed, and once the batch target has been reached.
        /// </summary>
        private void OnCardClick(object sender, System.Windows.Input.MouseButtonEventArgs args)
        {
            if (!manualDrawing || autoRevealing)
            {
                return;
            }

            if (sender is not Border card)
            {
                return;
            }

            if (card.Tag is LotteryItem)
            {
                return;
            }

            if (revealedCount >= batchTarget)
            {
                return;
            }

            LotteryItem winner = WinnerProvider?.Invoke();
            if (winner == null)
            {
                return;
            }

            RevealCard(card, winner);
        }

        /// <summary>
        /// One timer step: it moves the next queued winner onto a randomly chosen hidden card. When
        /// the queue is empty or no hidden card is left, the timer stops and any remaining queued
        /// winners stay queued.
        /// </summary>
        private void RevealNext()
        {
            if (pendingWinners.Count == 0)
            {
                revealTimer?.Stop();
                autoRevealing = false;
                UpdateHint();
                return;
            }

            List<Border> hidden = cards.Where(p => p.Tag is bool opened && !opened).ToList();
            if (hidden.Count == 0)
            {
                revealTimer?.Stop();
                autoRevealing = false;
                UpdateHint();
                return;
            }

            // Picking uniformly among the hidden cards spreads winners across the grid instead of
            // filling it in order.
            Border card = hidden[random.Next(hidden.Count)];
            LotteryItem winner = pendingWinners.Dequeue();
            RevealCard(card, winner);

            // RevealCard's own UpdateHint ran while autoRevealing was still true, so
            // BatchCompleted was held back. This second UpdateHint, run after clearing the flag,
            // is what lets the event fire after the last queued winner.
            if (pendingWinners.Count == 0)
            {
                revealTimer?.Stop();
                autoRevealing = false;
                UpdateHint();
            }
        }

        /// <summary>
        /// The shared endpoint for both reveal paths. Setting the Tag first makes clicks, hover and
        /// the hidden-card lookups skip this card from now on.
        /// </summary>
        private void RevealCard(Border card, LotteryItem winner)
        {
            card.Tag = winner;
            revealedIds.Add(winner.Id);
            revealedCount++;
            card.Cursor = Cursors.Arrow;

            PlayRevealSound();

            AnimateReveal(card, winner);

            UpdateHint();
        }

        /// <summary>
        /// Plays the configured sound file for each reveal and cuts off any sound still playing. A
        /// missing path or file and any audio error are ignored, so the reveal itself always goes
        /// ahead.
        /// </summary>
        private void PlayRevealSound()
        {
            try
            {
                string soundPath = PathResolver.ResolvePath(SettingsDatabase.Instance.GetSetting(StringTable.StringAt356(), StringTable.StringAt4()));
                if (string.IsNullOrEmpty(soundPath) || !File.Exists(soundPath))
                {
                    return;
                }

                if (audioPlayer != null)
                {
                    // The old player's PlaybackStopped handler is removed before stopping it.
                    // Otherwise that handler could run later and dispose or null the reader and
                    // player created below.
                    audioPlayer.PlaybackStopped -= OnPlaybackStopped;
                    try { audioPlayer.Stop(); audioPlayer.Dispose(); } catch { }
                    audioPlayer = null;
                }
                try { audioReader?.Dispose(); } catch { }

                audioReader = new AudioFileReader(soundPath);
                audioPlayer = new WaveOutEvent();
                audioPlayer.Init(audioReader);
                audioPlayer.PlaybackStopped += OnPlaybackStopped;
                audioPlayer.Play();
            }
            catch
            {
            }
        }

        private void OnRevealTimerTick(object sender, EventArgs args)
        {
            RevealNext();
        }

        /// <summary>
        /// Releases the reader and player when playback ends on its own, so finished sounds do not
        /// keep the file open.
        /// </summary>
        private void OnPlaybackStopped(object sender, StoppedEventArgs args)
        {
            try { audioReader?.Dispose(); } catch { }
            try { audioPlayer?.Dispose(); } catch { }
            audioPlayer = null;
            audioReader = null;
        }

        /// <summary>
        /// Picks the hint for the current state: batch complete, auto-revealing, manual drawing, or
        /// idle. It also triggers what follows completion. A batchTarget of 0 never counts as
        /// complete.
        /// </summary>
        private void UpdateHint()
        {
            if (hintText == null)
            {
                return;
            }

            if (revealedCount >= batchTarget && batchTarget > 0)
            {
                hintText.Text = $"{StringTable.GetString1214()}{revealedCount}{StringTable.StringAt317()}";

                // This runs on every UpdateHint call once the target is reached. RevealRemaining
                // tags the cards it fills at once, so later calls find fewer hidden cards.
                if (revealRestAfterBatch)
                {
                    RevealRemaining();
                }

                if (!autoRevealing && !batchCompletedRaised)
                {
                    batchCompletedRaised = true;
                    try { BatchCompleted?.Invoke(); } catch { }
                }
            }
            else if (autoRevealing)
            {
                hintText.Text = $"{StringTable.GetString1215()}{revealedCount}{StringTable.StringAt335()}{batchTarget}{StringTable.GetString1216()}";
            }
            else if (manualDrawing)
            {
                hintText.Text = revealedCount <= 0 ? StringTable.GetString1217() : $"{StringTable.GetString1218()}{revealedCount}{StringTable.StringAt335()}{batchTarget}{StringTable.GetString1219()}";
            }
            else
            {
                hintText.Text = $"{StringTable.GetString1218()}{revealedCount}{StringTable.StringAt335()}{batchTarget}{StringTable.GetString1220()}";
            }

            hintText.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Canvas.SetLeft(hintText, (canvas.ActualWidth - hintText.DesiredSize.Width) / 2);
        }

        /// <summary>
        /// Turns the card gold at once, then plays two animations on separate transforms. A
        /// horizontal flip swaps in the winner content at its narrowest point, and at the same time
        /// a scale pulse pops the card up and back.
        /// </summary>
        private void AnimateReveal(Border card, LotteryItem winner)
        {
            double width = card.Width;
            double height = card.Height;
            card.Background = new LinearGradientBrush(Color.FromRgb(255, 233, 160), Color.FromRgb(232, 163, 61), 45);
            card.BorderBrush = new SolidColorBrush(Colors.Gold);
            card.BorderThickness = new Thickness(2);
            card.Effect = new DropShadowEffect
            {
                Color = Colors.Gold,

                BlurRadius = 14,
                ShadowDepth = 0,
                Opacity = 0.85
            };

            // Two ScaleTransforms in a group let the flip (ScaleX only) and the pulse (both axes)
            // run at the same time without overwriting each other's values.
            ScaleTransform flip = new ScaleTransform(1, 1);
            ScaleTransform pulse = new ScaleTransform(1, 1);
            TransformGroup group = new TransformGroup();
            group.Children.Add(flip);
            group.Children.Add(pulse);
            card.RenderTransform = group;
            card.RenderTransformOrigin = new Point(.5, .5);

            // Each half of the flip takes half the configured duration, with a floor of 50 ms.
            // With the default 450 ms, the card narrows for 225 ms, its content is swapped, and it
            // widens for 225 ms.
            double halfDuration = Math.Max(50, flipDurationMs / 2.0);
            DoubleAnimation shrink = new DoubleAnimation(1, .06, TimeSpan.FromMilliseconds(halfDuration))
            {
                EasingFunction = new SineEase { EasingMode = EasingMode.EaseIn }
            };
            // Changing the child while the card is 6% wide hides the swap from the hidden face to
            // the winner face.
            shrink.Completed += (_, _) =>
            {
                card.Child = CreateWinnerContent(winner, width, height);
                DoubleAnimation grow = new DoubleAnimation(.06, 1, TimeSpan.FromMilliseconds(halfDuration))
                {
                    EasingFunction = new SineEase { EasingMode = EasingMode.EaseOut }
                };
                grow.Completed += (_, _) => flip.ScaleX = 1;
                flip.BeginAnimation(ScaleTransform.ScaleXProperty, grow);
            };
            flip.BeginAnimation(ScaleTransform.ScaleXProperty, shrink);

            // The integer division feeds the pulse timing. With 450 ms, the pop-up lasts max(80,
            // 150) = 150 ms and the settle lasts max(120, 225) = 225 ms.
            DoubleAnimation popUp = new DoubleAnimation(1, 1.08, TimeSpan.FromMilliseconds(Math.Max(80, flipDurationMs / 3)))
            {
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
            };
            popUp.Completed += (_, _) =>
            {
                DoubleAnimation settle = new DoubleAnimation(1.08, 1, TimeSpan.FromMilliseconds(Math.Max(120, flipDurationMs / 2)))
                {
                    EasingFunction = new BackEase { EasingMode = EasingMode.EaseOut, Amplitude = .3 }
                };
                pulse.BeginAnimation(ScaleTransform.ScaleXProperty, settle);
                pulse.BeginAnimation(ScaleTransform.ScaleYProperty, settle);
            };
            pulse.BeginAnimation(ScaleTransform.ScaleXProperty, popUp);
            pulse.BeginAnimation(ScaleTransform.ScaleYProperty, popUp);
        }

        /// <summary>
        /// Animates from the current ScaleX rather than from 1, so moving the mouse quickly in and
        /// out does not make the card jump. It reuses the ScaleTransform set up by AnimatePopIn,
        /// and BeginAnimation replaces any pop-in still running on it.
        /// </summary>
        private void AnimateHoverScale(Border card, double targetScale)
        {
            var scale = card.RenderTransform as ScaleTransform;
            if (scale == null)
            {
                scale = new ScaleTransform(1, 1);
                card.RenderTransform = scale;
                card.RenderTransformOrigin = new Point(.5, .5);
            }

            double current = scale.ScaleX;
            scale.BeginAnimation(ScaleTransform.ScaleXProperty, new DoubleAnimation(current, targetScale, TimeSpan.FromMilliseconds(140)));
            scale.BeginAnimation(ScaleTransform.ScaleYProperty, new DoubleAnimation(current, targetScale, TimeSpan.FromMilliseconds(140)));
        }

        /// <summary>
        /// Fits count cards with a height-to-width ratio of 1.3 into the canvas. It leaves 30 units
        /// of margin on the sides and top and 34 at the bottom for the hint, and centres the grid.
        /// The available area is never below 120 by 120.
        /// </summary>
        private GridLayout ComputeLayout(int count)
        {
            double margin = 30;
            double bottomSpace = 34;
            double availableWidth = Math.Max(120, canvas.ActualWidth - margin * 2);
            double availableHeight = Math.Max(120, canvas.ActualHeight - margin - bottomSpace);

            int cols;
            if (columnOverride > 0)
            {
                cols = Math.Min(columnOverride, count);
            }
            else
            {
                // Automatic columns make the grid shape follow the canvas shape. For example, 20
                // cards in 1000 by 500 gives ceil(sqrt(40)) = 7 columns and ceil(20 / 7) = 3 rows.
                cols = (int)Math.Ceiling(Math.Sqrt(count * availableWidth / availableHeight));
            }

            cols = Math.Max(1, Math.Min(cols, count));
            int rows = (int)Math.Ceiling(count / (double)cols);

            // The gap narrows as the deck grows: 16 for up to 12 cards, 8 for up to 30, and 4
            // above that.
            double gap = count > 30 ? 4 : (count > 12 ? 8 : 16);
            double cardW = (availableWidth - gap * (cols - 1)) / cols;
            double heightByWidth = cardW * 1.3;
            double heightByRows = (availableHeight - gap * (rows - 1)) / rows;
            // The smaller of the width-limited and row-limited heights is used, and the width is
            // recomputed from it. In the 7 by 3 example, the width limit gives 136 wide and 176.8
            // tall, and the rows allow 161.33, so the cards become 124.1 by 161.33.
            double cardH = Math.Min(heightByWidth, heightByRows);
            cardW = cardH / 1.3;

            // Card size is scaled by the font line height or by the zoom ratio, depending on the
            // render mode. Factors within 0.001 of 1 are ignored.
            if (renderMode != Mode.On)
            {

                double lineHeight = FontSettings.GetLineHeight();
                if (Math.Abs(lineHeight - 1) > .001)
                {
                    cardW *= lineHeight;
                    cardH *= lineHeight;
                }
            }
            else
            {

                double zoom = FontSettings.GetZoomRatio();
                if (Math.Abs(zoom - 1) > .001)
                {
                    cardW *= zoom;
                    cardH *= zoom;
                }
            }

            double gridWidth = cols * cardW + (cols - 1) * gap;
            double gridHeight = rows * cardH + (rows - 1) * gap;
            double originX = (canvas.ActualWidth - gridWidth) / 2;
            double originY = margin + (availableHeight - gridHeight) / 2;
            // The hint sits 6 units below the bottom edge of the grid.
            return new GridLayout(cols, rows, cardW, cardH, gap, originX, originY, originY + gridHeight + 6);
        }

        /// <summary>
        /// Scales a new card up from zero, starting each card after the previous one. The start
        /// delay stops growing after index 24, so with the default 35 ms even large decks finish
        /// within 24 * 35 + 260 = 1100 ms.
        /// </summary>
        private void AnimatePopIn(Border card, int index)
        {
            var scale = new ScaleTransform(0, 0);
            card.RenderTransform = scale;
            card.RenderTransformOrigin = new Point(.5, .5);

            var delay = TimeSpan.FromMilliseconds(Math.Min(index, 24) * popInDelayMs);
            var duration = TimeSpan.FromMilliseconds(260);
            scale.BeginAnimation(ScaleTransform.ScaleXProperty, new DoubleAnimation(0, 1, duration)
            {
                BeginTime = delay,
                EasingFunction = new BackEase { EasingMode = EasingMode.EaseOut, Amplitude = .4 }
            });
            scale.BeginAnimation(ScaleTransform.ScaleYProperty, new DoubleAnimation(0, 1, duration)
            {
                BeginTime = delay,
                EasingFunction = new BackEase { EasingMode = EasingMode.EaseOut, Amplitude = .4 }
            });
        }

        /// <summary>
        /// Builds a face-down card. With card numbers on, it shows a small label above the 1-based
        /// number, formatted with the table's format string. Otherwise it shows one larger fixed
        /// glyph. Font sizes follow the card width and have minimum values.
        /// </summary>
        private Border CreateCardBack(int number, double width, double height)
        {
            var background = new LinearGradientBrush
            {
                StartPoint = new Point(0, 0),
                EndPoint = new Point(1, 1),
                GradientStops = new GradientStopCollection
                {
                    new GradientStop(Color.FromRgb(16, 26, 58), 0.0),
                    new GradientStop(Color.FromRgb(36, 58, 116), 0.45),
                    new GradientStop(Color.FromRgb(12, 20, 48), 1.0)
                }
            };

            var goldText = new LinearGradientBrush
            {
                StartPoint = new Point(0, 0),
                EndPoint = new Point(0, 1),
                GradientStops = new GradientStopCollection
                {
                    new GradientStop(Color.FromRgb(255, 243, 180), 0.0),
                    new GradientStop(Color.FromRgb(255, 186, 74), 0.55),
                    new GradientStop(Color.FromRgb(224, 128, 28), 1.0)
                }
            };
            var labelBrush = new SolidColorBrush(Color.FromRgb(255, 214, 120));

            var panel = new StackPanel
            {
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
            };

            if (showCardNumbers)
            {
                panel.Children.Add(new TextBlock
                {
                    Text = StringTable.GetString1221(),
                    FontSize = Math.Max(7, width * 0.15),
                    FontStyle = FontStyles.Italic,
                    Foreground = labelBrush,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Effect = new DropShadowEffect
                    {
                        Color = Colors.Black,
                        BlurRadius = 4,
                        ShadowDepth = 1,
                        Opacity = .5
                    }
                });
                panel.Children.Add(new TextBlock
                {
                    Text = number.ToString(StringTable.GetString1222()),
                    FontSize = Math.Max(9, width * 0.34),
                    FontWeight = FontWeights.Bold,
                    Foreground = goldText,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Effect = new DropShadowEffect
                    {
                        Color = Colors.Gold,
                        BlurRadius = 10,
                        ShadowDepth = 0,
                        Opacity = .65
                    }
                });
            }
            else
            {
                panel.Children.Add(new TextBlock
                {
                    Text = StringTable.Text516(),
                    FontSize = Math.Max(12, width * 0.40),
                    FontWeight = FontWeights.Bold,
                    Foreground = goldText,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Effect = new DropShadowEffect
                    {
                        Color = Colors.Gold,
                        BlurRadius = 14,
                        ShadowDepth = 0,
                        Opacity = .7
                    }
                });
            }

            Border card = new Border
            {
                Width = width,
                Height = height,
                Background = background,
                CornerRadius = new CornerRadius(8),
                BorderBrush = new SolidColorBrush(Color.FromRgb(255, 205, 95)),
                BorderThickness = new Thickness(2),
                Effect = new DropShadowEffect
                {
                    Color = Colors.Black,
                    BlurRadius = 10,
                    ShadowDepth = 3,
                    Opacity = .45
                },
                Child = panel
            };

            return card;
        }

        /// <summary>
        /// Wraps the item content in a Grid so that an optional corner tag can be layered on top of
        /// it.
        /// </summary>
        private UIElement CreateWinnerContent(LotteryItem item, double width, double height)
        {
            var content = CreateItemContent(item, width, height, renderWinner: true);

            Grid container = new Grid();
            container.Children.Add(content);

            // 右上角角标
            if (showWinnerTag)
            {
                Border tag = new Border
                {
                    Background = new LinearGradientBrush
                    {
                        StartPoint = new Point(0, 0),
                        EndPoint = new Point(0, 1),
                        GradientStops = new GradientStopCollection
                        {
                            new GradientStop(Color.FromRgb(255, 205, 80), 0),
                            new GradientStop(Color.FromRgb(224, 140, 30), 1)
                        }
                    },
                    CornerRadius = new CornerRadius(0, 8, 0, 8),
                    Padding = new Thickness(7, 2, 7, 3),
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Top,
                    Margin = new Thickness(0, 0, 2, 0),
                    Child = new TextBlock
                    {
                        Text = StringTable.GetString1223(),
                        FontSize = Math.Max(7, width * 0.09),
                        FontWeight = FontWeights.Bold,
                        Foreground = Brushes.White,
                        Effect = new DropShadowEffect
                        {
                            Color = Colors.Black,
                            BlurRadius = 3,
                            ShadowDepth = 1,
                            Opacity = .5
                        }
                    }
                };
                container.Children.Add(tag);
            }

            return container;
        }

        /// <summary>
        /// In image render mode with a loadable image, it shows a square, top-aligned image the
        /// width of the card, clipped to the card shape, with the name over the bottom. Otherwise
        /// it shows only the centred name: dark text for winners and light gold for filler cards.
        /// </summary>
        private UIElement CreateItemContent(LotteryItem item, double width, double height, bool renderWinner)
        {
            BitmapImage source = RenderHelpers.LoadImage(item.ImagePath);

            if (renderMode == Mode.On && source != null)
            {
                var side = Math.Max(8, width);
                var container = new Grid { Width = width, Height = height };

                container.Clip = RenderHelpers.CreateShape(width, height);

                var imgWidth = side;
                var imgHeight = side;

                Grid img = new Grid
                {
                    Width = imgWidth,
                    Height = imgHeight,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Top
                };
                img.Children.Add(new Image { Width = img.Width, Height = img.Height, Source = source, Stretch = Stretch.UniformToFill });

                container.Children.Add(img);

                TextBlock txt = CreateNameText(item.Name, width * .16, new SolidColorBrush(Colors.White), width * .92);
                txt.VerticalAlignment = VerticalAlignment.Bottom;
                txt.Margin = new Thickness(5, 0, 5, 6);
                txt.Effect = new DropShadowEffect
                {
                    Color = Colors.Black,
                    BlurRadius = 2,
                    ShadowDepth = 1,
                    Opacity = .8
                };
                container.Children.Add(txt);
                return container;
            }

            TextBlock name = CreateNameText(
                item.Name,
                width * .16,
                new SolidColorBrush(renderWinner ? Color.FromRgb(122, 59, 0) : Color.FromRgb(255, 200, 60)),
                width * .92,
                !renderWinner
            );
            name.HorizontalAlignment = HorizontalAlignment.Center;
            name.VerticalAlignment = VerticalAlignment.Center;
            name.Margin = new Thickness(3, 0, 3, 0);
            name.Effect = new DropShadowEffect
            {
                Color = Colors.Black,
                BlurRadius = 3,
                ShadowDepth = 1,
                Opacity = .3
            };
            return name;
        }

        /// <summary>
        /// Returns the filler card's background and overlay colours. The overlay has zero alpha, so
        /// it adds no tint.
        /// </summary>
        private (Color, Color) GetRestCardColors()
        {
            return (Color.FromRgb(181, 58, 58), Color.FromArgb(0, 0, 0, 0));
        }

        private UIElement CreateRestContent(LotteryItem item, double width, double height)
        {
            var container = new Grid { Width = width, Height = height };

            container.Children.Add(CreateItemContent(item, width, height, renderWinner: false));

            // The overlay covers the whole card, but it takes no hit testing, so the tooltip on
            // the name text still receives the mouse.
            container.Children.Add(new Rectangle
            {
                Width = width,
                Height = height,
                Fill = new SolidColorBrush(GetRestCardColors().Item2),
                IsHitTestVisible = false
            });
            return container;
        }

        /// <summary>
        /// Flips every still-hidden card to an item not yet revealed as a winner, in random order.
        /// Each card starts a little later than the previous one. When there are fewer such items
        /// than hidden cards, the extra cards stay hidden.
        /// </summary>
        private void RevealRemaining()
        {
            if (restRevealed)
            {
                return;
            }

            var unfilled = cards.Where(p => p.Tag is bool opened && !opened).ToList();

            if (unfilled.Count == 0)
            {
                return;
            }

            // Ordering by a random key shuffles the candidates. LINQ's OrderBy computes each
            // element's key once, so every item gets a single random value.
            var restItems = items
                        .Where(w => IsNotRevealed(w))
                        .OrderBy(w => RandomOrder(w))
                        .ToList();

            // The stagger is 30 ms per card above 40 hidden cards and 50 ms otherwise. Ten hidden
            // cards give start times from 0 to 450 ms.
            double step = unfilled.Count > 40 ? 30 : 50;
            for (int index = 0; index < unfilled.Count && index < restItems.Count; index++)
            {
                AnimateRestReveal(unfilled[index], restItems[index], (int)(index * step));
            }
        }

        /// <summary>
        /// Marks the card revealed and gives it the filler style at once, then plays a flip at half
        /// the speed of AnimateReveal and swaps in the filler content at the narrowest point. A
        /// plain ScaleTransform replaces the pop-in transform.
        /// </summary>
        private void AnimateRestReveal(Border card, LotteryItem item, int delayMs)
        {
            card.Tag = item;
            card.Cursor = Cursors.Arrow;

            card.Background = new SolidColorBrush(GetRestCardColors().Item1);
            card.BorderBrush = new SolidColorBrush(Color.FromArgb(150, 255, 215, 130));
            card.BorderThickness = new Thickness(1.5);
            card.Effect = null;

            double width = card.Width;
            double height = card.Height;

            var flip = new ScaleTransform(1, 1);
            card.RenderTransform = flip;
            card.RenderTransformOrigin = new Point(.5, .5);

            // Each half takes a quarter of the configured flip duration, with a floor of 60 ms.
            // With 450 ms each half takes 112.5 ms.
            double halfDuration = Math.Max(60, flipDurationMs / 4.0);
            DoubleAnimation shrink = new DoubleAnimation(1, .06, TimeSpan.FromMilliseconds(halfDuration))
            {
                EasingFunction = new SineEase { EasingMode = EasingMode.EaseIn },
                BeginTime = TimeSpan.FromMilliseconds(delayMs)
            };
            shrink.Completed += (_, _) =>
            {
                card.Child = CreateRestContent(item, width, height);
                DoubleAnimation grow = new DoubleAnimation(.06, 1, TimeSpan.FromMilliseconds(halfDuration))
                {
                    EasingFunction = new SineEase { EasingMode = EasingMode.EaseOut }
                };
                grow.Completed += (_, _) => flip.ScaleX = 1;
                flip.BeginAnimation(ScaleTransform.ScaleXProperty, grow);
            };
            flip.BeginAnimation(ScaleTransform.ScaleXProperty, shrink);
        }

        /// <summary>
        /// Creates single-line name text and shrinks its font so the measured width fits maxWidth,
        /// down to a floor of 8. For example, a 20-point name measuring 150 in a 100-wide slot
        /// becomes 20 * 100 / 150 = 13.33 points.
        /// </summary>
        private static TextBlock CreateNameText(string text, double fontSize, Brush foreground, double maxWidth, bool applyColor = true)
        {
            TextBlock block = FontSettings.CreateTextBlock(text, fontSize, foreground, maxWidth, FontWeights.Bold, TextAlignment.Center, 1, applyColor);
            block.TextTrimming = TextTrimming.None;
            block.TextWrapping = TextWrapping.NoWrap;

            if (maxWidth > 8)
            {
                try
                {
                    var measured = new FormattedText(
                        text,
                        global::System.Globalization.CultureInfo.CurrentCulture,
                        FlowDirection.LeftToRight,
                        new Typeface(block.FontFamily, block.FontStyle, block.FontWeight, block.FontStretch),
                        block.FontSize,
                        foreground,
                        1.25);

                    if (measured.Width > maxWidth)
                    {
                        var fitted = block.FontSize * maxWidth / Math.Max(1, measured.Width);
                        block.FontSize = Math.Max(8, fitted);
                    }
                }
                catch
                {
                }
            }

            // The tooltip carries the full name, since text that still overflows at the minimum
            // font size is neither wrapped nor trimmed.
            ToolTipService.SetToolTip(block, text);
            return block;
        }

        private bool IsNotRevealed(LotteryItem item)
        {
            return !revealedIds.Contains(item.Id);
        }

        private int RandomOrder(LotteryItem item)
        {
            return random.Next();
        }

        /// <summary>
        /// Result of ComputeLayout. OriginX and OriginY give the top-left corner of the grid, and
        /// HintY gives the top of the hint text.
        /// </summary>
        private record GridLayout(
            int Cols,
            int Rows,
            double CardW,
            double CardH,
            double Gap,
            double OriginX,
            double OriginY,
            double HintY);
    }
}
