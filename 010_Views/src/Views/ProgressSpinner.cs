using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// The busy spinner of the licence setup dialog, shown while a licence is checked: a plain control with the
    /// settings its page gives it (the ring's thickness and radius, the length of its tail, the window around it).
    /// </summary>
    internal class ProgressSpinner : Control
    {
        public double WindowThickness { get; set; }

        public double Thickness { get; set; }

        public double Radius { get; set; }

        public double TailRatio { get; set; }
    }
}
