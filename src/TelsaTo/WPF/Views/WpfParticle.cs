using System.Windows.Media;

namespace TelsaTo.WPF.Views
{
    /// <summary>The award screen's particle kinds: firework, snow, rain, matrix and rocket.</summary>
    public enum ParticleType
    {
        Spark,
        Smoke,
        Glow,
        Trail,
        Dust
    }

    /// <summary>
    /// One particle of the award screen. Positions and velocities are in pixels and pixels per
    /// tick; Life counts down in ticks.
    /// </summary>
    public class WpfParticle
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double PrevX { get; set; }
        public double PrevY { get; set; }
        public double VelocityX { get; set; }
        public double VelocityY { get; set; }
        public double TargetX { get; set; }
        public double TargetY { get; set; }
        public Color Color { get; set; }
        public double Size { get; set; }
        public int Life { get; set; }
        public int MaxLife { get; set; }
        public ParticleType Type { get; set; }
        public bool IsRocket { get; set; }
        public string Text { get; set; }
    }
}
