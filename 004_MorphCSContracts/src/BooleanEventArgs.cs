/*
 * Event arguments carrying one bool, set by the constructor and still writable through Value.
 */
namespace Morph.CSContracts
{
    using System;

    public class BooleanEventArgs : EventArgs
    {
        private bool state;

        public BooleanEventArgs(bool value)
        {
            this.Value = value;
        }

        public bool Value { get => this.state; set => this.state = value; }
    }
}
