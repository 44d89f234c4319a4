using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace Editors
{
    // Prompter für Zeitwerte mit einem Textfeld,
    // das direkt in das Textfeld eingegeben werden kann oder
    // in einem Dialog bestimmt werden kann
    internal sealed class DateTextBox : TextBox
    {
        // Datum wurde geändert
        private EventHandler valueChanged;

        // Konstruktor
        public DateTextBox()
        {
            Style = (Style)FindResource(StringTable.ade(-272426883));
        }

        // wird überschrieben, wenn ein Template angewendet wird
        public override void OnApplyTemplate()
        {
            // Button finden, der die Dialog-Anzeige aufruft
            System.Windows.Controls.Button btn =
                (System.Windows.Controls.Button)(object)GetTemplateChild(StringTable.ade(-272426980));
            // The template may lack the named part; without the check a restyled box would throw
            // here instead of just having no picker.
            if (btn != null)
            {
                // bei Click den Prompter aufrufen
                btn.Click += OnPickerButtonClick;
            }

            // Basisklasse informieren
            base.OnApplyTemplate();
        }

        // Klick auf den Button zeigt einen Prompter
        private void OnPickerButtonClick(object sender, RoutedEventArgs e)
        {
            // Prompter aufrufen und Eingabe auslesen
            DateTime? dt = GetDate();

            // aktuellen Wert aufschlagen und Prompter anzeigen
            if (TimePickerDialog.PromptForTime(ref dt, 
                Morph.CSContracts.Util.WpfUtil.FindParentByType<Window>(this)))
            {
                // wenn OK, neuen Wert setzen
                SetDate(dt);
            }
        }

        // gibt das Datum zurück, sofern ein gültiges Datum anliegt
        public DateTime? GetDate()
        {
            // Empty or unparsable text yields null, so callers cannot tell "no date" from "bad
            // text"; HasInvalidText makes that distinction.
            DateTime? dt = null;
            DateTime parsed;
            if (!string.IsNullOrEmpty(Text) &&
                DateTime.TryParse(Text, out parsed))
            {
                dt = parsed;
            }
            return dt;
        }

        // setzt das Zeitdatum
        public void SetDate(DateTime? dt)
        {
            // prüfen, ob sich der Wert geändert hat
            if (dt == GetDate())
            {
                // Equal values leave Text untouched and raise no event, so listeners only hear
                // real changes.
                return;
            }

            // Datum gültig?
            if (dt.HasValue)
            {
                // Millisekunden vorhanden?
                if (dt.Value.Millisecond > 0)
                {
                    // Only a value with a nonzero millisecond part gets the custom pattern; the
                    // long time pattern is rewritten so the milliseconds survive the round trip
                    // through Text.
                    string timePattern = Regex.Replace(DateTimeFormatInfo.CurrentInfo.LongTimePattern,
                        StringTable.ade(-272426994), StringTable.ade(-272426947));
                    Text = dt.Value.ToString(DateTimeFormatInfo.CurrentInfo.ShortDatePattern +
                        StringTable.ade(-272423727) + timePattern);
                }
                else
                {
                    // Without milliseconds the default current-culture format is used, which
                    // TryParse in GetDate reads back.
                    Text = dt.Value.ToString();
                }
            }
            else
            {
                Text = string.Empty;
            }

            // Changed-Event auslösen
            RaiseValueChanged(EventArgs.Empty);
        }

        // überprüft die Eingabe
        public bool HasInvalidText()
        {
            // Blank or whitespace-only text counts as valid (no date); only non-blank text that
            // fails to parse is invalid.
            return !string.IsNullOrWhiteSpace(Text) &&
                !GetDate().HasValue;
        }

        // Datum geändert
        public void AddValueChanged(EventHandler handler)
        {
            // Lock-free add: retry until no other thread swapped the delegate between reading and
            // writing it.
            EventHandler current = valueChanged;
            EventHandler previous;
            do
            {
                previous = current;
                EventHandler combined = (EventHandler)EventHandler.Combine(previous, handler);
                current = Interlocked.CompareExchange(ref valueChanged, combined, previous);
            } while (current != previous);
        }
        public void RemoveValueChanged(EventHandler handler)
        {
            // Same compare-and-swap loop as adding; removing a handler that is not attached leaves
            // the list unchanged.
            EventHandler current = valueChanged;
            EventHandler previous;
            do
            {
                previous = current;
                EventHandler remaining = (EventHandler)EventHandler.Remove(previous, handler);
                current = Interlocked.CompareExchange(ref valueChanged, remaining, previous);
            } while (current != previous);
        }
        protected void RaiseValueChanged(EventArgs e)
        {
            // The field is read once, so a handler removed during raising cannot cause a null
            // call.
            valueChanged?.Invoke(this, e);
        }
    }
}
